/*
 * Turns the distributed loads in a JSON structure description into Revit line loads, one per load
 * entry. Each entry names a member; the member's two end nodes are converted to Revit points with
 * SeldeZaNodeHandler using the settings' vertical axis. The load's start and end points are
 * interpolated along the member, its magnitudes are scaled by line_load_conv_factor, and a level
 * is picked from node B's elevation. Each load gets its own transaction, so one failure discards
 * only that load and the loop moves on.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using NorteTec.Util;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        /// <summary>
        /// Creates one Revit line load per distributed load along its member, between its two
        /// positions; loads with a zero start force vector are skipped.
        /// </summary>
        public static void HandleLineLoads(Document doc, dynamic structure_obj, Dictionary<double, ElementId> elementLevelDict, Dictionary<int, ElementId> member_ids)
        {
            dynamic distribDynamicObj = structure_obj["distributed_loads"];
            dynamic nodeDynamicObj = structure_obj["nodes"];
            dynamic membersDynamicObj = structure_obj["members"];
            string vertAxis = (string)structure_obj["settings"]["vertical_axis"];
            foreach (var item in distribDynamicObj)
            {
                // First yields the value of each JSON property in the collection; entries with no
                // value are skipped.
                dynamic data = item.First;
                if (data == null)
                {
                    continue;
                }
                // The member id goes through double and back to string for the lookup, so an id of
                // 3 becomes the key "3".
                double member = Convert.ToDouble(data["member"].Value);
                JToken element = ((JObject)membersDynamicObj)[member.ToString()];
                double pos_A = Convert.ToDouble(data["position_A"].Value);
                double pos_B = Convert.ToDouble(data["position_B"].Value);
                var node_A_dynamic = nodeDynamicObj[Convert.ToString(((JValue)element["node_A"]).Value)];
                var node_B_dynamic = nodeDynamicObj[Convert.ToString(((JValue)element["node_B"]).Value)];

                XYZ nodeA = SeldeZaNodeHandler.ConvertNode(node_A_dynamic, vertAxis);
                XYZ nodeB = SeldeZaNodeHandler.ConvertNode(node_B_dynamic, vertAxis);


                XYZ direction = nodeB - nodeA;
                // Positions are percentages of the member length: with nodes (0,0,0) and (4,0,0)
                // and position_A 25, nodeAPos is (1,0,0).
                XYZ nodeAPos = nodeA + direction * (pos_A / 100);
                XYZ nodeBPos = nodeA + direction * (pos_B / 100);

                XYZ forceVec = null;
                forceVec = new XYZ(
                    (double)data["x_mag_A"].Value * line_load_conv_factor,
                    (double)data["y_mag_A"].Value * line_load_conv_factor,
                    (double)data["z_mag_A"].Value * line_load_conv_factor
                );
                // The end (B) magnitudes are the force at position B; the load carries no moment.
                XYZ forceVecB = new XYZ(
                    (double)data["x_mag_B"].Value * line_load_conv_factor,
                    (double)data["y_mag_B"].Value * line_load_conv_factor,
                    (double)data["z_mag_B"].Value * line_load_conv_factor
                );
                XYZ momentVec = XYZ.Zero;

                // Only the start vector is tested, so a load that is zero at A but nonzero at B is
                // dropped.
                if (forceVec.X == 0 && forceVec.Y == 0 && forceVec.Z == 0)
                {
                    continue;
                }

                Level lvl = null;
                lvl = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, nodeB.Z);



                // With no matching level the document's first Level is used; if the document has
                // none, lvl.Id throws inside the try and that load is rolled back.
                if (lvl == null)
                    lvl = new FilteredElementCollector(doc)
                        .OfClass(typeof(Level)).FirstElement() as Level;

                Transaction trans = new Transaction(doc, "Create Line Loads From Members");
                // When an exception rolls the transaction back, its status is no longer Started,
                // so the finally block commits only loads that were created without error.
                try
                {
                    trans.Start();
                    SketchPlane sp = SketchPlane.Create(doc, lvl.Id);
                    LineLoad loadObj = null;
                    PointLoad ptLoad = null;
                    // The load lies on the member's line between its two positions, in the level's
                    // sketch plane.
                    loadObj = LineLoad.Create(doc, Line.CreateBound(nodeAPos, nodeBPos), forceVec, forceVecB, momentVec, momentVec, null, sp);
                    // The load is set as not reversed, and its moment parameters are written from
                    // the zero moment vector.
                    loadObj.get_Parameter(BuiltInParameter.LOAD_PARAMETER_IS_REVERSED).Set(0);
                    loadObj.get_Parameter(BuiltInParameter.STRUCTURAL_LOAD_MOMENT_X).Set(momentVec.X);
                    loadObj.get_Parameter(BuiltInParameter.STRUCTURAL_LOAD_MOMENT_Y).Set(momentVec.Y);
                    loadObj.get_Parameter(BuiltInParameter.STRUCTURAL_LOAD_MOMENT_Z).Set(momentVec.Z);
                }
                catch (Exception) { if (trans.HasStarted()) trans.RollBack(); }
                finally { if (trans.GetStatus() == TransactionStatus.Started) trans.Commit(); }
            }
        }

    }
}
