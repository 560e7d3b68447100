/*
 * Turns plate analysis results, held as JSON objects with one entry per load case, into DataTables
 * and into per-corner values for display on a Revit face. The parent-level tables need the
 * meshed-to-parent plate IDs from GetParentChildPlateMapping. GetMinMaxPropertyDict uses them to
 * reduce each meshed plate's minimum and maximum to one pair per parent plate, and
 * GetPlateMinMaxCombined writes one such column at a time into a shared string grid. The nodal
 * tables instead write four rows per meshed plate, one per corner. In both kinds of table the grid
 * becomes a DataTable only when the first property wrote a row. GetVisualResults chains
 * NodeUtil.GetModifiedNodesForFace and GetMeshedPlates to find the meshed plates on a face and
 * their corner coordinates, then keeps the largest result seen at each corner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkyCivAPI.Models;
using Autodesk.Revit.DB;
using System.Data;
using NorteTec.Models;
using ElleTro;
using Newtonsoft.Json.Linq;

namespace NorteTec.Util
{
    /// <summary>
    /// Static helpers on top of S3DResultDisplayUtil, which supplies GetStringFormattedValue,
    /// GetDoubleFormattedValue, ConvertToList, ConvertListToDataTable and GetPlatePropertyValues
    /// used throughout.
    /// </summary>
    class PlateDisplayUtil:S3DResultDisplayUtil
    {

        /// <summary>
        /// Maps each meshed plate ID to its parent plate ID, read from the "parent_plate" field of
        /// every entry under "meshed_plates". Every parent-level table takes this dictionary, and a
        /// meshed plate missing from it is left out of those tables. For example, meshed plates
        /// "11" and "12" with parent "1" give {"11":"1","12":"1"}.
        /// </summary>
        public static Dictionary<String, String> GetParentChildPlateMapping(JObject inputJsonObject)
        {
            var plateJTokens = (inputJsonObject.Values()).ToArray();
            Dictionary<string, string> parentChildPltDict = new Dictionary<string, string>();
            // Each child is a JProperty whose name is the meshed plate ID, so ToObject<JProperty>
            // yields both the key and the value object.
            List<JToken> jTokenMeshedPlates = inputJsonObject["meshed_plates"].ToList();
            foreach (var meshedPlateJtoken in jTokenMeshedPlates)
            {
                string keyPlate = meshedPlateJtoken.ToObject<JProperty>().Name;
                string valPlate = meshedPlateJtoken.ToObject<JProperty>().Value["parent_plate"].ToString();
                // Add throws on a repeated key, but property names within one JObject are
                // distinct, so each meshed plate is added once.
                parentChildPltDict.Add(keyPlate, valPlate);
            }
            return parentChildPltDict;
        }
        /// <summary>
        /// Builds the per-parent-plate table of principal and von Mises stresses, top and bottom,
        /// for every load case. Each load case writes one heading row with its name, then a "Min"
        /// row and a "Max" row per parent plate. Each of the six stress columns is filled by its
        /// own counter walking down those same rows. Returns null when no major principal top entry
        /// maps to a parent plate.
        /// </summary>
        public static DataTable GetPrincStressVonMisesDataTable(Dictionary<String, String> memberNodeDict, Dictionary<String, String> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> listData = new List<string[]>();
            string[] headers = { "Load Case", "Plate ID", "Major Principal Top (MPa)",
                "Major Principal Bottom (MPa)","Minor Principal Top (MPa)","Minor Principal Bottom (MPa)",
                "Von Mises Top (MPa)","Von Mises Bottom (MPa)"};
            // Column 0 mixes load case names on heading rows with "Min"/"Max" labels on data rows,
            // which is why it is the one column typed as a string by name here.
            Dictionary<string, string> headerTypes = new Dictionary<string, string>();
            headerTypes.Add("Load Case", "System.String");
            headerTypes.Add("Default", "System.Double");
            DataTable objDataTable = null;

            // Each value of the results object is read as one load case carrying "name",
            // "plate_minimums" and "plate_maximums".
            var plateJTokens = (analysisResuObject.Values()).ToArray();
            // One row pair is written per distinct parent plate, so meshed plates that share a
            // parent count once here.
            List<string> memberIdList = parentChildPltDict.Values.Distinct().ToList();
            // Each load case needs 1 + 2 × parents rows, while headers.Length + 2 = 10 rows per
            // parent are reserved. With 3 parent plates and 2 load cases the grid has 60 rows and
            // the fill uses 2 × 7 = 14. Rows that are never written stay null.
            string[,] plateBenShearMinMax2D = new string[(headers.Length+2) * memberIdList.Count * plateJTokens.Length, headers.Length];
            // Six counters, one per stress column. They start together and all step over the
            // heading row of every load case. After that, each advances two rows per parent plate
            // when its own property is met.
            int majorTopCounter = 0, majorBtmCounter = 0;
            int minorTopCounter = 0, minorBtmCounter = 0;
            int vonMisesTopCounter = 0, vonMisesBtmCounter = 0;
            bool containsValues = false;
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                string loadcaseType = (string)plateJTokens[i]["type"];

                // Both blocks hold one property per result type, and the value of each property
                // lists meshed plate IDs with their numbers.
                List<JToken> jsonMinArray = plateJTokens[i]["plate_minimums"].ToList();
                List<JToken> jsonMaxArray = plateJTokens[i]["plate_maximums"].ToList();
                // The heading row is placed at majorTopCounter, so each next load case starts just
                // below the last row written for major principal top.
                var currRunningCounter = majorTopCounter;
                plateBenShearMinMax2D[currRunningCounter, 0] = loadCase;
                // All six counters step past the heading row, so the data rows of every column
                // start one row below it.
                majorTopCounter++;
                majorBtmCounter++;
                minorTopCounter++;
                minorBtmCounter++;
                vonMisesTopCounter++;
                vonMisesBtmCounter++;
                // Clears the value columns of the heading row. Column 1 is never written on that
                // row.
                for (int j = 2; j < headers.Length; j++)
                {
                    plateBenShearMinMax2D[currRunningCounter, j] = null;
                }
                // The minimum and maximum lists are walked in step. Only the minimum entry's name
                // is checked, so entry jsonCounter of plate_maximums must be the same property as
                // entry jsonCounter of plate_minimums.
                for (int jsonCounter = 0; jsonCounter < jsonMinArray.Count; jsonCounter++)
                {
                    JProperty jMinProperty = jsonMinArray[jsonCounter].ToObject<JProperty>();
                    JProperty jMaxProperty = jsonMaxArray[jsonCounter].ToObject<JProperty>();
                    // Major principal top is written inline, not through GetPlateMinMaxCombined,
                    // because it also fills the "Min"/"Max" label and the parent plate ID that
                    // every other column shares.
                    if(jMinProperty.Name.Equals("stress_major_principal_top"))
                    {
                        var minTopArr = jMinProperty.Values().ToArray();
                        var maxTopArr = jMaxProperty.Values().ToArray();
                        // Both dictionaries are keyed by parent plate ID. maxDict is read with
                        // each key of minDict, so both must hold the same parents.
                        Dictionary<string, double> minDict = GetMinMaxPropertyDict(parentChildPltDict, minTopArr, "Min");
                        Dictionary<string, double> maxDict = GetMinMaxPropertyDict(parentChildPltDict, maxTopArr, "Max");

                        foreach (var key in minDict.Keys)
                        {
                            // containsValues is set only here, so a table is produced only if
                            // major principal top yields at least one parent plate.
                            containsValues = true;
                            plateBenShearMinMax2D[majorTopCounter, 0] = "Min";
                            plateBenShearMinMax2D[majorTopCounter, 1] = key;
                            plateBenShearMinMax2D[majorTopCounter, 2] = GetStringFormattedValue(minDict[key]);
                            majorTopCounter++;

                            plateBenShearMinMax2D[majorTopCounter, 0] = "Max";
                            plateBenShearMinMax2D[majorTopCounter, 1] = key;
                            plateBenShearMinMax2D[majorTopCounter, 2] = GetStringFormattedValue(maxDict[key]);
                            majorTopCounter++;
                        }
                    }
                    // Each call writes only when this entry carries the named property, so for any
                    // one jsonCounter at most one of the six counters moves. The columns 3 to 7
                    // follow the header order.
                    majorBtmCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_major_principal_btm", majorBtmCounter, jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    minorTopCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_minor_principal_top", minorTopCounter, jMinProperty, jMaxProperty, 4, parentChildPltDict);
                    minorBtmCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_minor_principal_btm", minorBtmCounter, jMinProperty, jMaxProperty, 5, parentChildPltDict);
                    vonMisesTopCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_von_mises_top", vonMisesTopCounter, jMinProperty, jMaxProperty, 6, parentChildPltDict);
                    vonMisesBtmCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_von_mises_btm", vonMisesBtmCounter, jMinProperty, jMaxProperty, 7, parentChildPltDict);
                }
            }
            // Without any major principal top rows the method returns null rather than an empty
            // table.
            if (containsValues)
            {
                List<string[]> plateBenShearList = ConvertToList(plateBenShearMinMax2D, headers.Length);
                objDataTable = ConvertListToDataTable(plateBenShearList, headers, headerTypes);
            }
            return objDataTable;
        }

        /// <summary>
        /// Collects the corner coordinates of every parent plate under "plates", keyed by node ID.
        /// The "nodes" field is a comma-separated string whose first four entries are read, so a
        /// plate listing fewer than four entries throws IndexOutOfRangeException.
        /// </summary>
        public static Dictionary<string, XYZ> GetParentPlateNodes(JObject inputJsonModelObj, Dictionary<string, XYZ> modifiedNodeDict)
        {
            List<JToken> jsonPlateArray = inputJsonModelObj["plates"].ToList();
            Dictionary<string, XYZ> parentNodesList = new Dictionary<string, XYZ>();
            string plateNodeA, plateNodeB, plateNodeC;
            string plateNodeD = "";
            foreach (var plateJToken in jsonPlateArray)
            {
                string pltNodesStr = plateJToken.ToObject<JProperty>().Value["nodes"].ToString();
                plateNodeA = pltNodesStr.Split(',')[0];
                plateNodeB = pltNodesStr.Split(',')[1];
                plateNodeC = pltNodesStr.Split(',')[2];
                plateNodeD = pltNodesStr.Split(',')[3];
                string plateID = plateJToken.ToObject<JProperty>().Name;
                // A node missing from modifiedNodeDict leaves the out value null, and that null is
                // still stored under the node's ID.
                modifiedNodeDict.TryGetValue(plateNodeA, out XYZ xyzNodeA);
                // Indexer assignment is used rather than Add because neighboring plates share
                // corner nodes. A repeated node only overwrites its earlier entry with the same
                // lookup result.
                parentNodesList[plateNodeA] = xyzNodeA;
                modifiedNodeDict.TryGetValue(plateNodeB, out XYZ xyzNodeB);
                parentNodesList[plateNodeB] = xyzNodeB;
                modifiedNodeDict.TryGetValue(plateNodeC, out XYZ xyzNodeC);
                parentNodesList[plateNodeC] = xyzNodeC;
                modifiedNodeDict.TryGetValue(plateNodeD, out XYZ xyzNodeD);
                parentNodesList[plateNodeD] = xyzNodeD;
            }
            return parentNodesList;
        }
        /// <summary>
        /// Writes one result column of a parent-level table. When jMinProperty carries
        /// propertyName, its entries and those of jMaxProperty are reduced per parent plate. Each
        /// parent is then written as a min value followed by a max value in column secondDCounter,
        /// starting at row firstDCounter. The method returns the row after the last one written, or
        /// firstDCounter unchanged when the name does not match. For example, two parents starting
        /// at row 1 fill rows 1 to 4 and return 5.
        /// </summary>
        public static int GetPlateMinMaxCombined(string[,] plateBenShearMinMax2D, string propertyName, int firstDCounter, JProperty jMinProperty, JProperty jMaxProperty, int secondDCounter, Dictionary<string, string> parentChildPltDict)
        {
            if (jMinProperty.Name.Equals(propertyName))
            {
                var minArr = jMinProperty.Values().ToArray();
                var maxArr = jMaxProperty.Values().ToArray();
                Dictionary<string, double> minDict = GetMinMaxPropertyDict(parentChildPltDict, minArr, "Min");
                Dictionary<string, double> maxDict = GetMinMaxPropertyDict(parentChildPltDict, maxArr, "Max");
                // Rows follow minDict's key order. They line up with the labels written by the
                // table's first column only while both properties produce their parents in the
                // same order.
                foreach (var key in minDict.Keys)
                {
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(minDict[key]);
                    firstDCounter++;
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(maxDict[key]);
                    firstDCounter++;
                }
            }
            return firstDCounter;
        }
        
        /// <summary>
        /// Variant without parent grouping. It pairs the entry at each position of the minimum list
        /// with the entry at the same position of the maximum list, so both lists must name meshed
        /// plates in the same order. It writes two rows per entry and returns the row after the
        /// last one written.
        /// </summary>
        public static int GetPlateMinMaxCombined(string[,] plateBenShearMinMax2D, string propertyName, int firstDCounter, JProperty jMinProperty, JProperty jMaxProperty, int secondDCounter)
        {
            if (jMinProperty.Name.Equals(propertyName))
            {
                var minArr = jMinProperty.Values().ToArray();
                var maxArr = jMaxProperty.Values().ToArray();
                for (int minMaxValCounter = 0; minMaxValCounter < minArr.Count(); minMaxValCounter++)
                {
                    JProperty jMinNameProperty = minArr[minMaxValCounter].ToObject<JProperty>();
                    JProperty jMaxNameProperty = maxArr[minMaxValCounter].ToObject<JProperty>();
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(jMinNameProperty.Value);
                    firstDCounter++;
                    plateBenShearMinMax2D[firstDCounter, secondDCounter] = GetStringFormattedValue(jMaxNameProperty.Value);
                    firstDCounter++;
                }
            }
            return firstDCounter;
        }

        /// <summary>
        /// Reduces per-meshed-plate values to one value per parent plate: the smallest for "Min"
        /// and the largest for "Max". Entries whose meshed plate ID has no parent in
        /// parentChildPltDict are skipped. For example, children 11 and 12 of parent 1 holding -3
        /// and -5 give {1: -5} for "Min" and {1: -3} for "Max".
        /// </summary>
        private static Dictionary<string, double> GetMinMaxPropertyDict(Dictionary<String, String> parentChildPltDict, Newtonsoft.Json.Linq.JToken[] propertyArr, string minMaxOperator)
        {
            Dictionary<string, double> minMaxDict = new Dictionary<string, double>();
            foreach (var propertyVal in propertyArr)
            {
                JProperty jMinNameProperty = propertyVal.ToObject<JProperty>();
                string plateID = jMinNameProperty.Name;
                double propertyVlaue = GetDoubleFormattedValue(jMinNameProperty);
                string parentPlateId = null;
                // A meshed plate absent from the mapping leaves parentPlateId null, and its value
                // is dropped below.
                parentChildPltDict.TryGetValue(plateID, out parentPlateId);
                if (parentPlateId != null)
                {
                    Double storedValue = 0d;
                    // The first value seen for a parent is stored as it is. Later values replace
                    // it only when strictly smaller (Min) or strictly larger (Max), so ties keep
                    // the first value.
                    if (minMaxDict.ContainsKey(parentPlateId))
                    {
                        minMaxDict.TryGetValue(parentPlateId, out storedValue);
                        // An operator other than "Min" or "Max" matches neither branch, which
                        // leaves the first value seen for each parent.
                        if("Min".Equals(minMaxOperator))
                        {
                            if (storedValue > propertyVlaue)
                            {
                                minMaxDict[parentPlateId] = propertyVlaue;
                            }
                        }
                        if ("Max".Equals(minMaxOperator))
                        {
                            if (storedValue < propertyVlaue)
                            {
                                minMaxDict[parentPlateId] = propertyVlaue;
                            }
                        }
                    }
                    else
                    {
                        minMaxDict[parentPlateId] = propertyVlaue;
                    }
                }
            }
            return minMaxDict;
        }


        /// <summary>
        /// Builds the per-parent-plate bending and shear stress table in the same layout as the
        /// principal stress table: a heading row per load case, then Min and Max rows per parent
        /// plate. stress_xx_top fills the labels, the plate IDs and column 2. The seven other
        /// stress properties fill columns 3 to 9 through GetPlateMinMaxCombined. Returns null when
        /// stress_xx_top gives no parent plate.
        /// </summary>
        public static DataTable GetBendingShearStressDataTable(Dictionary<String, String> memberNodeDict, Dictionary<String, String> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> listData = new List<string[]>();
            string[] headers = { "Load Case", "Plate ID", "Stress XX Top (MPa)", "Stress XX Bottom (MPa)",
                "Stress YY Top (MPa)","Stress YY Bottom (MPa)","Stress XY Top (MPa)",
                "Stress XY Bottom (MPa)","Shear Stress Top (MPa)","Shear Stress Bottom (MPa)"};
            Dictionary<string, string> headerTypes = new Dictionary<string, string>();
            headerTypes.Add("Load Case", "System.String");
            headerTypes.Add("Default", "System.Double");
            DataTable objDataTable = null;

            var plateJTokens = (analysisResuObject.Values()).ToArray();
            // Capacity is (headers + 2) rows per parent plate per load case, as in the principal
            // stress table; each load case needs 1 + 2 * plates rows.
            string[,] plateBenShearMinMax2D = new string[(headers.Length+2) * parentChildPltDict.Values.Distinct().Count() * plateJTokens.Length, headers.Length];
            // Eight counters, one per value column. stressXXTopCounter also decides where each
            // load case's heading row goes.
            int stressXXTopCounter = 0, stressXXBtmCounter = 0;
            int stressYYTopCounter = 0, stressYYBtmCounter = 0;
            int stressXYTopCounter = 0, stressXYBtmCounter = 0;
            int maxShearTopCounter = 0, maxShearBtmCounter = 0;
            bool containsValues = false;
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                string loadcaseType = (string)plateJTokens[i]["type"];

                List<JToken> jsonMinArray = plateJTokens[i]["plate_minimums"].ToList();
                List<JToken> jsonMaxArray = plateJTokens[i]["plate_maximums"].ToList();
                // The heading row position comes from stressXXTopCounter, the column that also
                // writes the labels and plate IDs.
                var currRunningCounter = stressXXTopCounter;
                plateBenShearMinMax2D[currRunningCounter, 0] = loadCase;
                stressXXTopCounter++;
                stressXXBtmCounter++;
                stressYYTopCounter++;
                stressYYBtmCounter++;
                stressXYTopCounter++;
                stressXYBtmCounter++;
                maxShearTopCounter++;
                maxShearBtmCounter++;
                for (int j = 2; j < headers.Length; j++)
                {
                    plateBenShearMinMax2D[currRunningCounter, j] = null;
                }
                // Only the minimum entry's name selects the property. The maximum entry at the
                // same index is taken as its pair.
                for (int jsonCounter = 0; jsonCounter < jsonMinArray.Count; jsonCounter++)
                {
                    JProperty jMinProperty = jsonMinArray[jsonCounter].ToObject<JProperty>();
                    JProperty jMaxProperty = jsonMaxArray[jsonCounter].ToObject<JProperty>();
                    if(jMinProperty.Name.Equals("stress_xx_top"))
                    {
                        var minTopArr = jMinProperty.Values().ToArray();
                        var maxTopArr = jMaxProperty.Values().ToArray();
                        Dictionary<string, double> minDict = GetMinMaxPropertyDict(parentChildPltDict, minTopArr, "Min");
                        Dictionary<string, double> maxDict = GetMinMaxPropertyDict(parentChildPltDict, maxTopArr, "Max");

                        foreach (var key in minDict.Keys)
                        {
                            // Only stress_xx_top sets containsValues, so the other stress
                            // properties alone never produce a table.
                            containsValues = true;
                            plateBenShearMinMax2D[stressXXTopCounter, 0] = "Min";
                            plateBenShearMinMax2D[stressXXTopCounter, 1] = key;
                            plateBenShearMinMax2D[stressXXTopCounter, 2] = GetStringFormattedValue(minDict[key]);
                            stressXXTopCounter++;

                            plateBenShearMinMax2D[stressXXTopCounter, 0] = "Max";
                            plateBenShearMinMax2D[stressXXTopCounter, 1] = key;
                            plateBenShearMinMax2D[stressXXTopCounter, 2] = GetStringFormattedValue(maxDict[key]);
                            stressXXTopCounter++;
                        }
                    }
                    // Each call writes only if this entry is its named property; otherwise it
                    // returns its counter unchanged.
                    stressXXBtmCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_xx_btm", stressXXBtmCounter, jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    stressYYTopCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_yy_top", stressYYTopCounter, jMinProperty, jMaxProperty, 4, parentChildPltDict);
                    stressYYBtmCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_yy_btm", stressYYBtmCounter, jMinProperty, jMaxProperty, 5, parentChildPltDict);
                    stressXYTopCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_xy_top", stressXYTopCounter, jMinProperty, jMaxProperty, 6, parentChildPltDict);
                    stressXYBtmCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_xy_btm", stressXYBtmCounter, jMinProperty, jMaxProperty, 7, parentChildPltDict);
                    maxShearTopCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_max_shear_top", maxShearTopCounter, jMinProperty, jMaxProperty, 8, parentChildPltDict);
                    maxShearBtmCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "stress_max_shear_btm", maxShearBtmCounter, jMinProperty, jMaxProperty, 9, parentChildPltDict);
                }
            }
            if (containsValues)
            {
                List<string[]> plateBenShearList = ConvertToList(plateBenShearMinMax2D, headers.Length);
                objDataTable = ConvertListToDataTable(plateBenShearList, headers, headerTypes);
            }
            return objDataTable;
        }

        /// <summary>
        /// Builds the per-parent-plate table of membrane forces and transverse shear forces, with
        /// the same heading-row and Min/Max layout as the stress tables. force_x writes the labels,
        /// the plate IDs and column 2. force_y, force_xy, force_xz and force_yz fill columns 3 to
        /// 6. Returns null when force_x gives no parent plate.
        /// </summary>
        public static DataTable GetMembShearForceDataTable(Dictionary<String, String> memberNodeDict, Dictionary<String, String> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> listData = new List<string[]>();
            string[] headers = { "Load Case", "Plate ID", "Membrane XX", "Membrane YY",
                "Membrane XY","Shear Force XZ","Shear Force YZ"};
            Dictionary<string, string> headerTypes = new Dictionary<string, string>();
            headerTypes.Add("Load Case", "System.String");
            headerTypes.Add("Default", "System.Double");
            DataTable objDataTable = null;

            var plateJTokens = (analysisResuObject.Values()).ToArray();
            // Capacity is (7 + 2) rows per parent plate per load case.
            string[,] plateBenShearMinMax2D = new string[(headers.Length+2) * parentChildPltDict.Values.Distinct().Count() * plateJTokens.Length, headers.Length];
            // One counter per value column. forceXCounter also places each load case's heading
            // row.
            int forceXCounter = 0, forceYCounter = 0;
            int forceXZCounter = 0, forceYZCounter = 0;
            int forceXYCounter = 0;
            bool containsValues = false;
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                string loadcaseType = (string)plateJTokens[i]["type"];

                List<JToken> jsonMinArray = plateJTokens[i]["plate_minimums"].ToList();
                List<JToken> jsonMaxArray = plateJTokens[i]["plate_maximums"].ToList();
                var currRunningCounter = forceXCounter;
                plateBenShearMinMax2D[currRunningCounter, 0] = loadCase;
                forceXCounter++;
                forceYCounter++;
                forceXZCounter++;
                forceYZCounter++;
                forceXYCounter++;
                for (int j = 2; j < headers.Length; j++)
                {
                    plateBenShearMinMax2D[currRunningCounter, j] = null;
                }
                for (int jsonCounter = 0; jsonCounter < jsonMinArray.Count; jsonCounter++)
                {
                    JProperty jMinProperty = jsonMinArray[jsonCounter].ToObject<JProperty>();
                    JProperty jMaxProperty = jsonMaxArray[jsonCounter].ToObject<JProperty>();
                    // force_x is the driving property: its rows carry the Min/Max label and the
                    // parent plate ID that the other four columns line up with.
                    if(jMinProperty.Name.Equals("force_x"))
                    {
                        var minTopArr = jMinProperty.Values().ToArray();
                        var maxTopArr = jMaxProperty.Values().ToArray();
                        Dictionary<string, double> minDict = GetMinMaxPropertyDict(parentChildPltDict, minTopArr, "Min");
                        Dictionary<string, double> maxDict = GetMinMaxPropertyDict(parentChildPltDict, maxTopArr, "Max");

                        foreach (var key in minDict.Keys)
                        {
                            containsValues = true;
                            plateBenShearMinMax2D[forceXCounter, 0] = "Min";
                            plateBenShearMinMax2D[forceXCounter, 1] = key;
                            plateBenShearMinMax2D[forceXCounter, 2] = GetStringFormattedValue(minDict[key]);
                            forceXCounter++;

                            plateBenShearMinMax2D[forceXCounter, 0] = "Max";
                            plateBenShearMinMax2D[forceXCounter, 1] = key;
                            plateBenShearMinMax2D[forceXCounter, 2] = GetStringFormattedValue(maxDict[key]);
                            forceXCounter++;
                        }
                    }
                    // Column numbers follow the header order, so force_xy goes to "Membrane XY" in
                    // column 4, ahead of the two shear forces.
                    forceYCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "force_y", forceYCounter, jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    forceXYCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "force_xy", forceXYCounter, jMinProperty, jMaxProperty, 4, parentChildPltDict);
                    forceXZCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "force_xz", forceXZCounter, jMinProperty, jMaxProperty, 5, parentChildPltDict);
                    forceYZCounter = GetPlateMinMaxCombined(plateBenShearMinMax2D, "force_yz", forceYZCounter, jMinProperty, jMaxProperty, 6, parentChildPltDict);
                }
            }
            if (containsValues)
            {
                List<string[]> plateBenShearList = ConvertToList(plateBenShearMinMax2D, headers.Length);
                objDataTable = ConvertListToDataTable(plateBenShearList, headers, headerTypes);
            }
            return objDataTable;
        }

        /// <summary>
        /// Builds the nodal displacement table with four rows per meshed plate and load case, one
        /// per corner node. The load case name repeats on every row, while the meshed plate ID
        /// appears only on the corner 1 row and the other three rows hold an empty string.
        /// displacement_x writes the identifying columns and column 3. The Y, Z and sum values are
        /// filled by GetPlatePropertyValues into columns 4 to 6. Unlike the parent-level tables,
        /// this one takes no parent mapping and has no heading rows.
        /// </summary>
        public static DataTable GetPlateDisplacementDataTable(Dictionary<String, String> memberNodeDict, Dictionary<String, String> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> listData = new List<string[]>();
            string[] headers = { "Load Case", "Meshed Plate", "Node Number", "Global X",
                "Global Y","Global Z","Total"};
            Dictionary<string, string> headerTypes = new Dictionary<string, string>();
            headerTypes.Add("Load Case", "System.String");
            headerTypes.Add("Meshed Plate", "System.String");
            headerTypes.Add("Default", "System.Double");
            DataTable objDataTable = null;

            var plateJTokens = (analysisResuObject.Values()).ToArray();
            // Capacity is 4 rows per meshed plate of each load case, counted on its longest
            // property.
            string[,] plateDisplacement2D = new string[4 * plateJTokens.Sum(loadCase => loadCase["plate_displacements"].Values().Select(p => p.Count()).DefaultIfEmpty().Max()), headers.Length];
            // Four counters, one per value column, all starting at row 0 and never reset. Rows of
            // later load cases therefore continue below those of earlier ones.
            int dispXCounter = 0, dispYCounter = 0;
            int dispZCounter = 0, totalDisplacement = 0;
            bool containsValues = false;
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                string loadcaseType = (string)plateJTokens[i]["type"];

                List<JToken> jsonDisplArray = plateJTokens[i]["plate_displacements"].ToList();
                foreach (var plateDisplacement in jsonDisplArray)
                {
                    JProperty jDisplProperty = plateDisplacement.ToObject<JProperty>();
                    // displacement_x is the only property that writes the load case, plate ID and
                    // node number, so a meshed plate gets identifying columns only if it appears
                    // under displacement_x.
                    if (jDisplProperty.Name.Equals("displacement_x"))
                    {
                        var valuesArray = jDisplProperty.Values().ToArray();
                        // Each entry maps a meshed plate ID to an array whose values at indices 0
                        // to 3 are read in order as corners 1 to 4.
                        foreach (JProperty val in valuesArray)
                        {
                            containsValues = true;
                            plateDisplacement2D[dispXCounter, 0] = loadCase;
                            string pltID = val.ToObject<JProperty>().Name;
                            plateDisplacement2D[dispXCounter, 1] = pltID;
                            plateDisplacement2D[dispXCounter, 2] = "1";
                            plateDisplacement2D[dispXCounter, 3] = GetStringFormattedValue(val.Value[0]);
                            dispXCounter++;

                            plateDisplacement2D[dispXCounter, 0] = loadCase;
                            // Only the first of the four rows names the plate. The blank rows are
                            // why "Meshed Plate" is typed as a string.
                            plateDisplacement2D[dispXCounter, 1] = "";
                            plateDisplacement2D[dispXCounter, 2] = "2";
                            plateDisplacement2D[dispXCounter, 3] = GetStringFormattedValue(val.Value[1]);
                            dispXCounter++;

                            plateDisplacement2D[dispXCounter, 0] = loadCase;
                            plateDisplacement2D[dispXCounter, 1] = "";
                            plateDisplacement2D[dispXCounter, 2] = "3";
                            plateDisplacement2D[dispXCounter, 3] = GetStringFormattedValue(val.Value[2]);
                            dispXCounter++;

                            plateDisplacement2D[dispXCounter, 0] = loadCase;
                            plateDisplacement2D[dispXCounter, 1] = "";
                            plateDisplacement2D[dispXCounter, 2] = "4";
                            plateDisplacement2D[dispXCounter, 3] = GetStringFormattedValue(val.Value[3]);
                            dispXCounter++;
                        }
                    }
                    // The other properties go through GetPlatePropertyValues, each with its own
                    // counter and target column. The returned value becomes that counter's next
                    // starting row.
                    dispYCounter = GetPlatePropertyValues(plateDisplacement2D, dispYCounter, jDisplProperty, "displacement_y", 4);
                    dispZCounter = GetPlatePropertyValues(plateDisplacement2D, dispZCounter, jDisplProperty, "displacement_z", 5);
                    totalDisplacement = GetPlatePropertyValues(plateDisplacement2D, totalDisplacement, jDisplProperty, "displacement_sum", 6);
                }
            }
            if (containsValues)
            {
                List<string[]> plateDisplList = ConvertToList(plateDisplacement2D, headers.Length);
                objDataTable = ConvertListToDataTable(plateDisplList, headers, headerTypes);
            }
            return objDataTable;
        }

        /// <summary>
        /// Builds the nodal plate force table in the same four-rows-per-meshed-plate layout as the
        /// displacement table. force_x writes the load case, the plate ID on the corner 1 row, the
        /// node number and column 3. force_y, force_xy, force_yz and force_xz fill columns 4 to 7.
        /// Returns null when no load case holds a force_x entry.
        /// </summary>
        public static DataTable GetPlateForcesDataTable(Dictionary<String, String> memberNodeDict, JObject analysisResuObject)
        {
            List<string[]> listData = new List<string[]>();
            string[] headers = { "Load Case", "Meshed Plate", "Node", "Force X", "Force Y",
                "Force XY","Force YZ", "Force XZ"};
            Dictionary<string, string> headerTypes = new Dictionary<string, string>();
            headerTypes.Add("Load Case", "System.String");
            headerTypes.Add("Meshed Plate", "System.String");
            headerTypes.Add("Default", "System.Double");
            DataTable objDataTable = null;

            var plateJTokens = (analysisResuObject.Values()).ToArray();
            // Capacity is 4 rows per meshed plate of each load case, as in the displacement table.
            string[,] plateForces2D = new string[4 * plateJTokens.Sum(loadCase => loadCase["plate_forces"].Values().Select(p => p.Count()).DefaultIfEmpty().Max()), headers.Length];
            // One counter per value column, all starting at row 0. forceXCounter alone writes the
            // identifying columns.
            int forceXCounter = 0, forceYCounter = 0;
            int forceXYCounter = 0, forceYZCounter = 0;
            int forceXZCounter = 0;
            bool containsValues = false;
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                string loadcaseType = (string)plateJTokens[i]["type"];

                // plate_forces holds one property per force or moment component, and each lists
                // meshed plate IDs with their corner values.
                List<JToken> jsonPlateForceArray = plateJTokens[i]["plate_forces"].ToList();
                foreach (var plateForceJToken in jsonPlateForceArray)
                {
                    JProperty jPlateForceProperty = plateForceJToken.ToObject<JProperty>();
                    // force_x defines the rows, so a meshed plate absent from force_x gets no
                    // identifying columns.
                    if (jPlateForceProperty.Name.Equals("force_x"))
                    {
                        var valuesArray = jPlateForceProperty.Values().ToArray();
                        foreach (JProperty val in valuesArray)
                        {
                            containsValues = true;
                            plateForces2D[forceXCounter, 0] = loadCase;
                            string pltID = val.ToObject<JProperty>().Name;
                            plateForces2D[forceXCounter, 1] = pltID;
                            plateForces2D[forceXCounter, 2] = "1";
                            plateForces2D[forceXCounter, 3] = GetStringFormattedValue(val.Value[0]);
                            forceXCounter++;

                            plateForces2D[forceXCounter, 0] = loadCase;
                            plateForces2D[forceXCounter, 1] = "";
                            plateForces2D[forceXCounter, 2] = "2";
                            plateForces2D[forceXCounter, 3] = GetStringFormattedValue(val.Value[1]);
                            forceXCounter++;

                            plateForces2D[forceXCounter, 0] = loadCase;
                            plateForces2D[forceXCounter, 1] = "";
                            plateForces2D[forceXCounter, 2] = "3";
                            plateForces2D[forceXCounter, 3] = GetStringFormattedValue(val.Value[2]);
                            forceXCounter++;

                            plateForces2D[forceXCounter, 0] = loadCase;
                            plateForces2D[forceXCounter, 1] = "";
                            plateForces2D[forceXCounter, 2] = "4";
                            plateForces2D[forceXCounter, 3] = GetStringFormattedValue(val.Value[3]);
                            forceXCounter++;
                        }
                    }
                    // The column order here is XY, YZ, XZ to match these headers, which differs
                    // from the order used in the membrane force table.
                    forceYCounter = GetPlatePropertyValues(plateForces2D, forceYCounter, jPlateForceProperty, "force_y", 4);
                    forceXYCounter = GetPlatePropertyValues(plateForces2D, forceXYCounter, jPlateForceProperty, "force_xy", 5);
                    forceYZCounter = GetPlatePropertyValues(plateForces2D, forceYZCounter, jPlateForceProperty, "force_yz", 6);
                    forceXZCounter = GetPlatePropertyValues(plateForces2D, forceXZCounter, jPlateForceProperty, "force_xz", 7);
                }
            }
            if (containsValues)
            {
                List<string[]> plateForcesList = ConvertToList(plateForces2D, headers.Length);
                objDataTable = ConvertListToDataTable(plateForcesList, headers, headerTypes);
            }
            return objDataTable;
        }

        /// <summary>
        /// Builds the nodal moment table from "plate_forces", which also carries the moment
        /// properties, with four rows per meshed plate. "Meshed Plate" is typed as a string, as
        /// in the other nodal tables, since only the first row of a plate holds its ID.
        /// </summary>
        public static DataTable GetPlateNodalMomentsDataTable(Dictionary<String, String> memberNodeDict, JObject analysisResuObject)
        {
            List<string[]> listData = new List<string[]>();
            string[] headers = { "Load Case", "Meshed Plate", "Node Number", "Moment X (kN-m)", "Moment Y (kN-m)",
                "Moment XY (kN-m)"};
            Dictionary<string, string> headerTypes = new Dictionary<string, string>();
            headerTypes.Add("Load Case", "System.String");
            headerTypes.Add("Meshed Plate", "System.String");
            headerTypes.Add("Default", "System.Double");
            DataTable objDataTable = null;

            var plateJTokens = (analysisResuObject.Values()).ToArray();
            // Capacity is 4 rows per meshed plate of each load case, as in the displacement table.
            string[,] plateMoment2D = new string[4 * plateJTokens.Sum(loadCase => loadCase["plate_forces"].Values().Select(p => p.Count()).DefaultIfEmpty().Max()), headers.Length];
            // momentXCounter drives the rows. The Y and XY counters run through
            // GetPlatePropertyValues into columns 4 and 5.
            int momentXCounter = 0, momentYCounter = 0;
            int momentXYCounter = 0;
            bool containsValues = false;
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                string loadcaseType = (string)plateJTokens[i]["type"];

                List<JToken> jsonPlateForceArray = plateJTokens[i]["plate_forces"].ToList();
                foreach (var plateForceJToken in jsonPlateForceArray)
                {
                    JProperty jPlateMomentProperty = plateForceJToken.ToObject<JProperty>();
                    // moment_x writes every identifying column, so a load case without it adds no
                    // labelled rows.
                    if (jPlateMomentProperty.Name.Equals("moment_x"))
                    {
                        var valuesArray = jPlateMomentProperty.Values().ToArray();
                        foreach (JProperty val in valuesArray)
                        {
                            containsValues = true;
                            plateMoment2D[momentXCounter, 0] = loadCase;
                            string pltID = val.ToObject<JProperty>().Name;
                            plateMoment2D[momentXCounter, 1] = pltID;
                            plateMoment2D[momentXCounter, 2] = "1";
                            plateMoment2D[momentXCounter, 3] = GetStringFormattedValue(val.Value[0]);
                            momentXCounter++;

                            plateMoment2D[momentXCounter, 0] = loadCase;
                            plateMoment2D[momentXCounter, 1] = "";
                            plateMoment2D[momentXCounter, 2] = "2";
                            plateMoment2D[momentXCounter, 3] = GetStringFormattedValue(val.Value[1]);
                            momentXCounter++;

                            plateMoment2D[momentXCounter, 0] = loadCase;
                            plateMoment2D[momentXCounter, 1] = "";
                            plateMoment2D[momentXCounter, 2] = "3";
                            plateMoment2D[momentXCounter, 3] = GetStringFormattedValue(val.Value[2]);
                            momentXCounter++;

                            plateMoment2D[momentXCounter, 0] = loadCase;
                            plateMoment2D[momentXCounter, 1] = "";
                            plateMoment2D[momentXCounter, 2] = "4";
                            plateMoment2D[momentXCounter, 3] = GetStringFormattedValue(val.Value[3]);
                            momentXCounter++;
                        }
                    }
                    momentYCounter = GetPlatePropertyValues(plateMoment2D, momentYCounter, jPlateMomentProperty, "moment_y", 4);
                    momentXYCounter = GetPlatePropertyValues(plateMoment2D, momentXYCounter, jPlateMomentProperty, "moment_xy", 5);
                }
            }
            if (containsValues)
            {
                List<string[]> plateMomentList = ConvertToList(plateMoment2D, headers.Length);
                objDataTable = ConvertListToDataTable(plateMomentList, headers, headerTypes);
            }
            return objDataTable;
        }

        /// <summary>
        /// Builds the per-parent-plate moment table from plate_minimums and plate_maximums: a
        /// heading row per load case, then Min and Max rows per parent plate. moment_x writes the
        /// labels, the plate IDs and column 2. moment_y and moment_xy fill columns 3 and 4. Returns
        /// null when moment_x gives no parent plate.
        /// </summary>
        public static DataTable GetPlateGlobalMomentsDataTable(Dictionary<String, String> memberNodeDict, Dictionary<String, String> parentChildPltDict, JObject analysisResuObject)
        {
            List<string[]> listData = new List<string[]>();
            string[] headers = { "Load Case", "Plate ID", "Moment X (kN-m)", "Moment Y (kN-m)",
                "Moment XY (kN-m)"};
            Dictionary<string, string> headerTypes = new Dictionary<string, string>();
            headerTypes.Add("Load Case", "System.String");
            headerTypes.Add("Default", "System.Double");
            DataTable objDataTable = null;

            var plateJTokens = (analysisResuObject.Values()).ToArray();
            // Capacity is (5 + 2) rows per parent plate per load case.
            string[,] plateMoment2D = new string[(headers.Length + 2) * parentChildPltDict.Values.Distinct().Count() * plateJTokens.Length, headers.Length];
            // momentXCounter also places each load case's heading row. The other two counters only
            // step over it.
            int momentXCounter = 0, momentYCounter = 0;
            int momentXYCounter = 0;
            bool containsValues = false;
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                string loadcaseType = (string)plateJTokens[i]["type"];

                List<JToken> jsonMinArray = plateJTokens[i]["plate_minimums"].ToList();
                List<JToken> jsonMaxArray = plateJTokens[i]["plate_maximums"].ToList();
                var currRunningCounter = momentXCounter;
                plateMoment2D[currRunningCounter, 0] = loadCase;
                momentXCounter++;
                momentYCounter++;
                momentXYCounter++;
                for (int j = 2; j < headers.Length; j++)
                {
                    plateMoment2D[currRunningCounter, j] = null;
                }
                for (int jsonCounter = 0; jsonCounter < jsonMinArray.Count; jsonCounter++)
                {
                    JProperty jMinProperty = jsonMinArray[jsonCounter].ToObject<JProperty>();
                    JProperty jMaxProperty = jsonMaxArray[jsonCounter].ToObject<JProperty>();
                    // Labels and parent IDs come from moment_x only. The Y and XY columns rely on
                    // GetMinMaxPropertyDict returning the parents in the same order.
                    if(jMinProperty.Name.Equals("moment_x"))
                    {
                        var minTopArr = jMinProperty.Values().ToArray();
                        var maxTopArr = jMaxProperty.Values().ToArray();
                        Dictionary<string, double> minDict = GetMinMaxPropertyDict(parentChildPltDict, minTopArr, "Min");
                        Dictionary<string, double> maxDict = GetMinMaxPropertyDict(parentChildPltDict, maxTopArr, "Max");

                        foreach (var key in minDict.Keys)
                        {
                            containsValues = true;
                            plateMoment2D[momentXCounter, 0] = "Min";
                            plateMoment2D[momentXCounter, 1] = key;
                            plateMoment2D[momentXCounter, 2] = GetStringFormattedValue(minDict[key]);
                            momentXCounter++;

                            plateMoment2D[momentXCounter, 0] = "Max";
                            plateMoment2D[momentXCounter, 1] = key;
                            plateMoment2D[momentXCounter, 2] = GetStringFormattedValue(maxDict[key]);
                            momentXCounter++;
                        }
                    }
                    momentYCounter = GetPlateMinMaxCombined(plateMoment2D, "moment_y", momentYCounter, jMinProperty, jMaxProperty, 3, parentChildPltDict);
                    momentXYCounter = GetPlateMinMaxCombined(plateMoment2D, "moment_xy", momentXYCounter, jMinProperty, jMaxProperty, 4, parentChildPltDict);
                }
            }
            if (containsValues)
            {
                List<string[]> plateMomentList = ConvertToList(plateMoment2D, headers.Length);
                objDataTable = ConvertListToDataTable(plateMomentList, headers, headerTypes);
            }
            return objDataTable;
        }

        /// <summary>
        /// Finds the one parent plate that lies on the given face and returns, for each of its
        /// meshed plates, the four corner coordinates taken from modifiedNodeDict. Without a face,
        /// every meshed plate of the model is returned.
        /// </summary>
        public static Dictionary<String, List<XYZ>> GetMeshedPlates(JObject inputJsonModelObj, Dictionary<string, XYZ> modifiedNodeDict, Face face)
        {
            //start getting nodes from the plates            
            Double unitMultiplier = 1;
            // Model coordinates are scaled by the factor from BaseUtil.GetConversionUnit when the
            // unit system is unset or "METRIC"; otherwise the factor stays 1. The scaled values
            // are what GetExistingID compares with the face points.
            if(RevitCommandExport.unit_system == null || RevitCommandExport.unit_system == "METRIC")
            {
                unitMultiplier = BaseUtil.GetConversionUnit("Meters", "to");
            }
            // Without a face there are no edge loops, so no face nodes are built and no plate can
            // match. The meshed plate loop below then keeps every plate because face is null.
            IList<CurveLoop> edges = face == null ? new List<CurveLoop>() : face.GetEdgesAsCurveLoops();
            List<XYZ> nodes = new List<XYZ>();
            List<SkyCivAPI.Models.Node> skycivapiNodes = new List<SkyCivAPI.Models.Node>();
            // Face nodes are numbered from 1 in the order first met, so no face node has ID 0, the
            // value GetExistingID gives for a corner that is not a face node.
            int currentCounter = 1;
            foreach (CurveLoop eachPlate in edges)
            {
                CurveLoopIterator curveIter = eachPlate.GetCurveLoopIterator();
                curveIter.Reset();
                while (curveIter.MoveNext())
                {
                    Curve contour = curveIter.Current;
                    XYZ firstPoint = contour.GetEndPoint(0);
                    // Rounding to five decimals lets the end of one edge and the start of the next
                    // compare equal despite tiny floating differences; the comparison below is
                    // exact on the rounded values. For example, 1.0000004 and 0.9999998 both
                    // become 1.
                    firstPoint = new XYZ(Math.Round(firstPoint.X, 5), Math.Round(firstPoint.Y, 5), Math.Round(firstPoint.Z, 5));
                    XYZ secondPoint = contour.GetEndPoint(1);
                    secondPoint = new XYZ(Math.Round(secondPoint.X, 5), Math.Round(secondPoint.Y, 5), Math.Round(secondPoint.Z, 5));
                    // Each distinct point is kept once, so the shared corner of two adjoining
                    // edges gives a single node. The check scans every point found so far.
                    if (!nodes.Any(fp => fp.X == firstPoint.X && fp.Y == firstPoint.Y && fp.Z == firstPoint.Z))
                    {
                        nodes.Add(firstPoint);
                        skycivapiNodes.Add(new SkyCivAPI.Models.Node(currentCounter++, firstPoint.X, firstPoint.Y, firstPoint.Z));
                    }
                    if (!nodes.Any(fp => fp.X == secondPoint.X && fp.Y == secondPoint.Y && fp.Z == secondPoint.Z))
                    {
                        nodes.Add(secondPoint);
                        skycivapiNodes.Add(new SkyCivAPI.Models.Node(currentCounter++, secondPoint.X, secondPoint.Y, secondPoint.Z));
                    }
                }
            }
            //end of getting nodes from the plates
            //start of getting parent plate
            //obtain the child plate mapping
            List<JToken> jsonNodeArray = inputJsonModelObj["nodes"].ToList();
            List<JToken> jsonPlateArray = inputJsonModelObj["plates"].ToList();
            string plateNodeA, plateNodeB, plateNodeC;
            string plateNodeD = "";
            int facePlateID = 0;

            // First pass: find the parent plate whose corners coincide with the face nodes.
            foreach (var plateJToken in jsonPlateArray)
            {
                string pltNodesStr = plateJToken.ToObject<JProperty>().Value["nodes"].ToString();
                plateNodeA = pltNodesStr.Split(',')[0];
                plateNodeB = pltNodesStr.Split(',')[1];
                plateNodeC = pltNodesStr.Split(',')[2];
                plateNodeD = pltNodesStr.Split(',')[3];
                // Corner nodes are found by comparing the node ID with each entry name under
                // "nodes". An ID not present gives a null token.
                JToken nodeA = jsonNodeArray.Find(x => x.ToObject<JProperty>().Name == plateNodeA);
                JToken nodeB = jsonNodeArray.Find(x => x.ToObject<JProperty>().Name == plateNodeB);
                JToken nodeC = jsonNodeArray.Find(x => x.ToObject<JProperty>().Name == plateNodeC);
                JToken nodeD = jsonNodeArray.Find(x => x.ToObject<JProperty>().Name == plateNodeD);

                JProperty jObjectNodeA = nodeA.ToObject<JProperty>();
                JProperty jObjectNodeB = nodeB.ToObject<JProperty>();
                JProperty jObjectNodeC = nodeC.ToObject<JProperty>();
                JProperty jObjectNodeD = nodeD.ToObject<JProperty>();
                // Each coordinate is read as a string, parsed with the invariant culture so a '.'
                // decimal point is accepted whatever the machine's locale, and scaled before the
                // lookup.
                var nodeIdA = NodeUtil.GetExistingID(Double.Parse(((string)jObjectNodeA.Value["x"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeA.Value["y"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeA.Value["z"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, skycivapiNodes);
                var nodeIdB = NodeUtil.GetExistingID(Double.Parse(((string)jObjectNodeB.Value["x"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeB.Value["y"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeB.Value["z"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, skycivapiNodes);
                var nodeIdC = NodeUtil.GetExistingID(Double.Parse(((string)jObjectNodeC.Value["x"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeC.Value["y"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeC.Value["z"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, skycivapiNodes);
                var nodeIdD = NodeUtil.GetExistingID(Double.Parse(((string)jObjectNodeD.Value["x"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeD.Value["y"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, Double.Parse(((string)jObjectNodeD.Value["z"]).ToString(), System.Globalization.CultureInfo.InvariantCulture) * unitMultiplier, skycivapiNodes);
                var nodesList = new int[] { nodeIdA, nodeIdB, nodeIdC, nodeIdD };
                // The plate counts as lying on the face when at least three of its corners map to
                // distinct face nodes. This tolerates a triangle whose fourth corner repeats one
                // of the others. GetExistingID gives 0 for a corner that is no face node.
                var distinctList = nodesList.Where(id => id != 0).Distinct().ToList();
                bool isPlateSame = (distinctList.Count >= 3);
                if (isPlateSame)
                {
                    // Plate names must parse as integers, because int.Parse throws otherwise.
                    facePlateID = int.Parse(plateJToken.ToObject<JProperty>().Name.ToString());
                }
                // Stops at the first matching plate, so only one parent plate per face is shown.
                // If none match, facePlateID stays 0.
                if (facePlateID > 0)
                {
                    break;
                }
            }
            // Second pass: collect the meshed plates whose parent is the matched plate, or all of
            // them without a face.
            List<JToken> jTokenMeshedPlates = inputJsonModelObj["meshed_plates"].ToList();
            Dictionary<String, List<XYZ>> parentPlate = new Dictionary<string, List<XYZ>>();

            int parentNodeId = 0;
            int parentPlateID = 0;
            foreach (var meshedPlateJtoken in jTokenMeshedPlates)
            {
                string parentPlateIdStr = meshedPlateJtoken.ToObject<JProperty>().Value["parent_plate"].ToString();
                if (parentPlateIdStr != "" && parentPlateIdStr != null)
                {
                    parentPlateID = int.Parse(parentPlateIdStr);
                }
                // When no plate matched the face, facePlateID stays 0, so this comparison passes
                // only while parentPlateID is also 0.
                if (face == null || parentPlateID == facePlateID)
                {
                    // Corners are stored in A, B, C, D order. GetVisualResults depends on this
                    // order to pair them with the four result values of each meshed plate.
                    List<XYZ> xyzList = new List<XYZ>(4);
                    string id = meshedPlateJtoken.ToObject<JProperty>().Name;

                    // A node ID that fails to parse becomes 0 and is looked up as "0". A missing
                    // lookup adds a null corner, which keeps the list at four entries.
                    int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_A"].ToString(), out parentNodeId);
                    modifiedNodeDict.TryGetValue(parentNodeId + "", out XYZ parentNodeAXYZ);
                    xyzList.Add(parentNodeAXYZ);
                    int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_B"].ToString(), out parentNodeId);
                    modifiedNodeDict.TryGetValue(parentNodeId + "", out XYZ parentNodeBXYZ);
                    xyzList.Add(parentNodeBXYZ);
                    int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_C"].ToString(), out parentNodeId);
                    modifiedNodeDict.TryGetValue(parentNodeId + "", out XYZ parentNodeCXYZ);
                    xyzList.Add(parentNodeCXYZ);
                    int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_D"].ToString(), out parentNodeId);
                    modifiedNodeDict.TryGetValue(parentNodeId + "", out XYZ parentNodeDXYZ);
                    xyzList.Add(parentNodeDXYZ);
                    // Meshed plate names are distinct properties of one JObject, so Add meets no
                    // repeated key.
                    parentPlate.Add(id, xyzList);
                }
            }
            return parentPlate;
        }

        /// <summary>
        /// Lists the four corner node IDs of every meshed plate in A, B, C, D order as strings. The
        /// result holds four entries per meshed plate and repeats nodes shared between plates. A
        /// node ID that fails to parse is listed as "0".
        /// </summary>
        public static List<String> GetMeshedPlateNodes(JObject inputJsonModelObj, Dictionary<string, XYZ> modifiedNodeDict)
        {
            List<JToken> jTokenMeshedPlates = inputJsonModelObj["meshed_plates"].ToList();
            List<String> meshedPlateNodesList = new List<String>();
            int nodeA, nodeB, nodeC;
            int nodeD = 0;
            foreach (var meshedPlateJtoken in jTokenMeshedPlates)
            {
                int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_A"].ToString(), out nodeA);
                meshedPlateNodesList.Add(nodeA + "");

                int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_B"].ToString(), out nodeB);
                meshedPlateNodesList.Add(nodeB + "");

                int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_C"].ToString(), out nodeC);
                meshedPlateNodesList.Add(nodeC + "");

                int.TryParse(meshedPlateJtoken.ToObject<JProperty>().Value["node_D"].ToString(), out nodeD);
                meshedPlateNodesList.Add(nodeD + "");
            }
            return meshedPlateNodesList;
        }

        /// <summary>
        /// Gives the result value to draw at each corner point of the meshed plates on face, for
        /// the result type and load case chosen in analysisVisualContext. The corner coordinates
        /// come from NodeUtil.GetModifiedNodesForFace by way of GetMeshedPlates. Each meshed
        /// plate's four values are matched to its four corners by position. Where corners are
        /// shared, the largest value is kept, so each list in the result holds one number.
        /// </summary>
        public static Dictionary<XYZ, List<Double>> GetVisualResults(VisualizationContext analysisVisualContext, JObject analysisResuObject, JObject inputJsonModelObj, Face face)
        {
            String visualizationType = analysisVisualContext.visualizationType;
            String plateLoadCase = analysisVisualContext.LoadCase;
            Dictionary<String, XYZ> modifiedNodeDict = NodeUtil.GetModifiedNodesForFace(inputJsonModelObj, face);
            Dictionary<String, List<XYZ>> modifiedParentPlateDict = GetMeshedPlates(inputJsonModelObj, modifiedNodeDict, face);
            var plateJTokens = (analysisResuObject.Values()).ToArray();
            Dictionary<XYZ, List<Double>> parentNodeValues = new Dictionary<XYZ, List<double>>();

            // Maps each display name to the JSON property that holds it. The stress entries use
            // the top-surface properties only.
            Dictionary<string, string> resultPropertyMappingDict = new Dictionary<string, string>();
            resultPropertyMappingDict.Add("Displacement X", "displacement_x");
            resultPropertyMappingDict.Add("Displacement Y", "displacement_y");
            resultPropertyMappingDict.Add("Displacement Z", "displacement_z");
            resultPropertyMappingDict.Add("Displacement Sum", "displacement_sum");
            resultPropertyMappingDict.Add("Membrane Force X", "force_x");
            resultPropertyMappingDict.Add("Membrane Force Y", "force_y");
            resultPropertyMappingDict.Add("Membrane Force XY", "force_xy");
            resultPropertyMappingDict.Add("Shear Force XZ", "force_xz");
            resultPropertyMappingDict.Add("Shear Force YZ", "force_yz");
            resultPropertyMappingDict.Add("Moment X", "moment_x");
            resultPropertyMappingDict.Add("Moment Y", "moment_y");
            resultPropertyMappingDict.Add("Moment XY", "moment_xy");
            resultPropertyMappingDict.Add("Shear Stress XY", "stress_xy_top");
            resultPropertyMappingDict.Add("Von Mises Stress", "stress_von_mises_top");
            resultPropertyMappingDict.Add("Major Principal Stress", "stress_major_principal_top");
            resultPropertyMappingDict.Add("Minor Principal Stress", "stress_minor_principal_top");

            //get property of the JSON object
            string propertyName = null;
            resultPropertyMappingDict.TryGetValue(visualizationType, out propertyName);
            string modelLoadType = null;
            // Chooses the result group of the load case that holds the property: displacements,
            // forces (which also carry the moments), or stresses.
            switch(visualizationType)
            {
                case "Displacement X":
                case "Displacement Y":
                case "Displacement Z":
                case "Displacement Sum":
                    modelLoadType = "plate_displacements";
                    break;
                case "Membrane Force X":
                case "Membrane Force Y":
                case "Membrane Force XY":
                case "Shear Force XZ":
                case "Shear Force YZ":
                case "Moment X":
                case "Moment Y":
                case "Moment XY":
                    modelLoadType = "plate_forces";
                    break;
                case "Shear Stress XY":
                case "Von Mises Stress":
                case "Major Principal Stress":
                case "Minor Principal Stress":
                    modelLoadType = "plate_stresses";
                    break;
            }
            for (int i = 0; i < plateJTokens.Length; i++)
            {
                string loadCase = (string)plateJTokens[i]["name"];
                // Only the load case whose name equals the selected one is read. Load cases
                // without a name are skipped.
                if(loadCase != null && loadCase.Equals(plateLoadCase))
                {
                    List<JToken> jPlateMemb = plateJTokens[i][modelLoadType].ToList();
                    foreach(var memeberVJToken in jPlateMemb)
                    {
                        JProperty jPlateProperty = memeberVJToken.ToObject<JProperty>();
                        // Within the group, only the property for the chosen result type is used.
                        if (jPlateProperty.Name.Equals(propertyName))
                        {
                            var valuesArray = jPlateProperty.Values().ToArray();
                            foreach (JProperty val in valuesArray)
                            {
                                // The entry name is a meshed plate ID, which is how
                                // modifiedParentPlateDict is keyed, so only meshed plates on the
                                // face pass.
                                string parentID = val.ToObject<JProperty>().Name;
                                List<XYZ> parentPlateList = null;
                                if(modifiedParentPlateDict.ContainsKey(parentID))
                                {
                                    modifiedParentPlateDict.TryGetValue(parentID, out parentPlateList);
                                }
                                if(parentPlateList != null)
                                {
                                    XYZ[] parentPlateArr = parentPlateList.ToArray();
                                    // Index s3dCounter pairs the value at that index with the
                                    // corner in the same position, A to D.
                                    for(int s3dCounter = 0; s3dCounter < parentPlateArr.Count(); s3dCounter++)
                                    {
                                        Double resultData = GetDoubleFormattedValue(val.Value[s3dCounter]);
                                        XYZ xyzNode = parentPlateArr[s3dCounter];
                                        // Corners shared by neighboring meshed plates come from
                                        // the same modifiedNodeDict entry, so their values meet
                                        // under one key.
                                        if (!parentNodeValues.ContainsKey(xyzNode))
                                        {
                                            List<Double> xyzValList = new List<Double>();
                                            xyzValList.Add(resultData);
                                            parentNodeValues.Add(xyzNode, xyzValList);
                                        }
                                        else
                                        {
                                            List<Double> xyzValList = null;
                                            parentNodeValues.TryGetValue(xyzNode, out xyzValList);
                                            // Keeps the algebraically largest value. With 2.0 then
                                            // 5.0 the list becomes [5.0], and a later 3.0 leaves
                                            // it unchanged. For negative results, -4 then -1 keeps
                                            // -1.
                                            if (xyzValList.Max() < resultData)
                                            {
                                                xyzValList.Clear();
                                                xyzValList.Add(resultData);
                                            }
                                            parentNodeValues.Remove(xyzNode);
                                            parentNodeValues.Add(xyzNode, xyzValList);
                                        }
                                    }
                                }                                
                            }
                        }
                    }
                }
            }
            return parentNodeValues;
        }
    }
}
