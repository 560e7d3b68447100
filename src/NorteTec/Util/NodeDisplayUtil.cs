using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using System;
using System.Collections.Generic;
using System.Data;

using System.Linq;

namespace NorteTec.Util
{
    public class NodeDisplayUtil : S3DResultDisplayUtil
    {
        public static DataTable GetNodalDisplacementsTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {

            // Initializing List
            List<string[]> datalist = new List<string[]>();

            string[] displaymembers = new string[]
            {
                "Load Case", "Member Number", "Node Number","Displacement X (mm)", "Displacement Y (mm)",
                "Displacement Z (mm)", "Rotation X (rad)", "Rotation Y (rad)",  "Rotation Z (rad)",
            };

            //Dictionary for Column datatypes (needed for dataframes/collections)
            Dictionary<string, string> columnTypeDict = new Dictionary<string, string>();
            columnTypeDict.Add("Load Case", "System.String");
            columnTypeDict.Add("Default", "System.Double");
            DataTable dataView = null;
            //Analyssisjsonobject is the one that has jobject datatype
            JToken[] analysisJsonValues = analysisResuObject.Values().ToArray();

            // Each member produces two rows (its A and B ends) per load case. This sizing assumes
            // every result member appears in memberNodeDict; extra members would overflow the
            // array.
            string[,] dataList1 = new string[memberNodeDict.Count * 2 * analysisJsonValues.Length, displaymembers.Length];
            int iCounter = 0;
            int iCounter1 = 0;
            int iCounter2 = 0;
            int iCounter3 = 0;
            int iCounter4 = 0;
            int iCounter5 = 0;

            // Null until a mapped member is met, so rows of unmapped members leave the node cells
            // empty.
            string nodeString = null;
            string nodeNumber = null;
            string nodeNumber2 = null;

            // Looping all over the objects
            for (var j = 0; j < analysisJsonValues.Length; j++)
            {
                string loadCase = (string)analysisJsonValues[j]["name"];
                string analysisName = (string)analysisJsonValues[j]["type"];

                var member_nodal_displace = analysisJsonValues[j]["member_displacements"].ToList();
                foreach (var item in member_nodal_displace)
                {
                    var nodalDisplace = item.ToObject<JProperty>();
                    // Only the displacement_x block advances iCounter and fills the row keys. The
                    // other columns rely on GetPropertyValues walking the same members in the same
                    // order, each with its own counter.
                    if (nodalDisplace.Name.Equals("displacement_x"))
                    {
                        foreach (JProperty nodeValue in nodalDisplace.Values())
                        {
                            //  Gets all the node id values 

                            string memberName = nodeValue.ToObject<JProperty>().Name;
                            dataList1[iCounter, 0] = loadCase;
                            dataList1[iCounter, 1] = memberName;
                            if (memberNodeDict.ContainsKey(memberName))
                            {
                                // nodeString keeps the previous member's value when a later
                                // member is not mapped, so that row repeats the earlier node
                                // numbers.
                                memberNodeDict.TryGetValue(memberName, out nodeString);
                            }
                            if (!(nodeString is null))
                            {
                                nodeNumber = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }

                            dataList1[iCounter, 2] = nodeNumber;
                            //here is your x value.
                            dataList1[iCounter, 3] = GetStringFormattedValue(nodeValue.Value["0.0"]);
                            // Start node at station "0.0" goes on this row and end node at "100.0"
                            // on the next, so rows alternate between ends A and B.
                            iCounter++;
                            dataList1[iCounter, 0] = loadCase;
                            dataList1[iCounter, 1] = memberName;

                            if (!(nodeString is null))
                            {
                                nodeNumber2 = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                            dataList1[iCounter, 2] = nodeNumber2;
                            dataList1[iCounter, 3] = GetStringFormattedValue(nodeValue.Value["100.0"]);
                            iCounter++;

                        }
                    }
                    iCounter1 = GetPropertyValues(dataList1, iCounter1, nodalDisplace, "displacement_y", 4);
                    iCounter2 = GetPropertyValues(dataList1, iCounter2, nodalDisplace, "displacement_z", 5);
                    iCounter3 = GetPropertyValues(dataList1, iCounter3, nodalDisplace, "rotation_x", 6);
                    iCounter4 = GetPropertyValues(dataList1, iCounter4, nodalDisplace, "rotation_y", 7);
                    iCounter5 = GetPropertyValues(dataList1, iCounter5, nodalDisplace, "rotation_z", 8);
                }
            }
            // Rows never filled stay null when the real member count is smaller than the
            // dictionary.
            var qq = ConvertToList(dataList1, displaymembers.Length);
            dataView = ConvertListToDataTable(qq, displaymembers, columnTypeDict);
            return dataView;
        }
    }
}
