/*
 * Builds tables and display values from structural design-check results held in a JSON object.
 * GetRatioList reads, by position, the check results and the per-member report entries from that
 * object. It returns column headers, one row of ratios and status per member, report links, and
 * each member's largest ratio. GetVisualResults uses that largest ratio per member, follows each
 * member to its start and end node points, and gives every node point one value. GetVisualResults
 * relies on GetRatioList being run first for the member maxima.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using NorteTec.Constant.DesignResultConstants;
using NorteTec.Models;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NorteTec.Util
{
    /// <summary>
    /// Only static methods appear here; GetMemberNodeMapping and GetStringFormattedValue are not
    /// defined below, so they come from the base class or elsewhere.
    /// </summary>
    public class DesignDisplayUtil : S3DResultDisplayUtil
    {
        /// <summary>
        /// Returns two maps: member ID to its largest check ratio, and node point to a display
        /// value taken from the members that meet there.
        /// </summary>
        public static DesignVisualizationMembers GetVisualResults(JObject designResultObject, JObject inputJsonModelObj)
        {
            DesignVisualizationMembers visualizationMembers = new DesignVisualizationMembers();
            // Node points are looked up by ID string below, and each member maps to one string
            // holding its node IDs separated by "####".
            var nodeDict = NodeUtil.GetModifiedNodes(inputJsonModelObj);
            var memberNodeMapping = GetMemberNodeMapping(inputJsonModelObj);
            var designResultItems = designResultObject.Values().ToArray();
            var displayDict = new Dictionary<XYZ, double>();

            string nodeString = "";
            string startNodeID = "";
            string endNodeID = "";
            XYZ startNode;
            XYZ endNode = null;
            Dictionary<string, double> memberMaxPropertyDict = new Dictionary<string, double>();
            var resultList = designResultItems[1].ToList();


            List<string[]> propertyValues = null;
            List<string> columnNameList = null;
            var reportDict = new Dictionary<string, string>();
            var maxPropertyDict = new Dictionary<string, double>();

            // The largest-ratio map from this call drives everything below, so members absent from
            // its rows get no display value.
            GetRatioList(designResultObject, out columnNameList, out propertyValues, out reportDict, out maxPropertyDict);

            foreach (var item in maxPropertyDict)
            {
                string member = "";
                double value = 0;
                member = item.Key;
                value = item.Value;

                // Keys of maxPropertyDict are already unique, so every member is added here,
                // including members skipped just below for lacking a node mapping.
                if (!memberMaxPropertyDict.ContainsKey(member))
                {
                    memberMaxPropertyDict.Add(member, value);
                }
                // A member with no mapping entry has no nodes to take its ratio.
                if (!memberNodeMapping.TryGetValue(member, out nodeString))
                {
                    continue;
                }

                if (nodeString != null)
                {
                    // RemoveEmptyEntries drops empty pieces, so "5####9" yields start "5" and end
                    // "9"; the string must hold at least two IDs or the [1] index below throws.
                    startNodeID = nodeString.Split(new string[] { "####" }, System.StringSplitOptions.RemoveEmptyEntries)[0];
                }
                nodeDict.TryGetValue(startNodeID, out startNode);

                if (nodeString != null)
                {
                    endNodeID = nodeString.Split(new string[] { "####" }, System.StringSplitOptions.RemoveEmptyEntries)[1];
                }
                nodeDict.TryGetValue(endNodeID, out endNode);
                // The first member to reach a node sets its value, and a later member replaces it
                // only with a ratio of 1 or more; e.g. ratios 0.4, 0.7, 1.2, 0.9, 1.1 in turn
                // leave 0.4, 0.4, 1.2, 1.2, 1.1, so the last ratio of at least 1 wins rather than
                // the largest.
                if (displayDict.ContainsKey(startNode) == false)
                {
                    displayDict.Add(startNode, value);
                }
                else if (value >= 1)
                {
                    displayDict.Remove(startNode);
                    displayDict.Add(startNode, value);
                }
                // The end node follows the same rule as the start node, so a member's ratio
                // reaches both of its ends.
                if (displayDict.ContainsKey(endNode) == false)
                {
                    displayDict.Add(endNode, value);
                }
                else if (value >= 1)
                {
                    displayDict.Remove(endNode);
                    displayDict.Add(endNode, value);
                }
            }
            // Both maps are handed over as built, with no copies made.
            visualizationMembers.DisplayDict = displayDict;
            visualizationMembers.MemberPropertyDict = memberMaxPropertyDict;

            return visualizationMembers;
        }
        /// <summary>
        /// Fills the table headers, the rows, the member-to-report-link map and the
        /// member-to-largest-ratio map from one design result object; all outputs are created fresh
        /// on each call.
        /// </summary>
        public static void GetRatioList(JObject designResuObject, out List<string> columnNameList, out List<string[]> list, out Dictionary<string, string> reportDict, out Dictionary<string, double> maxPropertyDict)
        {
            reportDict = new Dictionary<string, string>();
            maxPropertyDict = new Dictionary<string, double>();
            list = new List<string[]>();

            // Item 1 holds the design checks and item 5 the per-member report entries, so the
            // object needs at least six values.
            var designResultItems = designResuObject.Values().ToArray();
            // This takes the same positional item as GetVisualResults. Each child is a JProperty
            // named after a design check; they are taken in the order the row cells are filled
            // below, whatever their order in the JSON.
            string[] fillOrder = { "axial", "axial_tension", "axial_compression", "moment_z", "moment_y", "shear_z", "shear_y", "combined", "slender", "displacement" };
            // Names not in fillOrder get index -1 and sort to the front, and OrderBy keeps ties in
            // their input order; casting a child that is not a JProperty throws.
            var resultList = designResultItems[1].OrderBy(check => System.Array.IndexOf(fillOrder, ((JProperty)check).Name)).ToList();
            List<JToken> axialList = null;
            List<JToken> axialTensionList = null;
            List<JToken> axialCompressionList = null;
            List<JToken> momentZList = null;
            List<JToken> momentYList = null;
            List<JToken> shearZList = null;
            List<JToken> shearYList = null;
            List<JToken> combinedList = null;
            List<JToken> slendernessList = null;
            List<JToken> displacementList = null;


            columnNameList = new List<string>();

            // Column order is the first column, then the checks in fill order, then Status and
            // Report.
            columnNameList.Add("Member ID(s)");

            for (int i = 0; i < resultList.Count; i++)
            {
                // Each branch keeps the check's children and adds its header, so headers follow
                // fill order and line up with the cells each row fills later.
                JProperty designCheckProperty = resultList[i].ToObject<JProperty>();
                if (designCheckProperty.Name.Equals("axial"))
                {
                    // A JProperty's only child is its value, so [0] in the row code below is the
                    // object that maps member IDs to that check's ratio.
                    axialList = resultList[i].Children().ToList();
                    columnNameList.Add("Axial");
                }
                else if (designCheckProperty.Name.Equals("axial_tension"))
                {
                    axialTensionList = resultList[i].Children().ToList();
                    columnNameList.Add(ColumnNameConstants.COLUMN_NM_AXIAL_TENSION);
                }
                else if (designCheckProperty.Name.Equals("axial_compression"))
                {
                    axialCompressionList = resultList[i].Children().ToList();
                    columnNameList.Add(ColumnNameConstants.COLUMN_NM_AXIAL_COMPRESSION);
                }
                else if (designCheckProperty.Name.Equals("moment_z"))
                {
                    momentZList = resultList[i].Children().ToList();
                    columnNameList.Add("Moment Z");
                }
                else if (designCheckProperty.Name.Equals("moment_y"))
                {
                    momentYList = resultList[i].Children().ToList();
                    columnNameList.Add("Moment Y");
                }
                else if (designCheckProperty.Name.Equals("shear_z"))
                {
                    shearZList = resultList[i].Children().ToList();
                    columnNameList.Add("Shear Z");
                }
                else if (designCheckProperty.Name.Equals("shear_y"))
                {
                    shearYList = resultList[i].Children().ToList();
                    columnNameList.Add("Shear Y");
                }
                else if (designCheckProperty.Name.Equals("combined"))
                {
                    combinedList = resultList[i].Children().ToList();
                    columnNameList.Add("Combined Axial & Moment");
                }
                else if (designCheckProperty.Name.Equals("slender"))
                {
                    slendernessList = resultList[i].Children().ToList();
                    columnNameList.Add("Slenderness");
                }
                else if (designCheckProperty.Name.Equals("displacement"))
                {
                    displacementList = resultList[i].Children().ToList();
                    columnNameList.Add("Displacement");
                }
            }
            columnNameList.Add("Status");
            columnNameList.Add("Report");
            // Sized to the header count, which is the number of checks plus three, so at least
            // three slots are never written and stay 0.
            double[] limitValueArray = new double[columnNameList.Count];
            var requestReportObjectItems = designResultItems[5].ToList();
            // Each report entry must be a property named by member; a duplicate name makes
            // ToDictionary throw, and each value needs a "pdf_download_link" field.
            var requestReportDict = requestReportObjectItems.Select(v => v as JProperty).ToDictionary(k => k.Name, v => v.Value);
            foreach (var entry in requestReportDict)
            {
                reportDict.Add(entry.Key, entry.Value["pdf_download_link"].ToString());
            }

            // Rows come only from the members of the first check that is "axial" or
            // "axial_tension", which fill order puts ahead of the others; with neither present no
            // rows or maxima are produced.
            foreach (var fc in resultList)
            {
                JProperty checkProperty = fc.ToObject<JProperty>();
                string memberReport = "";
                string value = "";
                if (checkProperty.Name.Equals("axial") || checkProperty.Name.Equals("axial_tension"))
                {
                    var axialTensionValues = checkProperty.Values();
                    // One row per member entry of the chosen check; members found only in other
                    // checks get no row.
                    foreach (JProperty tension in axialTensionValues)
                    {
                        // Row length equals the header count, and each present check fills the
                        // next cell, so cell positions match the headers.
                        string[] eachRow = new string[columnNameList.Count];
                        // Cell 0 is the member ID, and ratioIndex is the ratio slot. The three axial
                        // checks share slot 0, so the last one present overwrites it. Each later
                        // check moves to the next slot.
                        int cellIndex = 0;
                        int ratioIndex = 0;
                        memberReport = tension.Name;
                        value = tension.Value == null ? "0" : GetStringFormattedValue(tension.Value);
                        string status = "Pass";
                        eachRow[cellIndex] = memberReport;
                        // Each check is looked up by this row's member ID, so every check must
                        // list every member that the driving check lists.
                        if (axialList != null && axialList.Count > 0)
                        {
                            // A ratio strictly above 1 fails, so exactly 1.0 passes. "Not
                            // Required" entries are skipped for status, and any other non-numeric
                            // text makes double.Parse throw. The text and its parsing use the
                            // invariant culture, so a dot is the decimal separator whatever the
                            // user's locale.
                            if (!axialList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)axialList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            limitValueArray[ratioIndex] = GetDoubleFormattedValue(axialList[0][memberReport]);
                            eachRow[++cellIndex] = GetStringFormattedValue((string)axialList[0][memberReport]);
                        }

                        if (axialTensionList != null && axialTensionList.Count > 0)
                        {
                            if (!axialTensionList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)axialTensionList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            limitValueArray[ratioIndex] = GetDoubleFormattedValue(axialTensionList[0][memberReport]);
                            eachRow[++cellIndex] = GetStringFormattedValue((string)axialTensionList[0][memberReport]);
                        }

                        if (axialCompressionList != null && axialCompressionList.Count > 0)
                        {
                            if (!axialCompressionList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)axialCompressionList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            limitValueArray[ratioIndex] = GetDoubleFormattedValue(axialCompressionList[0][memberReport]);
                            eachRow[++cellIndex] = GetStringFormattedValue((string)axialCompressionList[0][memberReport]);
                        }

                        // From here each check takes a new ratio slot, so slots line up with the
                        // checks after the axial group in fill order.
                        if (momentZList != null && momentZList.Count > 0)
                        {
                            if (!momentZList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)momentZList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            // The cell and the ratio slot both move by one, but the cell count
                            // includes the member ID cell, so the two indexes differ.
                            eachRow[++cellIndex] = GetStringFormattedValue((string)momentZList[0][memberReport]);
                            limitValueArray[++ratioIndex] = GetDoubleFormattedValue(momentZList[0][memberReport]);
                        }
                        if (momentYList != null && momentYList.Count > 0)
                        {
                            if (!momentYList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)momentYList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            eachRow[++cellIndex] = GetStringFormattedValue((string)momentYList[0][memberReport]);
                            limitValueArray[++ratioIndex] = GetDoubleFormattedValue(momentYList[0][memberReport]);
                        }
                        if (shearZList != null && shearZList.Count > 0)
                        {
                            if (!shearZList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)shearZList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            eachRow[++cellIndex] = GetStringFormattedValue((string)shearZList[0][memberReport]);
                            limitValueArray[++ratioIndex] = GetDoubleFormattedValue(shearZList[0][memberReport]);
                        }
                        if (shearYList != null && shearYList.Count > 0)
                        {
                            if (!shearYList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)shearYList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            eachRow[++cellIndex] = GetStringFormattedValue((string)shearYList[0][memberReport]);
                            limitValueArray[++ratioIndex] = GetDoubleFormattedValue(shearYList[0][memberReport]);
                        }
                        if (combinedList != null && combinedList.Count > 0)
                        {
                            if (!combinedList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)combinedList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            eachRow[++cellIndex] = GetStringFormattedValue((string)combinedList[0][memberReport]);
                            limitValueArray[++ratioIndex] = GetDoubleFormattedValue(combinedList[0][memberReport]);
                        }
                        if (slendernessList != null && slendernessList.Count > 0)
                        {
                            if (!slendernessList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)slendernessList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            eachRow[++cellIndex] = GetStringFormattedValue((string)slendernessList[0][memberReport]);
                            limitValueArray[++ratioIndex] = GetDoubleFormattedValue(slendernessList[0][memberReport]);
                        }

                        if (displacementList != null && displacementList.Count > 0)
                        {
                            if (!displacementList[0][memberReport].ToString().Equals("Not Required") && double.Parse((string)displacementList[0][memberReport], CultureInfo.InvariantCulture) > 1)
                            {
                                status = "Fail";
                            }
                            eachRow[++cellIndex] = GetStringFormattedValue((string)displacementList[0][memberReport]);
                            limitValueArray[++ratioIndex] = GetDoubleFormattedValue(displacementList[0][memberReport]);
                        }
                        // Status lands just after the last ratio cell, which is the "Status"
                        // header's position because headers and cells both skip absent checks.
                        eachRow[++cellIndex] = status;
                        // limitValueArray is shared across rows, but each row rewrites the same
                        // slots because the same checks are present, so no ratio carries over.
                        // Unwritten slots stay 0, so the maximum is never below 0. For example, if
                        // the formatted ratios are 0.8, 1.05 and 0.9, the slots are [0.8, 1.05,
                        // 0.9, 0, …] and the maximum is 1.05. A repeated member ID would make Add
                        // throw.
                        maxPropertyDict.Add(memberReport, limitValueArray.Max());
                        // The report cell holds "Download-" plus the member ID rather than the
                        // link itself; the link is kept in reportDict under the same ID.
                        eachRow[++cellIndex] = "Download-" + memberReport;
                        list.Add(eachRow);
                    }
                    // Rows come from one check only, so the loop ends once the driving check has
                    // been handled.
                    break;
                }
            }
        }
    }
}
