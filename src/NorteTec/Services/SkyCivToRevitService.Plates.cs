/*
 * Turns each plate in the structure data into a Revit wall, floor or slab. It reads the plate's
 * node coordinates, takes its normal from the first three nodes, picks a level from the highest
 * node, and moves all nodes along the normal by the plate's offset. The normal's vertical part
 * then picks the builder. Floor and slab counters go up only after a successful create, so their
 * numbering skips failed plates.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using NorteTec.Util;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        public static void HandlePlates(Document doc, dynamic structure_obj, Dictionary<double, ElementId> elementLevelDict)
        {
            int floor_count = 1;
            int slab_count = 1;

            // Check API orientation
            string dir = structure_obj["settings"]["vertical_axis"];

            foreach (dynamic plate in structure_obj["plates"])
            {
                if (plate != null)
                {
                    dynamic first = plate.First;

                    // Grab list of panel nodes
                    dynamic nodes = structure_obj["nodes"];
                    // The plate's property name is its id; a non-numeric name makes int.Parse
                    // throw.
                    dynamic plate_id = int.Parse(plate.Name);
                    dynamic offset = first["offset"].Value;
                    // The comma-separated order sets the winding, which fixes the normal's sign
                    // and so the direction the offset pushes.
                    string[] panel_nodes = first["nodes"].Value.Split(',');

                    // Get the coordinates
                    List<XYZ> coordinates = new List<XYZ>();
                    // Starts at 0, so a plate lying wholly below zero height keeps top_z at 0.
                    double top_z = 0;

                    foreach (string pn in panel_nodes)
                    {
                        XYZ node_coords = SeldeZaNodeHandler.ConvertNode(nodes[Convert.ToString(pn)], dir);
                        node_coords = new XYZ(node_coords.X, node_coords.Y, node_coords.Z);
                        coordinates.Add(node_coords);

                        // store top Z in dependent program order
                        if (dir == "Y")
                        {
                            // With "Y" as the vertical axis, height is read from the Y coordinate
                            // rather than Z.
                            if (node_coords.Y > top_z)
                            {
                                top_z = node_coords.Y;
                            }
                        }
                        else
                        {
                            if (node_coords.Z > top_z)
                            {
                                top_z = node_coords.Z;
                            }
                        }
                    }

                    // Find the Wall Norm
                    XYZ side1 = coordinates[1].Subtract(coordinates[0]);
                    // Needs at least three nodes. Example: (0,0,0),(1,0,0),(1,1,0) gives sides
                    // (1,0,0) and (0,1,0), whose cross product is (0,0,1).
                    XYZ side2 = coordinates[2].Subtract(coordinates[1]);
                    XYZ norm = side1.CrossProduct(side2);
                    XYZ norm_unit = norm.Normalize();

                    // Wall thickness
                    double thickness = first["thickness"].Value;

                    // Find the Level
                    Level matchingLevel = null;
                    // The level is picked from the height before the offset is applied.
                    matchingLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, top_z);

                    // Slab offset
                    XYZ slab_offset = norm_unit.Multiply(offset);

                    // Insert offset above the level
                    for (int w = 0; w < coordinates.Count; w++)
                    {
                        coordinates[w] = coordinates[w].Add(slab_offset);
                    }

                    // Check for wall orientation: upright, facing any way
                    if (Math.Abs(norm_unit.Z) < tol)
                    {
                        // No try here, so a wall failure leaves HandlePlates and the remaining
                        // plates are not processed.
                        CreateWall(doc, coordinates, matchingLevel, thickness);
                    }
                    else if (Math.Abs(norm_unit.Z) == 1)
                    {
                        // Floor creation logic
                        try
                        {
                            // Only an exact unit vertical normal reaches here; rounding from
                            // Normalize can send a nearly flat plate to CreateSlab.
                            CreateFloor(doc, structure_obj, coordinates, matchingLevel, thickness, floor_count, plate_id);
                            floor_count++;
                        }
                        catch (Exception e)
                        {
                            // Floor errors are only written out, and the loop moves on to the next
                            // plate.
                            Console.WriteLine(e);
                        }
                    }
                    else
                    {
                        try
                        {
                            CreateSlab(doc, coordinates, matchingLevel, thickness, slab_count);
                            slab_count++;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }
            }
        }
    }
}
