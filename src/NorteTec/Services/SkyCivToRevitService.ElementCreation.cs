/*
 * Builds Revit structural elements from a parsed structural model. It zeroes the end length
 * adjustments of framing members and maps support fixity codes to Revit release states. It also
 * creates walls, floors and sloped slabs from boundary point lists, each in its own transaction.
 * The wall, floor and slab methods share one pattern: derive a base level and geometry from the
 * points, create the element, then split the given thickness evenly across the type's compound
 * layers after scaling it by section_length_conv_factor. CreateFloor also links an analytical
 * panel to the new floor and hands the floor's id to HandlePlatePressures, while getJson and
 * FindElementByName load the model file and look up existing elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using System.IO;
using System.Dynamic;
using Newtonsoft.Json;
using System.Net.Http;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        #region revit members

        /// <summary>
        /// For each member, reads the begin and end adjustment lengths, takes half their
        /// difference, and writes it into whichever cut parameters are writable so the adjustments
        /// cancel out. X cuts get the negated value and Y cuts the positive value. Example: begin
        /// 0.2 and end 0.6 give cut_avg 0.2, so a lone writable begin X cut is set to -0.4.
        /// </summary>
        public static void HandleCutLength(Document doc, Dictionary<int, ElementId> member_ids)
        {
            foreach (ElementId id in member_ids.Values)
            {
                // If the element is not a FamilyInstance, fi is null and the first get_Parameter
                // call throws, which the catch turns into a rollback for this member only.
                FamilyInstance fi = doc.GetElement(id) as FamilyInstance;
                // One transaction per member, so a failure on one member undoes only that member's
                // changes and the loop goes on to the next.
                Transaction t1 = new Transaction(doc, "Nullify cut lengths");
                try
                {
                    t1.Start();
                    Parameter begin_length = fi.get_Parameter(BuiltInParameter.STRUCTURAL_CURVE_ADJUST_LENGTH);
                    Parameter end_length = fi.get_Parameter(BuiltInParameter.STRUCTURAL_CURVE_ADJUST_END_1_LENGTH);
                    var beginCut = begin_length.AsDouble();
                    var endCut = end_length.AsDouble();
                    // Half the difference, so that when two cuts share the correction each takes
                    // one half. When a single cut takes all of it, the branches below multiply by
                    // 2 again.
                    var cut_avg = (endCut - beginCut) / 2;

                    Parameter begin_cut_condition_x = fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1_COND_X);
                    Parameter end_cut_condition_x = fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2_COND_X);
                    Parameter begin_cut_condition_y = fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1);
                    Parameter end_cut_condition_y = fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2);

                    // Read-only cut parameters are treated as absent so that the branch selection
                    // below only picks writable ones.
                    if (begin_cut_condition_x != null && begin_cut_condition_x.IsReadOnly)
                    {
                        begin_cut_condition_x = null;
                    }

                    if (end_cut_condition_x != null && end_cut_condition_x.IsReadOnly)
                    {
                        end_cut_condition_x = null;
                    }

                    if (begin_cut_condition_y != null && begin_cut_condition_y.IsReadOnly)
                    {
                        begin_cut_condition_y = null;
                    }

                    if (end_cut_condition_y != null && end_cut_condition_y.IsReadOnly)
                    {
                        end_cut_condition_y = null;
                    }

                    // Branches are tested in order and only the first match writes anything. If no
                    // combination matches, the transaction commits with no changes.
                    if (begin_cut_condition_x != null && begin_cut_condition_y == null && end_cut_condition_y == null)
                    {
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1_COND_X).Set(-cut_avg * 2);
                    }
                    else if (end_cut_condition_x != null && begin_cut_condition_y == null && end_cut_condition_y == null)
                    {
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2_COND_X).Set(-cut_avg * 2);
                    }
                    else if (begin_cut_condition_x == null && end_cut_condition_x == null && begin_cut_condition_y != null && end_cut_condition_y == null)
                    {
                        // Only the begin Y cut is writable, so it takes the full difference with a
                        // positive sign, e.g. 0.4 for begin 0.2 and end 0.6.
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1).Set(cut_avg * 2);
                    }
                    else if (begin_cut_condition_x == null && end_cut_condition_x == null && begin_cut_condition_y == null && end_cut_condition_y != null)
                    {
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2).Set(cut_avg * 2);
                    }
                    else if (begin_cut_condition_x != null && end_cut_condition_x != null && begin_cut_condition_y == null && end_cut_condition_y == null)
                    {
                        // Both X cuts share the correction, each getting -cut_avg.
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1_COND_X).Set(-cut_avg);
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2_COND_X).Set(-cut_avg);
                    }
                    else if (begin_cut_condition_x == null && end_cut_condition_x == null && begin_cut_condition_y != null && end_cut_condition_y != null)
                    {
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2).Set(cut_avg);
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1).Set(cut_avg);
                    }
                    else if (begin_cut_condition_x != null && end_cut_condition_x == null && begin_cut_condition_y == null && end_cut_condition_y != null)
                    {
                        // Mixed case: the X cut takes -cut_avg and the Y cut takes +cut_avg,
                        // following the same sign rule as the single-axis branches.
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1_COND_X).Set(-cut_avg);
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2).Set(cut_avg);
                    }
                    else if (begin_cut_condition_x == null && end_cut_condition_x != null && begin_cut_condition_y != null && end_cut_condition_y == null)
                    {
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT2_COND_X).Set(-cut_avg);
                        fi.get_Parameter(BuiltInParameter.MEMBER_LENGTH_CUT1).Set(cut_avg);
                    }
                }
                catch (Exception ex)
                {
                    // HasStarted guards the case where the exception came before or from Start
                    // itself.
                    if (t1.HasStarted())
                        t1.RollBack();
                }
                finally
                {
                    // After a rollback the status is no longer Started, so only successful passes
                    // are committed here.
                    if (t1.GetStatus() == TransactionStatus.Started)
                        t1.Commit();
                }
            }
        }

        /// <summary>
        /// Maps one fixity letter to a state/value pair: 'F' gives Fixed with 0, 'S' gives Spring
        /// with the stiffness read from support[axis], and 'R' gives Release with 0. Any other
        /// character returns an empty dictionary, so callers reading "state" must expect a missing
        /// key.
        /// </summary>
        public static Dictionary<string, dynamic> CreateStatus(char fixity_code, dynamic support, string axis)
        {
            var status = new Dictionary<string, dynamic>();
            if (fixity_code == 'F')
            {
                status.Add("state", TranslationRotationValue.Fixed);
                status.Add("value", 0);
            }
            else if (fixity_code == 'S')
            {
                status.Add("state", TranslationRotationValue.Spring);
                status.Add("value", support[axis].Value);
            }
            else if (fixity_code == 'R')
            {
                status.Add("state", TranslationRotationValue.Release);
                status.Add("value", 0);
            }
            return status;
        }

        /// <summary>
        /// Derives a straight wall from its corner points. Example: for (0,0,0), (5,0,0), (5,0,3)
        /// and (0,0,3), the lowest Z is 0, the base edge runs from (0,0,0) to (5,0,0), the point
        /// above (5,0,0) is (5,0,3), and the height is 3.
        /// </summary>
        public static void CreateWall(Document doc, List<XYZ> base_list, Level level, double thickness)
        {
            // Starts high so that the first point's Z replaces it. After the loop it holds the
            // lowest Z and is later used as the base offset.
            double lowest_height = 100000000;

            foreach (XYZ pt in base_list)
            {
                if (pt.Z < lowest_height)
                {
                    lowest_height = pt.Z;
                }
            }

            // Keeps only the first two points, in list order, that lie within tol of the lowest Z.
            // These two form the wall's base line.
            List<XYZ> base_edge_list = new List<XYZ>();
            foreach (var pt in base_list)
            {
                if (Math.Abs(lowest_height - pt.Z) <= tol)
                {
                    if (base_edge_list.Count < 2)
                    {
                        base_edge_list.Add(pt);
                    }
                }
            }

            // pt3 is the last point sharing X and Y with the second base point. If none exists it
            // stays at the origin, and the height becomes the distance to the origin.
            var pt3 = new XYZ(0, 0, 0);
            foreach (var pt in base_list)
            {
                if (Math.Abs(base_edge_list[1].X - pt.X) < tol && Math.Abs(base_edge_list[1].Y - pt.Y) < tol && (!pt.IsAlmostEqualTo(base_edge_list[1])))
                {
                    pt3 = pt;
                }
            }

            // Needs at least two base points; otherwise indexing throws before any transaction is
            // started.
            Line line = Line.CreateBound(base_edge_list[0], base_edge_list[1]);

            var height = base_edge_list[1].DistanceTo(pt3);

            Transaction t1 = new Transaction(doc, "Create Walls");
            try
            {
                t1.Start();
                ElementId walltypeid = doc.GetDefaultElementTypeId(ElementTypeGroup.WallType);
                // The lowest Z is passed as the base offset from the level; false means not
                // flipped and true means structural.
                Wall w = Wall.Create(doc, line, walltypeid, level.Id, height, lowest_height, false, true);

                //Changing wall thickness
                CompoundStructure cs = w.WallType.GetCompoundStructure();
                int layerIndex = 0;

                IList<CompoundStructureLayer> layers = cs.GetLayers();

                int layerCount = layers.Count;

                // Converts the given thickness to the document's internal feet before splitting
                // it.
                var thickness_ft = section_length_conv_factor * thickness;

                // Each layer gets the same width, e.g. 0.6 ft over 3 layers gives 0.2 ft per
                // layer.
                var width = thickness_ft / layerCount;

                // Widths are written from the first layer onward, one index per layer.
                foreach (var layer in layers)
                {
                    cs.SetLayerWidth(layerIndex, width);
                    layerIndex++;
                }

                // The compound structure belongs to the wall type, so the new widths apply to
                // every wall using that type.
                w.WallType.SetCompoundStructure(cs);
            }
            catch (Exception ex)
            {
                Console.Write(ex);
                // Rolls back the whole wall, including the created element, when any step throws.
                t1.RollBack();
            }
            finally
            {
                if (t1.GetStatus() == TransactionStatus.Started)
                    t1.Commit();
            }
        }

        /// <summary>
        /// Turns the plate's points into a closed floor outline, places it on a level, and creates
        /// an analytical panel linked to it. It then applies the plate's pressures with the floor
        /// as host and sets the thickness on the floor type.
        /// </summary>
        public static void CreateFloor(Document doc, dynamic structure_obj, List<XYZ> base_list, Level level, double thickness, int floor_level_index, int plate_id)
        {
            CurveLoop curveloop = new CurveLoop();
            var length = base_list.Count - 1;
            bool first_level = false;
            double z_diff = 0;
            // Both flags are overwritten by every point, so the last point decides them.
            // first_level is true if that point is below tol, and z_diff holds the Z of the last
            // point at or above tol (0 if none).
            for (int i = 0; i < base_list.Count; i++)
            {
                if (base_list[i].Z < tol)
                {
                    first_level = true;
                }
                else
                {
                    first_level = false;
                    z_diff = base_list[i].Z;
                }
            }
            // Joins each point to the next and the last back to the first, so the loop is closed.
            // Points must be in boundary order for the loop to be valid.
            for (int i = 0; i <= length; i++)
            {
                XYZ point = new XYZ(base_list[i].X, base_list[i].Y, base_list[i].Z);
                XYZ point2;
                if (i == length)
                {
                    point2 = new XYZ(base_list[0].X, base_list[0].Y, base_list[0].Z);
                }
                else
                {
                    point2 = new XYZ(base_list[i + 1].X, base_list[i + 1].Y, base_list[i + 1].Z);
                }
                Curve edge = Line.CreateBound(point, point2);
                curveloop.Append(edge);
            }


            FloorType floortype = FindElementByName(doc, typeof(FloorType), null) as FloorType;
            Transaction t1 = new Transaction(doc, "Create Floors");

            try
            {
                t1.Start();
                // The level is created and named before first_level is checked. When first_level
                // holds, the passed level is used instead, and the new level remains in the
                // document.
                Level level2 = Level.Create(doc, z_diff);
                level2.Name = "floor level " + floor_level_index;

                if (first_level)
                {
                    level2 = level;
                }

                //This creates the structural plate
                Floor floor = null;
                // false asks for a non-foundation default type. In Floor.Create, true makes the
                // floor structural, and the null slope arrow with slope 0.0 keeps it flat.
                ElementId floorTypeId = Floor.GetDefaultFloorType(doc, false);
                var curvelist = new List<CurveLoop> { curveloop };

                floor = Floor.Create(doc, curvelist, floorTypeId, level2.Id, true, (Line)null, 0.0);
                //This creates the analytical plate
                var analyticalPanel = AnalyticalPanel.Create(doc, curveloop);
                AnalyticalToPhysicalAssociationManager manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
                manager.AddAssociation(analyticalPanel.Id, floor.Id);

                //Handling plate pressures
                IList<CurveLoop> loops = new List<CurveLoop>();
                loops.Add(curveloop);


                // The map holds the new floor, the host of the plate's area load.
                Dictionary<int, ElementId> plate_map = new Dictionary<int, ElementId> { { plate_id, floor.Id } };

                // Pressures are placed using the passed level, not level2, and the map tells
                // HandlePlatePressures which element hosts this plate's load.
                HandlePlatePressures(doc, structure_obj, level, plate_id, loops, plate_map);

                //Changing floors thickness
                CompoundStructure cs = floor.FloorType.GetCompoundStructure();
                int layerIndex = 0;

                IList<CompoundStructureLayer> layers = cs.GetLayers();

                int layerCount = layers.Count;

                var thickness_ft = section_length_conv_factor * thickness;

                var width = thickness_ft / layerCount;

                foreach (var layer in layers)
                {
                    cs.SetLayerWidth(layerIndex, width);
                    layerIndex++;
                }

                floor.FloorType.SetCompoundStructure(cs);
            }
            catch (Exception ex)
            {
                // Undoes the level, floor, panel, association and loads together when any step
                // fails.
                t1.RollBack();
            }
            finally
            {
                if (t1.GetStatus() == TransactionStatus.Started)
                    t1.Commit();
            }
        }

        /// <summary>
        /// Builds a single sloped floor: the outline is flattened to the lowest Z, and the slope is
        /// rebuilt from the rise between the lowest and highest points. Example: lowest (0,0,0) and
        /// highest (4,2,1) give slope_xz 0.25 and slope_yz 0.5, so slopeAllowance is 0.5 and the
        /// arrow runs along X from x=0 to x=4.
        /// </summary>
        public static void CreateSlab(Document doc, List<XYZ> base_list, Level level, double thickness, int slab_level_index)
        {
            bool first_level = false;
            var base_level = 0.0;
            // The starting bounds let any Z become the lowest and the highest point.
            double lowest_height = double.MaxValue;
            double highest_height = double.MinValue;
            XYZ lowest = null;
            XYZ highest = null;

            // first_level ends up reflecting only the last point. Ties on the lowest Z keep the
            // last such point, because of <=, while ties on the highest Z keep the first, because
            // of >.
            for (int i = 0; i < base_list.Count; i++)
            {
                if (base_list[i].Z < tol)
                {
                    first_level = true;
                }
                else
                {
                    first_level = false;
                }

                if (base_list[i].Z <= lowest_height)
                {
                    lowest_height = base_list[i].Z;
                    lowest = base_list[i];
                    base_level = base_list[i].Z;
                }

                if (base_list[i].Z > highest_height)
                {
                    highest_height = base_list[i].Z;
                    highest = base_list[i];
                }
            }

            // Slope is rise over run along one plan axis, with 0 when the run is exactly zero to
            // avoid dividing by zero. An empty base_list leaves lowest and highest null, so this
            // line throws before any transaction.
            var slope_xz = highest.Subtract(lowest).X == 0 ? 0 : highest.Subtract(lowest).Z / highest.Subtract(lowest).X;
            var slope_yz = highest.Subtract(lowest).Y == 0 ? 0 : highest.Subtract(lowest).Z / highest.Subtract(lowest).Y;
            var slopeAllowance = 0.0;

            // When both runs exceed tol the steeper slope is used; when one run is below tol, the
            // slope along the other axis is used.
            if (Math.Abs(highest.Subtract(lowest).X) > tol && Math.Abs(highest.Subtract(lowest).Y) > tol)
            {
                slopeAllowance = Math.Abs(slope_xz) >= Math.Abs(slope_yz) ? Math.Abs(slope_xz) : Math.Abs(slope_yz);
            }
            else if (Math.Abs(highest.Subtract(lowest).X) < tol)
            {
                slopeAllowance = Math.Abs(slope_yz);
            }
            else if (Math.Abs(highest.Subtract(lowest).Y) < tol)
            {
                slopeAllowance = Math.Abs(slope_xz);
            }

            Line slopeArrow = null;
            // The slope arrow runs from the lowest towards the highest point along the plan axis
            // on which they lie farther apart.
            if (Math.Abs(highest.Subtract(lowest).X) >= Math.Abs(highest.Subtract(lowest).Y))
            {
                // The arrow keeps only the chosen axis coordinate and sets the other to 0, at
                // base_level.
                slopeArrow = Line.CreateBound(new XYZ(lowest.X, 0, base_level), new XYZ(highest.X, 0, base_level));
            }
            else
            {
                slopeArrow = Line.CreateBound(new XYZ(0, lowest.Y, base_level), new XYZ(0, highest.Y, base_level));
            }

            CurveLoop curveloop = new CurveLoop();           
            var length = base_list.Count - 1;
            for (int i = 0; i <= length; i++)
            {
                // Every boundary point is dropped to base_level, so the floor's slope comes only
                // from slopeArrow and slopeAllowance.
                XYZ point = new XYZ(base_list[i].X, base_list[i].Y, base_level);
                XYZ point2;
                if (i == length)
                {
                    point2 = new XYZ(base_list[0].X, base_list[0].Y, base_level);
                }
                else
                {
                    point2 = new XYZ(base_list[i + 1].X, base_list[i + 1].Y, base_level);
                }
                Curve edge = Line.CreateBound(point, point2);
                curveloop.Append(edge);
            }

            Transaction t1 = new Transaction(doc, "Create Slabs");

            try
            {
                t1.Start();

                // As in CreateFloor, the level is created before first_level is checked and stays
                // in the document even when the passed level is used.
                Level level2 = Level.Create(doc, base_level);
                level2.Name = "slab level " + slab_level_index;

                if (first_level)
                {
                    level2 = level;
                }

                Autodesk.Revit.DB.Floor floor = null;
                try
                {

                    ElementId floorTypeId = Floor.GetDefaultFloorType(doc, false);                    
                    // Passing slopeArrow and slopeAllowance makes Revit tilt the flat outline,
                    // rising by slopeAllowance per unit along the arrow from its start.
                    floor = Autodesk.Revit.DB.Floor.Create(doc, new List<CurveLoop> { curveloop }, floorTypeId, level2.Id, true, slopeArrow, slopeAllowance);
                    var analyticalPanel = AnalyticalPanel.Create(doc, curveloop);
                    AnalyticalToPhysicalAssociationManager manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
                    manager.AddAssociation(analyticalPanel.Id, floor.Id);
                }
                catch (Exception ex)
                {
                    // A creation failure is only logged here. floor stays null, the next line
                    // throws, and the outer catch rolls back the transaction.
                    Console.WriteLine(ex);
                }

                CompoundStructure cs = floor.FloorType.GetCompoundStructure();
                int layerIndex = 0;

                IList<CompoundStructureLayer> layers = cs.GetLayers();

                int layerCount = layers.Count;

                var thickness_ft = section_length_conv_factor * thickness;

                // Same even split as for walls and floors, applied to the slab's floor type.
                var width = thickness_ft / layerCount;

                foreach (var layer in layers)
                {
                    cs.SetLayerWidth(layerIndex, width);
                    layerIndex++;
                }

                floor.FloorType.SetCompoundStructure(cs);
            }
            catch (Exception ex)
            {
                // Discards the created level and any partial slab.
                t1.RollBack();
            }
            finally
            {
                if (t1.GetStatus() == TransactionStatus.Started)
                    t1.Commit();
            }
        }
        #endregion

        #region auxiliary methods

        /// <summary>
        /// Reads the whole file and deserializes it with Newtonsoft into a dynamic object whose
        /// members are read by name. Any read or parse error is printed and null is returned, so
        /// callers must check for null.
        /// </summary>
        public static dynamic getJson(string jsonPath)
        {
            try
            {
                string text = File.ReadAllText(@jsonPath);
                dynamic model = JsonConvert.DeserializeObject<dynamic>(text);
                return model;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception when parsing json file: " + ex);
                return null;
            }
        }

        /// <summary>
        /// With a null name, returns the first element of the given class in collector order.
        /// Otherwise returns the first element whose name matches exactly (case-sensitive), or null
        /// if none does.
        /// </summary>
        public static Element FindElementByName(Document doc, Type targetType, string targetName)
        {
            if (targetName != null)
            {
                return new FilteredElementCollector(doc).OfClass(targetType).FirstOrDefault(e => e.Name.Equals(targetName));
            }
            else
            {
                return new FilteredElementCollector(doc).OfClass(targetType).FirstOrDefault();
            }
        }
        #endregion
    }
}
