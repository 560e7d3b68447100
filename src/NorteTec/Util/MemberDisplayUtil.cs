/*
 * Builds DataTables of per-member analysis results (displacements, forces, stresses and peak
 * values) from a JSON object whose property values are load cases. Each method reads one section
 * of every load case into a preallocated string grid. Each result property fills its own column
 * through its own row counter. The grid then goes through the inherited ConvertToList and
 * ConvertListToDataTable, together with the column names and a type map. Per-member rows come in
 * pairs, one for the "0.0" entry and one for the "100.0" entry, and the force and stress tables
 * label them with the member's two nodes taken from the "####"-joined values in memberNodeDict.
 * Rows only line up if every property lists the same members in the same order.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;
using NorteTec.Models;
using ElleTro.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace NorteTec.Util
{
    /// <summary>
    /// Holds static table builders only; ConvertToList, ConvertListToDataTable, GetPropertyValues,
    /// GetMinMaxPropertyValues and GetStringFormattedValue are inherited from S3DResultDisplayUtil.
    /// </summary>
    public class MemberDisplayUtil : S3DResultDisplayUtil
    {
        /// <summary>
        /// Produces six columns, with two rows per member per load case, and only
        /// memberNodeDict.Count is read from the dictionary. On any exception the message is shown
        /// to the user and null is returned.
        /// </summary>
        public static DataTable GetMemberDisplacementDataTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {
            System.Data.DataTable resultTable = null;
            string[] columnNames = { "Load Case", "Member Number", "Displacement X (mm)", "Displacement Y (mm)", "Displacement Z (mm)", "Displacement Total (mm)" };
            // The type map gives "Load Case" a string type and holds a "Default" entry of double;
            // it is passed unchanged to ConvertListToDataTable.
            Dictionary<string, string> memberDisplacementColumnDataTypes = new Dictionary<string, string>
            {
                {"Load Case", "System.String"},
                {"Default", "System.Double"}
            };
            string memberNr = "";
            string[] displacementPropertyFlags = { "displacement_x", "displacement_y", "displacement_z", "displacement_total" };
            try
            {

                // Values() yields the value of each top-level property, so the property names of
                // analysisResuObject are ignored and each value must carry "name" and
                // "member_displacements".
                JToken[] loadCases = analysisResuObject.Values().ToArray();
                // With 3 members and 2 load cases the grid is 3 * 2 * 2 = 12 rows by 6 columns.
                // Unfilled rows stay null, and more members in the JSON than in memberNodeDict run
                // past the grid and throw.
                string[,] memberDisplacements = new string[memberNodeDict.Count * 2 * loadCases.Length, columnNames.Length];
                // Only the X counter writes the load case and member columns; the other three
                // write just their own column. All four start at 0 and run over the whole grid
                // across load cases.
                int nextMemberDispRowIndex = 0, nextYDispRowIndex = 0, nextZDispRowIndex = 0, nextTotalDispRowIndex = 0;
                for (int i = 0; i < loadCases.Length; i++)
                {
                    string loadCaseName = (string)loadCases[i]["name"];
                    string loadCaseType = (string)loadCases[i]["type"];
                    var memberDisplacementProps = loadCases[i]["member_displacements"].ToList();
                    foreach (var memberDisplacementProp in memberDisplacementProps)
                    {
                        string[] rowX = new string[6];
                        string[] rowY = new string[6];
                        // Each entry of member_displacements is a property named after the result
                        // kind, whose value maps member numbers to values keyed "0.0" and "100.0".
                        var memberDisplacementPropJProp = memberDisplacementProp.ToObject<JProperty>();
                        if (memberDisplacementPropJProp.Name.Equals("displacement_x"))
                        {
                            foreach (var displacementX in memberDisplacementPropJProp.Values())
                            {
                                string memberDisplNumber = displacementX.ToObject<JProperty>().Name;
                                // Min
                                memberDisplacements[nextMemberDispRowIndex, 0] = loadCaseName;
                                memberDisplacements[nextMemberDispRowIndex, 1] = memberDisplNumber;
                                memberNr = memberDisplNumber;
                                // For member "5" in load case "LC1", row 0 gets LC1, 5 and the
                                // "0.0" value, and row 1 gets the same labels with the "100.0"
                                // value.
                                memberDisplacements[nextMemberDispRowIndex, 2] = GetStringFormattedValue(((JProperty)displacementX).Value["0.0"]);
                                nextMemberDispRowIndex++;
                                //max
                                memberDisplacements[nextMemberDispRowIndex, 0] = loadCaseName;
                                memberDisplacements[nextMemberDispRowIndex, 1] = memberDisplNumber;
                                memberDisplacements[nextMemberDispRowIndex, 2] = GetStringFormattedValue(((JProperty)displacementX).Value["100.0"]);
                                nextMemberDispRowIndex++;
                            }
                        }
                        // GetPropertyValues is called with every entry, with the property name to
                        // match and the target column; its return value replaces the counter, so
                        // each column keeps its own write position.
                        nextYDispRowIndex = GetPropertyValues(memberDisplacements, nextYDispRowIndex, memberDisplacementPropJProp, 
                            displacementPropertyFlags[1], 3);
                        nextZDispRowIndex = GetPropertyValues(memberDisplacements, nextZDispRowIndex, memberDisplacementPropJProp,
                            displacementPropertyFlags[2], 4);
                        // The total column is filled from the "displacement_sum" property.
                        nextTotalDispRowIndex = GetPropertyValues(memberDisplacements, nextTotalDispRowIndex, memberDisplacementPropJProp,
                            "displacement_sum", 5);
                    }
                }
                // Six is the column count of the grid, so each list entry is one grid row.
                List<string[]> loadCasesMembersDisplacementsList = ConvertToList(memberDisplacements, 6);
                resultTable = ConvertListToDataTable(loadCasesMembersDisplacementsList, columnNames, memberDisplacementColumnDataTypes);
            }
            catch (Exception e)
            {
                e.ToString();
                // The error reaches the user here, and the method then returns the null table.
                PromptService.ShowErrorToUser(e.Message);
            }
            return resultTable;
        }

        /// <summary>
        /// Produces nine columns; the extra Node Number column ties each of a member's two rows to
        /// one of its nodes. Any exception is swallowed and null is returned, with no message
        /// shown.
        /// </summary>
        public static DataTable GetMemberForceDataTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {            
            List<string[]> dataList = new List<string[]>();
            // need extra colum here to store the node number
            string[] columnNames = { "Load Case", "Member Number", "Node Number", "Axial Force (kN)", "Shear Y (kN)", "Shear Z (kN)",
            "Torsion (kN-m)", "Moment Y (kN-m)", "Moment Z (kN-m)" };

            Dictionary<string, string> memberForcesColumnDataTypes = new Dictionary<string, string>
            {
                {"Load Case", "System.String"},
                {"Default", "System.Double"}
            };
            string memberNr = "";
            System.Data.DataTable resultDataTable = null;
            try
            {
                JToken[] loadCases = analysisResuObject.Values().ToArray();
                // Sized like the displacement grid: two rows per member per load case.
                string[,] memberForces = new string[memberNodeDict.Count * 2 * loadCases.Length, columnNames.Length];
                // node pair of the member, separated by ####; null until a mapped member is met
                string node_str = null;
                // With a dictionary value such as "12####15", node_a becomes "12" and node_b
                // becomes "15".
                string node_a = null;
                string node_b = null;
                int nextAxialForceRowIndex = 0;
                int nextShearYRowIndex = 0, nextShearZRowIndex = 0, nextTorsionRowIndex = 0, nextBendingYRowIndex = 0, nextBendingZRowIndex = 0;
                for (int i = 0; i < loadCases.Length; i++)
                {
                    string loadCaseName = (string)loadCases[i]["name"];
                    string loadCaseType = (string)loadCases[i]["type"];
                    var memberForceProps = loadCases[i]["member_forces"].ToList();
                    foreach (var memberForceProp in memberForceProps)
                    {
                        string[] rowX = new string[columnNames.Length];
                        string[] rowY = new string[columnNames.Length];
                        var memberForceJProp = memberForceProp.ToObject<JProperty>();
                        // Only axial_force entries write the load case, member and node columns;
                        // every other force property writes just its value column.
                        if (memberForceJProp.Name.Equals("axial_force"))
                        {
                            foreach (var axialForce in memberForceJProp.Values())
                            {
                                string memberNumber = axialForce.ToObject<JProperty>().Name;
                                // same member, two nodes, use the dict to find correspodning nodes
                                memberForces[nextAxialForceRowIndex, 0] = loadCaseName;
                                memberForces[nextAxialForceRowIndex, 1] = memberNumber;
                                memberNr = memberNumber;
                                if (memberNodeDict.ContainsKey(memberNumber))
                                {
                                    // The lookup runs only for member numbers present in the
                                    // dictionary.
                                    memberNodeDict.TryGetValue(memberNumber, out node_str);
                                }
                                if (node_str != null)
                                {
                                    node_a = node_str.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                                }
                                memberForces[nextAxialForceRowIndex, 2] = node_a;
                                // The "0.0" value goes on the node_a row and the "100.0" value on
                                // the node_b row just below it.
                                memberForces[nextAxialForceRowIndex, 3] = GetStringFormattedValue(((JProperty)axialForce).Value["0.0"]);
                                nextAxialForceRowIndex++;

                                memberForces[nextAxialForceRowIndex, 0] = loadCaseName;
                                memberForces[nextAxialForceRowIndex, 1] = memberNumber;
                                if (node_str != null)
                                {
                                    // A value with no second part after splitting makes index [1]
                                    // throw, which the catch below turns into a null table.
                                    node_b = node_str.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                }
                                memberForces[nextAxialForceRowIndex, 2] = node_b;
                                memberForces[nextAxialForceRowIndex, 3] = GetStringFormattedValue(((JProperty)axialForce).Value["100.0"]);
                                nextAxialForceRowIndex++;
                            }
                        }
                        // Columns 4 to 8 get shear, torsion and bending values, in header order.
                        nextShearYRowIndex = GetPropertyValues(memberForces, nextShearYRowIndex, memberForceJProp,
                        "shear_force_y", 4);
                        nextShearZRowIndex = GetPropertyValues(memberForces, nextShearZRowIndex, memberForceJProp,
                        "shear_force_z", 5);
                        nextTorsionRowIndex = GetPropertyValues(memberForces, nextTorsionRowIndex, memberForceJProp,
                        "torsion", 6);
                        nextBendingYRowIndex = GetPropertyValues(memberForces, nextBendingYRowIndex, memberForceJProp,
                        "bending_moment_y", 7);
                        nextBendingZRowIndex = GetPropertyValues(memberForces, nextBendingZRowIndex, memberForceJProp,
                        "bending_moment_z", 8);
                    }
                }
                List<string[]> loadCasesMemberForcesList = ConvertToList(memberForces, columnNames.Length);
                // The grid's own column count keeps each list entry a full row of nine cells.
                resultDataTable = ConvertListToDataTable(loadCasesMemberForcesList, columnNames, memberForcesColumnDataTypes);
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return resultDataTable;
        }

        /// <summary>
        /// Produces eleven columns in the same paired-row layout as the force table. With no try
        /// block, any exception reaches the caller.
        /// </summary>
        public static DataTable GetMemberStressesDataTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {
            List<string[]> memberStressesList = new List<string[]>();
            string[] columnNamesString = { "Load Case", "Member Number", "Node Number", "Axial Force (kN)",
            "Top Bending Y (MPa)", "Top Bending Z (MPa)", "Bottom Bending Y (MPa)", "Bottom Bending Z (MPa)", "Shear Y (kN)",
            "Shear Z (kN)",  "Torsion (kN-m)" };

            Dictionary<string, string> memberStessesColumnDataTypes = new Dictionary<string, string>
            {
                {"Load Case", "System.String"},
                {"Default", "System.Double"}
            };

            DataTable resultTable = null;

            JToken[] loadCases = analysisResuObject.Values().ToArray();
            // Sized at two rows per member per load case, as in the other member tables.
            string[,] memberStresses = new string[memberNodeDict.Count * 2 * loadCases.Length, columnNamesString.Length];
            int nextAxialForceIndex = 0; int nextTopBendingYIndex = 0; int nextTopBendingZIndex = 0; int nextBottBendingYIndex = 0;
            int nextBottBendingZIndex = 0; int nextYShearIndex = 0; int nextZShearIndex = 0; int nextTorsionIndex = 0;
            // Null until a mapped member is met, as in the force table.
            string node_str = null;
            string node_a = null;
            string node_b = null;
            for (int i = 0; i < loadCases.Length; i++)
            {
                string loadCaseName = (string)loadCases[i]["name"];
                string loadCaseType = (string)loadCases[i]["type"];
                var memberStressProps = loadCases[i]["member_stresses"].ToList();
                foreach (var memberStressProp in memberStressProps)
                {
                    var memberStressPropJProp = memberStressProp.ToObject<JProperty>();
                    // Only axial_stress entries write the label columns; their values go into
                    // column 3.
                    if (memberStressPropJProp.Name.Equals("axial_stress"))
                    {
                        foreach (var memberAxialStress in memberStressPropJProp.Values())
                        {
                            memberStresses[nextAxialForceIndex, 0] = loadCaseName;
                            string memberID = memberAxialStress.ToObject<JProperty>().Name;
                            memberStresses[nextAxialForceIndex, 1] = memberID;
                            if (memberNodeDict.ContainsKey(memberID))
                            {
                                memberNodeDict.TryGetValue(memberID, out node_str);
                            }
                            if (node_str != null)
                            {
                                // Both node ends are resolved before the first row of the pair is
                                // written.
                                node_a = node_str.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }
                            if (node_str != null)
                            {
                                node_b = node_str.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }

                            memberStresses[nextAxialForceIndex, 2] = node_a;
                            memberStresses[nextAxialForceIndex, 3] = GetStringFormattedValue(((JProperty)memberAxialStress).Value["0.0"]);
                            nextAxialForceIndex++;

                            memberStresses[nextAxialForceIndex, 0] = loadCaseName;
                            memberStresses[nextAxialForceIndex, 1] = memberID;
                            memberStresses[nextAxialForceIndex, 2] = node_b;
                            // The "100.0" value goes on the node_b row, right after the "0.0" row
                            // for node_a.
                            memberStresses[nextAxialForceIndex, 3] = GetStringFormattedValue(((JProperty)memberAxialStress).Value["100.0"]);
                            nextAxialForceIndex++;
                        }
                    }
                    // Top and bottom bending, shear and torsion stresses fill columns 4 to 10,
                    // each with its own counter.
                    nextTopBendingYIndex = GetPropertyValues(memberStresses, nextTopBendingYIndex, memberStressPropJProp,
                    "top_bending_stress_y", 4);
                    nextTopBendingZIndex = GetPropertyValues(memberStresses, nextTopBendingZIndex, memberStressPropJProp,
                    "top_bending_stress_z", 5);
                    nextBottBendingYIndex = GetPropertyValues(memberStresses, nextBottBendingYIndex, memberStressPropJProp,
                    "btm_bending_stress_y", 6);
                    nextBottBendingZIndex = GetPropertyValues(memberStresses, nextBottBendingZIndex, memberStressPropJProp,
                    "btm_bending_stress_z", 7);
                    nextYShearIndex = GetPropertyValues(memberStresses, nextYShearIndex, memberStressPropJProp,
                    "shear_stress_y", 8);
                    nextZShearIndex = GetPropertyValues(memberStresses, nextZShearIndex, memberStressPropJProp,
                    "shear_stress_z", 9);
                    nextTorsionIndex = GetPropertyValues(memberStresses, nextTorsionIndex, memberStressPropJProp,
                    "torsion_stress", 10);
                }
            }
            List<string[]> loadCasesMemberStressesList = ConvertToList(memberStresses, columnNamesString.Length);
            // "Load Case" gets a string column and the map's "Default" entry is double, as in the
            // other tables.
            resultTable = ConvertListToDataTable(loadCasesMemberStressesList, columnNamesString, memberStessesColumnDataTypes);
            return resultTable;
        }

        /// <summary>
        /// Produces ten columns with no member or node column: for each load case, a header row
        /// holding the load case name, followed by the Min and Max rows taken from
        /// member_peak_results.
        /// </summary>
        public static DataTable GetMemberPeakResultsDataTable(Dictionary<string, string> memberNodeDict, JObject analysisResuObject)
        {
            List<string[]> memberPeakResults = new List<string[]>();
            string[] columnNamesString = { "Load Case", "Displacement X (mm)", "Displacement Y (mm)", "Displacement Z (mm)", 
                "Axial Force (kN)", "Shear Y (kN)", "Shear Z (kN)", "Torsion (kN-m)",  "Moment Y (kN-m)", "Moment Z (kN-m)"
            };

            Dictionary<string, string> memberPeakColumnDataTypes = new Dictionary<string, string>
            {
                {"Load Case", "System.String"},
                {"Default", "System.Double"}
            };

            DataTable resultTable = null;

            JToken[] loadCases = analysisResuObject.Values().ToArray();
            // add min/max attributes
            string[,] peakResults = new string[(columnNamesString.Length + 2) * 2 * loadCases.Length, columnNamesString.Length];
            int nextLoadCaseMaxMinIndex = 0, nextDxIndex = 0, nextDyIndex = 0, nextDzIndex = 0, nextAxialForceIndex = 0, nextShearYIndex = 0, nextShearZIndex = 0, nextTorsionIndex = 0, 
                nextBendingYIndex = 0, nextBendingZIndex = 0;
            for (int i = 0; i < loadCases.Length; i++)
            {
                string loadCaseName = (string)loadCases[i]["name"];
                string loadCaseType = (string)loadCases[i]["type"];
                var memberPeakResultProps = loadCases[i]["member_peak_results"].ToList();
                // The load case name goes into column 0 of this row, and the rows after it hold
                // the min/max values.
                int rowIndexInUse = nextLoadCaseMaxMinIndex;
                peakResults[rowIndexInUse, 0] = loadCaseName;
                nextLoadCaseMaxMinIndex++;
                // Every column counter steps past the header row. They stay in step with
                // nextLoadCaseMaxMinIndex only while each property adds as many rows as
                // displacement_x does.
                nextDxIndex++;
                nextDyIndex++;
                nextDzIndex++;
                nextAxialForceIndex++;
                nextShearYIndex++;
                nextShearZIndex++;
                nextTorsionIndex++;
                nextBendingYIndex++;
                nextBendingZIndex++;
                // Clears columns 2 onward of the header row so that only the load case name shows
                // there.
                for (int j = 2; j < columnNamesString.Length; j++)
                {
                    peakResults[rowIndexInUse, j] = null;
                }
                foreach (var memberPeakResultProp in memberPeakResultProps)
                {
                    var memberPeakResultJProp = memberPeakResultProp.ToObject<JProperty>();
                    if (memberPeakResultJProp.Name.Equals("displacement_x"))
                    {
                        foreach (var minMaxDisplacementX in memberPeakResultJProp.Values())
                        {
                            // The child names are expected to be "min" or "max".
                            string minMax = minMaxDisplacementX.ToObject<JProperty>().Name;

                            if (minMax != null && minMax.Equals("min"))
                            {
                                // The label overwrites column 0, so the min and max rows carry
                                // "Min" or "Max" instead of the load case name.
                                peakResults[nextLoadCaseMaxMinIndex, 0] = "Min";
                                peakResults[nextLoadCaseMaxMinIndex, 1] = GetStringFormattedValue(((JProperty)minMaxDisplacementX).Value);
                            }
                            if (minMax != null && minMax.Equals("max"))
                            {
                                peakResults[nextLoadCaseMaxMinIndex, 0] = "Max";
                                peakResults[nextLoadCaseMaxMinIndex, 1] = GetStringFormattedValue(((JProperty)minMaxDisplacementX).Value);
                            }
                            // The counter advances for every child, so a child named neither "min"
                            // nor "max" leaves an unlabelled row.
                            nextLoadCaseMaxMinIndex++;
                        }
                    }
                    // For one load case with min and max entries, row 0 holds the name, row 1 Min
                    // and row 2 Max; columns 2 to 9 land on rows 1 and 2 through their own
                    // counters.
                    nextDyIndex = GetMinMaxPropertyValues(peakResults, nextDyIndex, memberPeakResultJProp, "displacement_y", 2);
                    nextDzIndex = GetMinMaxPropertyValues(peakResults, nextDzIndex, memberPeakResultJProp, "displacement_z", 3);
                    nextAxialForceIndex = GetMinMaxPropertyValues(peakResults, nextAxialForceIndex, memberPeakResultJProp, "axial_force", 4);
                    nextShearYIndex = GetMinMaxPropertyValues(peakResults, nextShearYIndex, memberPeakResultJProp, "shear_force_y", 5);
                    nextShearZIndex = GetMinMaxPropertyValues(peakResults, nextShearZIndex, memberPeakResultJProp, "shear_force_z", 6);
                    nextTorsionIndex = GetMinMaxPropertyValues(peakResults, nextTorsionIndex, memberPeakResultJProp, "torsion", 7);
                    nextBendingYIndex = GetMinMaxPropertyValues(peakResults, nextBendingYIndex, memberPeakResultJProp, "bending_moment_y", 8);
                    nextBendingZIndex = GetMinMaxPropertyValues(peakResults, nextBendingZIndex, memberPeakResultJProp, "bending_moment_z", 9);
                }
            }
            List<string[]> loadCasesPeakResults = ConvertToList(peakResults, columnNamesString.Length);
            // The "Default" type entry applies to the value columns just as in the member tables.
            resultTable = ConvertListToDataTable(loadCasesPeakResults, columnNamesString, memberPeakColumnDataTypes);
            return resultTable;
        }
    }
}
