/*
 * Reads point loads from a parsed SkyCiv model and creates a Revit structural point load for each
 * one. A member load is placed at a percentage along the member, between its two converted end
 * nodes, and hosted on that member's Revit element. A node load is placed at the node and hosted
 * on the first member touching it. Revit host elements come from member_ids, keyed by member
 * number. Each load gets its own transaction, so a failure rolls back only that load and the loop
 * goes on.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using NorteTec.Util;
using System;
using System.Collections.Generic;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        /// <summary>
        /// Turns SkyCiv json into Point Loads in Revit.
        /// </summary>
        public static void HandlePointLoads(Document doc, dynamic structure_obj, Dictionary<double, ElementId> elementLevelDict, Dictionary<int, ElementId> member_ids)
        {
            dynamic point_loads = structure_obj["point_loads"];
            dynamic nodes = structure_obj["nodes"];
            dynamic members = structure_obj["members"];
            // Passed to each node conversion so coordinates follow the model's chosen up axis.
            string vertical_axis = structure_obj["settings"]["vertical_axis"];

            // Looked up on the first load that needs it and reused for every later load.
            Level level = null;
            foreach (var point_load in point_loads)
            {
                if (point_load == null)
                {
                    continue;
                }
                XYZ xyz = null;
                // Each entry is keyed by its load number, and First gives the load object itself.
                dynamic load = point_load.First;
                // Force vector: each magnitude is scaled by force_conv_factor, and the load is
                // given a zero moment.
                XYZ point_load_direction = new XYZ(force_conv_factor * load["x_mag"].Value,
                    force_conv_factor * load["y_mag"].Value,
                    force_conv_factor * load["z_mag"].Value);
                // Any type other than these two is handled as a node load.
                if (load["type"] == "Member" || load["type"] == "m")
                {
                    // Read as a double. Convert.ToString of a whole double such as 3.0 gives "3",
                    // which matches the member keys.
                    double member = load["member"].Value;
                    // Members and nodes are keyed by the text form of their numbers. The same member
                    // number is the key into member_ids when the load is created.
                    var node_ids = members[Convert.ToString(member)];
                    XYZ start_pos = SeldeZaNodeHandler.ConvertNode(nodes[Convert.ToString(node_ids["node_A"].Value)], vertical_axis);
                    XYZ end_pos = SeldeZaNodeHandler.ConvertNode(nodes[Convert.ToString(node_ids["node_B"].Value)], vertical_axis);
                    // pos is a percentage of the member length, measured from node_A. For example,
                    // node_A at (0,0,0), node_B at (8,0,0) and pos 25 give (2,0,0).
                    double position = load["pos"].Value;
                    var mem_len = end_pos.Subtract(start_pos);
                    var norm_node_mem_ratio = mem_len.Multiply(position / 100);
                    xyz = start_pos.Add(norm_node_mem_ratio);
                    if (level == null)
                    {
                        // Uses whichever Level the collector returns first, whatever the load's
                        // height.
                        level = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElement() as Level;
                    }

                    //TRANSACTION
                    Transaction tr = new Transaction(doc, "Create Point Loads From Members");

                    try
                    {
                        tr.Start();

                        // A sketch plane is created on that level, inside the same transaction as
                        // the load.
                        SketchPlane.Create(doc, level.Id);

                        ElementId member_id = null;
                        // If the member number has no Revit element, TryGetValue leaves member_id
                        // null, and null is passed to Create as the host.
                        member_ids.TryGetValue(Convert.ToInt32(member), out member_id);
                        Autodesk.Revit.DB.Structure.PointLoad new_point_load = null;
                        new_point_load = Autodesk.Revit.DB.Structure.PointLoad.Create(doc, member_id,
                            xyz, point_load_direction, new XYZ(0, 0, 0),
                            null);
                    }
                    catch (Exception ex)
                    {
                        // The exception is only written to the console. The rollback discards this
                        // load's changes, and the loop moves on. The finally block commits only
                        // when the transaction is still open, which means the try succeeded.
                        Console.WriteLine(ex);
                        tr.RollBack();
                    }
                    finally
                    {
                        //TRANSACTION
                        if (tr.GetStatus() == TransactionStatus.Started) tr.Commit();
                    }
                }
                else
                {
                    double node = load["node"].Value;
                    // Node loads sit exactly at the converted node position, with no offset.
                    XYZ node_to_add = SeldeZaNodeHandler.ConvertNode(nodes[Convert.ToString(node)], vertical_axis);
                    if (level == null)
                    {
                        level = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElement() as Level;
                    }

                    //TRANSACTION
                    Transaction tr = new Transaction(doc, "Create Point Loads From Node");

                    try
                    {
                        tr.Start();

                        SketchPlane.Create(doc, level.Id);

                        ElementId member_id = null;
                        // The load is hosted on the first member that starts or ends at the node. If
                        // none does, member_id stays null.
                        int member_number = 0;
                        foreach (var member in members)
                        {
                            // The search follows the members' order and stops at the first member
                            // whose either end matches the node number.
                            if (member.First["node_A"].Value == node || member.First["node_B"].Value == node)
                            {
                                member_number = Convert.ToInt32(member.Name);
                                break;
                            }
                        }
                        // When no member touches the node, member_number stays 0, so the lookup
                        // uses key 0.
                        member_ids.TryGetValue(member_number, out member_id);
                        Autodesk.Revit.DB.Structure.PointLoad new_point_load = null;
                        new_point_load = Autodesk.Revit.DB.Structure.PointLoad.Create(doc, member_id,
                            node_to_add, point_load_direction, new XYZ(0, 0, 0),
                            null);
                    }
                    catch (Exception ex)
                    {
                        // As with member loads, the failure is logged and only this load is rolled
                        // back.
                        Console.WriteLine(ex);
                        tr.RollBack();
                    }
                    finally
                    {
                        //TRANSACTION
                        if (tr.GetStatus() == TransactionStatus.Started) tr.Commit();
                    }
                }
            }
        }


    }
}
