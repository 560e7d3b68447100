using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace NorteTec.Util
{
  /// <summary>
  /// This utility class is used to help format the data in the required structure to display in the datagrid. 
  /// </summary>
  public class S3DResultDisplayUtil
  {
    /// <summary>
    /// Shared by every rounding below, e.g. 1.234567 becomes 1.23457.
    /// </summary>
    private const int ROUNDING_DIGITS = 5;
    /// <summary>
    /// The column count is the longest row, so columnNameArr needs at least that many names.
    /// Shorter rows leave their trailing cells empty. An empty list gives a table with no columns.
    /// </summary>
    public static DataTable ConvertListToDataTable(List<string[]> list, string[] columnNameArr)
    {
      DataTable dataTable = new DataTable();
      int maxLength = 0;

      foreach (string[] strArray in list)
      {
        if (strArray.Length > maxLength)
        {
          maxLength = strArray.Length;
        }
      }

      for (int i = 0; i < maxLength; i++)
      {
        var dataColumn = new DataColumn(columnNameArr[i]);  
        dataColumn.DataType = Type.GetType("System.String");
        dataTable.Columns.Add(dataColumn);                
      }

      foreach (string[] strArray in list)
      {
        dataTable.Rows.Add(strArray);
      }

      return dataTable;
    }

    /// <summary>
    /// A column's own type entry wins over "Default", which wins over String. Type names go to
    /// Type.GetType, e.g. "System.Double". Rows.Add converts each string to its column type and
    /// throws if a cell cannot convert, such as "ND" or "-" in a double column.
    /// </summary>
    public static DataTable ConvertListToDataTable(List<string[]> list, string[] columnNameArr, Dictionary<string,string> dataTypeDict)
    {
      DataTable dataTable = new DataTable();
      int maxLength = 0;

      foreach (string[] strArray in list)
      {
        if(strArray.Length > maxLength)
        {
          maxLength = strArray.Length;
        }
      }

      for (int i = 0; i < maxLength; i++)
      {
        var dataColumn = new DataColumn(columnNameArr[i]);
        if (dataTypeDict.ContainsKey(columnNameArr[i]))
        {
          string type = null;
          dataTypeDict.TryGetValue(columnNameArr[i], out type);
          dataColumn.DataType = Type.GetType(type);
        }
        else if(dataTypeDict.ContainsKey("Default"))
        {
          string type = null;
          dataTypeDict.TryGetValue("Default", out type);
          dataColumn.DataType = Type.GetType(type);
        }
        else
        {
          dataColumn.DataType = Type.GetType("System.String");
        }
        dataTable.Columns.Add(dataColumn);
      }

      foreach (string[] strArray in list)
      {
        dataTable.Rows.Add(strArray);
      }

      return dataTable;
    }

    public static DataTable ConvertListToDataTable(List<string[]> list, string[] columnNameArr, DataGridOptions dataGridOptions)
    {
      DataTable dataTable = new DataTable();
      int maxLength = 0;

      foreach (string[] strArray in list)
      {
        if (strArray.Length > maxLength)
        {
          maxLength = strArray.Length;
        }
      }

      for (int i = 0; i < maxLength; i++)
      {
        // Columns added by name only default to String.
        dataTable.Columns.Add(columnNameArr[i]);
      }

      int[] tempArr = dataGridOptions.coloredRows;

      foreach (string[] strArray in list)
      {
        dataTable.Rows.Add(strArray);
      }

      return dataTable;
    }

    /// <summary>
    /// This method is used to convert the 2D array to the List of array instances. 
    /// </summary>
    /// <param name="memberDispl2D"></param>
    /// <param name="NoOfCols"></param>
    /// <returns></returns>
    public static List<string[]>  ConvertToList(string[,] memberDispl2D, int NoOfCols)
    {
      List<string[]> list = new List<string[]>();
      for (int i = 0; i < memberDispl2D.GetLength(0); i++)
      {
        string[] subArray = new string[NoOfCols];
        for (int j = 0; j < memberDispl2D.GetLength(1); j++)
        {
          subArray[j] = memberDispl2D[i, j];
        }
        list.Add(subArray);
      }

      return list;
    }

    /// <summary>
    /// This method is used to extract the analysis result data in a 2D array format to display the results in the datagrid. 
    /// This is used for displaying member Displacements data in the utility. 
    /// </summary>
    /// <param name="memberDispl2D"></param>
    /// <param name="firstDCounter"></param>
    /// <param name="jProperty"></param>
    /// <param name="propertyName"></param>
    /// <param name="secondDCounter"></param>
    /// <returns></returns>
    public static int GetPropertyValues(string[,] memberDispl2D, int firstDCounter, JProperty jProperty, string propertyName, int secondDCounter)
    {   
      // A name that does not match leaves the array untouched and returns the counter unchanged.
      if (jProperty.Name.Equals(propertyName))
      {
        
       
          if (jProperty.Values().Count() > 0)
          {
            // Each child writes two consecutive rows, the "0.0" value then the "100.0" value, and
            // a missing key writes "0". Three children starting at row 0 fill rows 0 to 5 and
            // return 6.
            foreach (JProperty propertyEntity in jProperty.Values())
            {
              JToken valNode = propertyEntity.Value["0.0"];
              memberDispl2D[firstDCounter, secondDCounter] = valNode == null ? "0" : GetStringFormattedValue(valNode);
              firstDCounter++;
                        
              JToken otherVal= propertyEntity.Value["100.0"];

              memberDispl2D[firstDCounter, secondDCounter] = otherVal == null ? "0" : GetStringFormattedValue(otherVal);
              firstDCounter++;
            }
          }    
      }
      return firstDCounter; 
    }

    /// <summary>
    /// This method is used to format the given JToken value to string, rounded to 5 decimal places. 
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public static string GetStringFormattedValue(JToken token)
    {
      double dblValue = 0;
      string strVal = "0";

      if (token != null)
      {
        // Any text other than these two markers must be a number or the conversion throws
        // FormatException.
        if (token.ToString().Equals("Non-designable"))
        {
          strVal = "ND";
        }
        else if(token.ToString().Equals("null"))
        {
          strVal = "-";
        }
        else
        {
          dblValue = (double)token;
          // Input is read with the invariant culture but printed with the current culture, so
          // 1.5 can show as "1,5".
          strVal = Math.Round(dblValue, ROUNDING_DIGITS).ToString();
        }
      }

      return strVal;
    }

    public static string GetStringFormattedValue(string inputStrValue)
    {
      double dblValue = 0;
      string strVal = "0";

      // A null input is not caught here and reaches Double.Parse, which throws.
      if (inputStrValue != null && inputStrValue.Equals("Not Required"))
      {
        strVal = "Not Required";
      }
      else
      {
        dblValue = Double.Parse(inputStrValue, System.Globalization.CultureInfo.InvariantCulture);
        strVal = Math.Round(dblValue, ROUNDING_DIGITS).ToString();
      }

      return strVal;
    }

    public static double GetDoubleFormattedValue(JToken token)
    {
      double dblValue = 0;

      // A null token or "Not Required" gives 0.
      if (token != null && !token.ToString().Equals("Not Required"))
      {      
        dblValue = (double)token;
        
      }
      dblValue = Math.Round(dblValue, ROUNDING_DIGITS);

      return dblValue;
    }

    public static double GetDoubleFormattedValue(JProperty jProperty)
    {
      double dblValue = 0;

      // A null property gives 0. Any other value must parse as a number.
      if (jProperty != null && jProperty.Value != null)
      {
        dblValue = (double)jProperty.Value;

      }
      dblValue = Math.Round(dblValue, ROUNDING_DIGITS);

      return dblValue;
    }

    /// <summary>
    /// This method is used to extract the analysis result data in a 2D array format to display the results in the datagrid. 
    /// This method is used for displaying the Plate displacements data in the utility. 
    /// </summary>
    /// <param name="plateDispl2D"></param>
    /// <param name="firstDCounter"></param>
    /// <param name="jProperty"></param>
    /// <param name="propertyName"></param>
    /// <param name="secondDCounter"></param>
    /// <returns></returns>
    public static int GetPlatePropertyValues(string[,] plateDispl2D, int firstDCounter, JProperty jProperty, string propertyName, int secondDCounter)
    {
      if (jProperty.Name.Equals(propertyName))
      {
        if (jProperty.Values().Count() > 0)
        {
          // Each child advances four rows, one per value at indices 0 to 3. Two children starting
          // at row 10 fill rows 10 to 17 and return 18.
          foreach (JProperty propertyEntity in jProperty.Values())
          {
            plateDispl2D[firstDCounter, secondDCounter] = propertyEntity.Value[0] == null ? "0" : GetStringFormattedValue(propertyEntity.Value[0]);
            firstDCounter++;
            plateDispl2D[firstDCounter, secondDCounter] = propertyEntity.Value[1] == null ? "0" : GetStringFormattedValue(propertyEntity.Value[1]);

            firstDCounter++;
            plateDispl2D[firstDCounter, secondDCounter] = propertyEntity.Value[2] == null ? "0" : GetStringFormattedValue(propertyEntity.Value[2]);

            firstDCounter++;
            plateDispl2D[firstDCounter, secondDCounter] = propertyEntity.Value[3] == null ? "0" : GetStringFormattedValue(propertyEntity.Value[3]);

            firstDCounter++;
          }
        }
      }
      return firstDCounter;
    }

    /// <summary>
    /// This method is used to extract the analysis result data in a 2D array format to display the results in the datagrid. 
    /// This method is used for displaying the member's min/max extremes data in the utility.
    /// </summary>
    /// <param name="memberPeak2D"></param>
    /// <param name="firstDCounter"></param>
    /// <param name="jProperty"></param>
    /// <param name="propertyName"></param>
    /// <param name="secondDCounter"></param>
    /// <returns></returns>
    public static int GetMinMaxPropertyValues(string[,] memberPeak2D, int firstDCounter, JProperty jProperty, string propertyName, int secondDCounter)
    {
      if (jProperty.Name.Equals(propertyName))
      {
        if (jProperty.Values().Count() > 0)
        {
          // One row per child, in document order.
          foreach (JProperty propertyEntity in jProperty.Values())
          {
            memberPeak2D[firstDCounter, secondDCounter] = GetStringFormattedValue(propertyEntity.Value);
            firstDCounter++;     
          }
        }
      }
      return firstDCounter;
    }

    /// <summary>
    /// This utility method is used to get member node mapping. 
    /// </summary>
    /// <param name="inputJsonObject"></param>
    /// <returns></returns>
    public static Dictionary<string, string> GetMemberNodeMapping(JObject inputJsonObject)
    {
      var nameValueList = (inputJsonObject).Values().ToArray();

      Dictionary<String, String> memberEndpoints = new Dictionary<String, String>();
      // "members" is an object keyed by member name. Node names are joined with "####", e.g.
      // node_A "3" and node_B "7" give "3####7". The split in GetVisualResults relies on that
      // separator.
      List<JToken> memberList = inputJsonObject["members"].ToList<JToken>();

      foreach (JToken memberToken in memberList)
      {
        string memberName = memberToken.ToObject<JProperty>().Name;
        string strNodeA = memberToken.ToObject<JProperty>().Value["node_A"].ToString();
        string strNodeB = memberToken.ToObject<JProperty>().Value["node_B"].ToString();
        memberEndpoints.Add(memberName, strNodeA + "####" + strNodeB);
      }

      return memberEndpoints;
    }

    /// <summary>
    /// This utility returns the dictionary of Revit XYZ point instance keys and double value. This is used to represent the color coded visual for the given analysis result. 
    /// </summary>
    /// <param name="analysisVisualContext"></param>
    /// <param name="analysisResuObject"></param>
    /// <param name="inputJsonModelObj"></param>
    /// <returns></returns>
    public static Dictionary<XYZ, double> GetVisualResults(VisualizationContext analysisVisualContext, JObject analysisResuObject, JObject inputJsonModelObj)
    {
      string visualizationType = analysisVisualContext.visualizationType;
      string LoadCase = analysisVisualContext.LoadCase;
      //Get all modified nodes coordinates
      Dictionary<string, XYZ> modifiedNodes = NodeUtil.GetModifiedNodes(inputJsonModelObj);
      Dictionary<string, string> memberNodeDict = GetMemberNodeMapping(inputJsonModelObj);

      var nameValueList = (analysisResuObject).Values().ToArray();

      Dictionary<XYZ, double> visualResultDict = new Dictionary<XYZ, double>();
      string strMemberEndpoints = "";
      string strEpointA = "";

      string strEpointEndB = "";

      XYZ ePointA;

      XYZ ePointB = null;

      double dblEPointAData;
      double dblEPointBData;

      // Maps the display label to the result key inside the load case, e.g. "Von Mises Stress"
      // reads "stress_von_mises_top".
      Dictionary<string, string> stateRepresentationDict = new Dictionary<string, string>();
      stateRepresentationDict.Add("Displacement X", "displacement_x");
      stateRepresentationDict.Add("Displacement Y", "displacement_y");
      stateRepresentationDict.Add("Displacement Z", "displacement_z");
      stateRepresentationDict.Add("Displacement Sum", "displacement_sum");
      stateRepresentationDict.Add("Membrane Force X", "force_x");
      stateRepresentationDict.Add("Membrane Force Y", "force_y");
      stateRepresentationDict.Add("Membrane Force XY", "force_xy");
      stateRepresentationDict.Add("Shear Force XZ", "force_xz");
      stateRepresentationDict.Add("Shear Force YZ", "force_yz");
      stateRepresentationDict.Add("Moment X", "moment_x");
      stateRepresentationDict.Add("Moment Y", "moment_y");
      stateRepresentationDict.Add("Moment XY", "moment_xy");
      stateRepresentationDict.Add("Shear Stress XY", "stress_xy_top");
      stateRepresentationDict.Add("Von Mises Stress", "stress_von_mises_top");
      stateRepresentationDict.Add("Major Principal Stress", "stress_major_principal_top");
      stateRepresentationDict.Add("Minor Principal Stress", "stress_minor_principal_top");

      string visualStateVal = null;
      stateRepresentationDict.TryGetValue(visualizationType, out visualStateVal);

      string keyAnalysis = null;
      // Groups the same labels by which result section of the load case holds them.
      switch(visualizationType)
      {
        case "Displacement X":
        case "Displacement Y":
        case "Displacement Z":
        case "Displacement Sum":
          {
            keyAnalysis = "member_displacements";
            break;
          }
        case "Membrane Force X":
        case "Membrane Force Y":
        case "Membrane Force XY":
        case "Shear Force XZ":
        case "Shear Force YZ":
        case "Moment X":
        case "Moment Y":
        case "Moment XY":
          {
            keyAnalysis = "member_forces";
            break;
          }
        case "Shear Stress XY":
        case "Von Mises Stress":
        case "Major Principal Stress":
        case "Minor Principal Stress":
          {
            keyAnalysis = "member_stresses";
            break;
          }
      }

      List<double> loadCaseSelEdataList = null;
      for (int i = 0; i < nameValueList.Length; i++)
      {
        string name = (string)nameValueList[i]["name"];

        // Every entry whose "name" equals the selected load case is read.
        if (name != null && name.Equals(LoadCase))
        {
          List<JToken> eMembDisplList = ((JObject)nameValueList[i])[keyAnalysis].ToList<JToken>();
          foreach (JToken jToken in eMembDisplList)
          {          
            JProperty jProp = jToken.ToObject<JProperty>();
            if (jProp.Name.Equals(visualStateVal))
            {
              foreach (JProperty propertyEntity in jProp.Values())
              {
                loadCaseSelEdataList = new List<double>();
                string strMemberName = propertyEntity.ToObject<JProperty>().Name;

                dblEPointAData = GetDoubleFormattedValue(propertyEntity.Value["0.0"]);

                dblEPointBData = GetDoubleFormattedValue(propertyEntity.Value["100.0"]);


                // A member with no mapping entry has no end nodes to take its values.
                if (!memberNodeDict.TryGetValue(strMemberName, out strMemberEndpoints))
                {
                  continue;
                }

                if (strMemberEndpoints != null)
                {
                  // Index 0 is node_A and index 1 is node_B, as built in GetMemberNodeMapping.
                  strEpointA = strMemberEndpoints.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                }

                modifiedNodes.TryGetValue(strEpointA, out ePointA);

                if (strMemberEndpoints != null)
                {
                  strEpointEndB = strMemberEndpoints.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                }

                modifiedNodes.TryGetValue(strEpointEndB, out ePointB);

                // Node points come from modifiedNodes, so a node shared by several members maps to
                // the same key. It keeps the first value written, from whichever member reaches it
                // first.
                if (!visualResultDict.ContainsKey(ePointA))
                {
                  // The member's "0.0" value goes to its node_A point, and the "100.0" value goes
                  // to node_B.
                  visualResultDict.Add(ePointA, dblEPointAData);
                }

                if (!visualResultDict.ContainsKey(ePointB))
                {
                  visualResultDict.Add(ePointB, dblEPointBData);
                }
              }
            }
          }
        }
      }

      return visualResultDict;
    }
  }
}
