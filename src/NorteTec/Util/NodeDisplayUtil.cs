/*
 * Flattens nodal displacement and rotation results into a DataTable with one row per member end
 * per load case. The member-to-node dictionary, whose values read like "A####B", supplies the node
 * numbers. The displacement_x block creates each row and fills its first four cells, and the other
 * five directions fill columns 4 to 8 through the inherited GetPropertyValues. Inherited helpers
 * then turn the string array into the table.
 */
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
        /// <summary>
        /// Each value of analysisResuObject is one load case, and it must hold name and
        /// member_displacements, because a missing member_displacements makes ToList throw.
        /// </summary>
        public static DataTable GetNodalDisplacementsTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {

            // Initializing List
            List<string[]> datalist = new List<string[]>();

            string[] columnNames = new string[]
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

            // The array holds two rows per mapped member per load case, so 3 members and 2 load
            // cases give 12 rows of 9 cells. A load case listing more members than the dictionary
            // holds runs past the last row and throws.
            string[,] nodalDisplacements = new string[memberNodeDict.Count * 2 * analysisJsonValues.Length, columnNames.Length];
            // Only the displacement_x branch advances iCounter. Each counter below tracks the next
            // row for its own column and is passed into and returned from GetPropertyValues.
            int iCounter = 0;
            int yDispCounter = 0;
            int zDispCounter = 0;
            int xRotCounter = 0;
            int yRotCounter = 0;
            int zRotCounter = 0;

            // Null until a mapped member is met, so rows of unmapped members leave the node cells
            // empty.
            string nodeString = null;
            string nodeNumber = null;
            string nodeNumber2 = null;

            // Looping all over the objects
            for (var j = 0; j < analysisJsonValues.Length; j++)
            {
                string loadCase = (string)analysisJsonValues[j]["name"];
                string loadCaseType = (string)analysisJsonValues[j]["type"];

                var member_nodal_displace = analysisJsonValues[j]["member_displacements"].ToList();
                foreach (var item in member_nodal_displace)
                {
                    var nodalDisplace = item.ToObject<JProperty>();
                    if (nodalDisplace.Name.Equals("displacement_x"))
                    {
                        foreach (JProperty nodeValue in nodalDisplace.Values())
                        {
                            //  Gets all the node id values 

                            string memberName = nodeValue.ToObject<JProperty>().Name;
                            nodalDisplacements[iCounter, 0] = loadCase;
                            nodalDisplacements[iCounter, 1] = memberName;
                            if (memberNodeDict.ContainsKey(memberName))
                            {
                                // nodeString keeps the previous member's value when a later
                                // member is not mapped, so that row repeats the earlier node
                                // numbers.
                                memberNodeDict.TryGetValue(memberName, out nodeString);
                            }
                            if (!(nodeString is null))
                            {
                                // A value of "4####7" yields "4" here for node A and "7" below for
                                // node B. RemoveEmptyEntries drops empty pieces, so a value
                                // without two non-empty parts makes index 1 throw.
                                nodeNumber = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }

                            nodalDisplacements[iCounter, 2] = nodeNumber;
                            //here is your x value.
                            nodalDisplacements[iCounter, 3] = GetStringFormattedValue(nodeValue.Value["0.0"]);
                            iCounter++;
                            nodalDisplacements[iCounter, 0] = loadCase;
                            nodalDisplacements[iCounter, 1] = memberName;

                            if (!(nodeString is null))
                            {
                                nodeNumber2 = nodeString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                            nodalDisplacements[iCounter, 2] = nodeNumber2;
                            nodalDisplacements[iCounter, 3] = GetStringFormattedValue(nodeValue.Value["100.0"]);
                            iCounter++;

                        }
                    }
                    // Every property, displacement_x included, goes to all five calls along with a
                    // direction name and target column, and each returned counter carries over to
                    // the next property and load case.
                    yDispCounter = GetPropertyValues(nodalDisplacements, yDispCounter, nodalDisplace, "displacement_y", 4);
                    zDispCounter = GetPropertyValues(nodalDisplacements, zDispCounter, nodalDisplace, "displacement_z", 5);
                    xRotCounter = GetPropertyValues(nodalDisplacements, xRotCounter, nodalDisplace, "rotation_x", 6);
                    yRotCounter = GetPropertyValues(nodalDisplacements, yRotCounter, nodalDisplace, "rotation_y", 7);
                    zRotCounter = GetPropertyValues(nodalDisplacements, zRotCounter, nodalDisplace, "rotation_z", 8);
                }
            }
            // The whole preallocated array is passed on, including any rows the loop never
            // reached.
            dataView = ConvertListToDataTable(ConvertToList(nodalDisplacements, columnNames.Length), columnNames, columnTypeDict);
            return dataView;
        }
    }
}
