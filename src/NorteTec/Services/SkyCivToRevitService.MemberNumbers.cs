/*
 * Writes SkyCiv member numbers onto Revit analytical members. For each analytical member that has
 * a curve, handleMemberNumbers divides both curve end points by length_conv_factor and takes, for
 * each end, the first node within tol. It then finds each node's position in the nodes list and
 * looks for a member entry whose node_A and node_B equal those positions. The key of the first
 * matching entry goes into the member's "Member Number" parameter. All writes happen inside one
 * Revit transaction, which is committed once at the end or rolled back on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;

using NorteTec.Util;

using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB.Structure;


namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        /// <summary>
        /// Expects structure_obj to hold "nodes", "members" keyed by position strings, and
        /// settings.vertical_axis; the level argument is not read here.
        /// </summary>
        public static void handleMemberNumbers(Document doc, dynamic structure_obj, Level level)
        {
            // Get the original nodes.
            IEnumerable<dynamic> nodes_obj = structure_obj["nodes"];

            // Get all the analytical members
            List<AnalyticalMember> anal_members = BaseUtil.GetAnalyticalMembers(doc);

            // Iterate the map of members
            dynamic members = structure_obj["members"];

            //Start Transaction
            Transaction transaction = new Transaction(doc, "Give number to Members");
            // Revit only allows parameter changes inside a started transaction, and every member
            // is numbered in this single one, so a failure part way leaves none of them numbered.
            transaction.Start();
            try {
                // Iterate all analytical members
                for (int k = 0, j = 0; j < anal_members.Count; j++) {
                    AnalyticalMember eAM = anal_members[j];

                    // Members without an analytical curve have no end points to match and are left
                    // unnumbered.
                    if (eAM.GetCurve() == null) {
                        k++;
                        continue;
                    }

                    // Get the start and end point for all analytical members.
                    XYZ startPoint = new XYZ(eAM.GetCurve().GetEndPoint(0).X / length_conv_factor,
                                             eAM.GetCurve().GetEndPoint(0).Y / length_conv_factor,
                                             eAM.GetCurve().GetEndPoint(0).Z / length_conv_factor);

                    // Find the node using the found point.
                    JProperty spNode = null;

                    // Node coordinates are turned into Revit axes before comparing: with Z
                    // vertical a node (2, 5, 3) is compared as (5, -2, 3), and with Y vertical it
                    // is compared as (2, -3, 5). The first node within tol is taken.
                    if (structure_obj["settings"]["vertical_axis"] == "Z")
                        spNode = nodes_obj.Where(n => n != null && startPoint.DistanceTo(new XYZ(GetNodeValue(n, 1), -GetNodeValue(n, 0), GetNodeValue(n, 2))) < tol).FirstOrDefault();
                    else if (structure_obj["settings"]["vertical_axis"] == "Y")
                        spNode = nodes_obj.Where(n => n != null && startPoint.DistanceTo(new XYZ(GetNodeValue(n, 0), -GetNodeValue(n, 2), GetNodeValue(n, 1))) < tol).FirstOrDefault();

                    // If the rotated lookup found nothing, or vertical_axis is neither value, the
                    // node coordinates are compared unchanged.
                    if (spNode == null) {
                        spNode = nodes_obj.Where(n => n != null && startPoint.DistanceTo(new XYZ(GetNodeValue(n, 0), GetNodeValue(n, 1), GetNodeValue(n, 2))) < tol).FirstOrDefault();
                    }

                    // The node index counts null entries too, so it matches the node's position in
                    // nodes_obj. It stays -1, which matches no member, if no node compares equal.
                    int node_iterator = 0;
                    int start_node_index = -1;

                    // Matches by exact coordinate equality against the node found above, so when
                    // two nodes share a position the earlier index is used.
                    foreach (dynamic node in nodes_obj) {
                        if (node != null) {
                            if (GetNodeValue(spNode, 0) == GetNodeValue(node, 0) &&
                                GetNodeValue(spNode, 1) == GetNodeValue(node, 1) &&
                                GetNodeValue(spNode, 2) == GetNodeValue(node, 2)) {
                                start_node_index = node_iterator;
                                break;
                            }
                        }
                        node_iterator++;
                    }

                    XYZ endPoint = new XYZ(eAM.GetCurve().GetEndPoint(1).X / length_conv_factor,
                                            eAM.GetCurve().GetEndPoint(1).Y / length_conv_factor,
                                            eAM.GetCurve().GetEndPoint(1).Z / length_conv_factor);

                    JProperty epNode = null;

                    // Same axis mapping and fallback as for the start point, applied to the
                    // curve's second end point.
                    if (structure_obj["settings"]["vertical_axis"] == "Z")
                        epNode = nodes_obj.Where(n => n != null && endPoint.DistanceTo(new XYZ(GetNodeValue(n, 1), -GetNodeValue(n, 0), GetNodeValue(n, 2))) < tol).FirstOrDefault();
                    else if (structure_obj["settings"]["vertical_axis"] == "Y")
                        epNode = nodes_obj.Where(n => n != null && endPoint.DistanceTo(new XYZ(GetNodeValue(n, 0), -GetNodeValue(n, 2), GetNodeValue(n, 1))) < tol).FirstOrDefault();

                    if (epNode == null) {
                        epNode = nodes_obj.Where(n => n != null && endPoint.DistanceTo(new XYZ(GetNodeValue(n, 0), GetNodeValue(n, 1), GetNodeValue(n, 2))) < tol).FirstOrDefault();
                    }

                    node_iterator = 0;
                    int end_node_index = -1;

                    foreach (dynamic node in nodes_obj) {
                        if (node != null) {
                            if (GetNodeValue(epNode, 0) == GetNodeValue(node, 0) &&
                                GetNodeValue(epNode, 1) == GetNodeValue(node, 1) &&
                                GetNodeValue(epNode, 2) == GetNodeValue(node, 2)) {
                                end_node_index = node_iterator;
                                break;
                            }
                        }
                        node_iterator++;
                    }

                    int member_index = 0;
                    int members_count = (members as JObject).Count;

                    // Iterate over the array of member connections
                    foreach (dynamic member in members) {

                        // An entry matches only if its node_A is the start index and its node_B is
                        // the end index; a member stored with its nodes the other way round is not
                        // numbered.
                        if (member != null && members[member_index.ToString()] != null) {

                            // Get Member A Connection number.
                            if (members[member_index.ToString()]["node_A"].Value == start_node_index &&
                                members[member_index.ToString()]["node_B"].Value == end_node_index) {
                                Parameter param_num = eAM.LookupParameter("Member Number");
                                if (param_num != null) {
                                    // The member's number is its key, which equals the position.
                                    param_num.Set(member_index.ToString());
                                }
                                // Stops at the first matching entry, so a later entry with the
                                // same connection never overwrites the number.
                                break;
                            }
                        }

                        member_index++;
                    }

                    k++;
                }
                // Commits only after every analytical member has been processed.
                transaction.Commit();
            }
            catch(Exception ex) {
                Console.WriteLine("SkyCivObjectHandler::handleMemberNumbers:Exception");
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // Undoes every number set so far; the exception is only written to the console and
                // is not rethrown to the caller.
                transaction.RollBack();
            }
        }
    }
}
