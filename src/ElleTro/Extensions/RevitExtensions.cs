/*
 * Converts a Revit model into SkyCiv model objects: reference points become nodes, boundary
 * conditions become supports, framing instances, walls and floors become sections, materials and
 * plates, and point, line and area loads become loads, moments and pressures. Coordinates are
 * scaled by a BaseUtil factor only when the shared RevitCommandExport.unit_system string is
 * "METRIC". Otherwise they stay in Revit's internal feet. Nodes are matched by position through
 * containsID and findID, so the node list has to exist before plates and loads are converted.
 * Plates add nodes to that list, loads look nodes up in it, and ToMemberReleases renumbers members
 * in place. A material dictionary keyed by ElementId is shared, and sections and plates add to it
 * as they are converted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using SkyCivAPI.Models;
using NorteTec.Extensions;
using NorteTec.Util;
using Material = SkyCivAPI.Models.Material;

namespace ElleTro.Extensions
{
    /// <summary>
    /// Static extension methods over Revit elements. The shared state they use lives elsewhere: the
    /// unit system flag on RevitCommandExport, the static edge lists on ConcaveHull, and the node,
    /// member and material collections that callers pass in and that several methods change.
    /// </summary>
    public static class RevitExtensions
    {
        /// <summary>
        /// Builds a node from a reference point, scaling coordinates only in the metric system. The
        /// node index comes from the Mark parameter's text read as a number and stays 0 when that
        /// parameter is absent or not a number.
        /// </summary>
        public static Node ToNode(this ReferencePoint point)
        {
            // Stays 1 for any unit system other than "METRIC", so imperial node coordinates keep
            // Revit's internal feet.
            double unit_conv = 1;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("Meters", "from");
            }
            // The node starts with index 0 and is only renumbered from the Mark parameter below.
            // Nodes without a usable mark therefore all share index 0.
            var _node = new Node(0, point.Position.X * unit_conv, point.Position.Y * unit_conv, point.Position.Z * unit_conv);
            var nodeNameMark = point.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
            if (nodeNameMark != null)
            {
                _node.Index = int.TryParse(nodeNameMark.AsString(), out int markIndex) ? markIndex : 0;
            }

            return _node;
        }

        /// <summary>
        /// Returns null, not an empty sequence, for any boundary condition that is not a point
        /// condition, so callers must check for null. The result is a list with one Support for
        /// each node lying within 0.01 of the condition's point. All of them share the same
        /// restraint code and the same six stiffness values.
        /// </summary>
        public static IEnumerable<Support> ToSupports(this BoundaryConditions bc, List<Node> nodes)
        {
            double unit_conv = 1;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("Meters", "from");
            }

            // The unit factor is computed before this check, so a line or area condition costs the
            // lookup and then returns null.
            if (bc.GetBoundaryConditionsType() != BoundaryConditionsType.Point)
                return null;

            // Each builder ends up holding one letter, or nothing when its parameter is missing or
            // has an unrecognised value. The joined restraint code can therefore be shorter than
            // six characters, which shifts later letters onto the wrong axes.
            var Tx_code = new StringBuilder("");
            var Ty_code = new StringBuilder("");
            var Tz_code = new StringBuilder("");
            var Rx_code = new StringBuilder("");
            var Ry_code = new StringBuilder("");
            var Rz_code = new StringBuilder("");

            var sp_tx = bc.get_Parameter(BuiltInParameter.SUPPORT_PARAM_TRANSLATION_X);
            Tx_code.Append(GetSupportParameter(sp_tx));
            // Rz is declared here but filled last, like the other axes. Each axis passes only its
            // own builder to GetStiffNess, so a spring on one axis never pulls in another axis's
            // stiffness.
            var Rz = 0.0;

            var Tx = GetStiffNess(Tx_code, bc, BuiltInParameter.SUPPORT_TRANSLATIONAL_STIFFNESS_X);

            var sp_ty = bc.get_Parameter(BuiltInParameter.SUPPORT_PARAM_TRANSLATION_Y);
            Ty_code.Append(GetSupportParameter(sp_ty));
            var Ty = GetStiffNess(Ty_code, bc, BuiltInParameter.SUPPORT_TRANSLATIONAL_STIFFNESS_Y);

            var sp_tz = bc.get_Parameter(BuiltInParameter.SUPPORT_PARAM_TRANSLATION_Z);
            Tz_code.Append(GetSupportParameter(sp_tz));
            var Tz = GetStiffNess(Tz_code, bc, BuiltInParameter.SUPPORT_TRANSLATIONAL_STIFFNESS_Z);

            var sp_rx = bc.get_Parameter(BuiltInParameter.SUPPORT_PARAM_ROTATION_X);
            Rx_code.Append(GetSupportParameter(sp_rx));
            var Rx = GetStiffNess(Rx_code, bc, BuiltInParameter.SUPPORT_ROTATIONAL_STIFFNESS_X);

            var sp_ry = bc.get_Parameter(BuiltInParameter.SUPPORT_PARAM_ROTATION_Y);
            Ry_code.Append(GetSupportParameter(sp_ry));
            var Ry = GetStiffNess(Ry_code, bc, BuiltInParameter.SUPPORT_ROTATIONAL_STIFFNESS_Y);

            var sp_rz = bc.get_Parameter(BuiltInParameter.SUPPORT_PARAM_ROTATION_Z);
            Rz_code.Append(GetSupportParameter(sp_rz));
            Rz = GetStiffNess(Rz_code, bc, BuiltInParameter.SUPPORT_ROTATIONAL_STIFFNESS_Z);

            // The axis order is Tx, Ty, Tz, Rx, Ry, Rz. For example, Fixed, Fixed, Fixed, Release,
            // Release, Spring gives "FFFRRS", and only Rz carries a non-zero stiffness.
            var restraint_code = new StringBuilder("");
            restraint_code
                .Append(Tx_code)
                .Append(Ty_code)
                .Append(Tz_code)
                .Append(Rx_code)
                .Append(Ry_code)
                .Append(Rz_code);

            // XYZ times a double scales every component. The 0.01 distance test below is applied
            // in the converted units, so it means metres in a metric export and feet in an
            // imperial one.
            var location = bc.Point * unit_conv;
            return nodes
                .Where(n => location.DistanceTo(new XYZ(n.X, n.Y, n.Z)) < 0.01)
                .Select((n, i) => new Support(i + 1, n.Index, restraint_code.ToString(), Tx, Ty, Tz, Rx, Ry, Rz))
                .ToList();
        }

        /// <summary>
        /// Get Sopport parameter for the restraint code
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        static String GetSupportParameter(Parameter parameter)
        {
            // A missing parameter contributes no letter, so that axis is left out of the restraint
            // code entirely.
            if (parameter == null)
                return "";

            // AsValueString returns the displayed text, so matching depends on that exact,
            // case-sensitive wording. Any other text, including an empty one, maps to "".
            string sParamValueArg = parameter.AsValueString();
            string returnVal = "";

            switch (sParamValueArg)
            {
                case "Fixed":
                    returnVal = "F";
                    break;

                case "Release":
                    returnVal = "R";
                    break;

                case "Spring":
                    returnVal = "S";
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// Get stiffness value of the support.
        /// </summary>
        /// <param name="restraint_code"></param>
        /// <param name="bc"></param>
        /// <param name="builtInParameter"></param>
        public static double GetStiffNess(StringBuilder restraint_code, BoundaryConditions bc, BuiltInParameter builtInParameter)
        {
            double AxisStiffness = 0;
            // The builder passed in holds at most one letter, so this is true only when that axis
            // was "Spring". Fixed or released axes report a stiffness of 0.
            if (restraint_code != null && restraint_code.ToString().Contains("S"))
            {
                Parameter paramStiffness = bc.get_Parameter(builtInParameter);
                if (paramStiffness != null)
                {
                    // AsDouble returns the value in Revit's internal units. No unit conversion is
                    // applied here, unlike the coordinates.
                    AxisStiffness = paramStiffness.AsDouble();
                }
            }
            return AxisStiffness;
        }

        /// <summary>
        /// For a family instance the material is its structural material. For a wall or floor it is
        /// the material of compound-structure layer 0. Every other element type returns null.
        /// materialIndex is handed to MaterialUtil unchanged, and the pair is keyed by the
        /// material's ElementId so callers can deduplicate.
        /// </summary>
        public static KeyValuePair<ElementId, Material>? ToMaterials(this Element element, Document doc, int materialIndex)
        {
            if (element is FamilyInstance fi)
            {
                var materialId = fi.StructuralMaterialId;
                var type = fi.Symbol;

                var materialKey = string.Format("{0} - {1}", type.Id, materialId);

                var material = MaterialUtil.GetMaterial(doc, materialIndex, materialId);
                return new KeyValuePair<ElementId, Material>(materialId, material);
            }
            else if (element is Wall wall)
            {
                var wallStructureId = wall.WallType.GetCompoundStructure().GetMaterialId(0);

                var material = MaterialUtil.GetMaterial(doc, materialIndex, wallStructureId);

                return new KeyValuePair<ElementId, Material>(wallStructureId, material);
            }
            else if (element is Floor floor)
            {
                var floorMaterialId = floor.FloorType.GetCompoundStructure().GetMaterialId(0);

                var material = MaterialUtil.GetMaterial(doc, materialIndex, floorMaterialId);

                return new KeyValuePair<ElementId, Material>(floorMaterialId, material);
            }

            return null;
        }

        /// <summary>
        /// Builds a section only for structural family instances. Non-structural instances and
        /// every other element type return null. Before the section is built, the instance's
        /// structural material is guaranteed to be in the shared dictionary, so the section can
        /// carry that material's index. The returned key combines the type id and the material id.
        /// </summary>
        public static KeyValuePair<string, Section>? ToSections(this Element element, Document doc, int sectionIndex, IDictionary<ElementId, Material> materials)
        {
            if (element is FamilyInstance fi)
            {
                if (fi.StructuralType == Autodesk.Revit.DB.Structure.StructuralType.NonStructural)
                {
                    return null;
                }

                var materialId = fi.StructuralMaterialId;
                var type = fi.Symbol;

                var materialKey = string.Format("{0} - {1}", type.Id, materialId);

                Material material = null;
                // TryGetValue leaves material null when the id is absent, which triggers the add
                // below.
                materials.TryGetValue(materialId, out material);

                //Base material
                if (material == null)
                {
                    // Count() + 1 gives the next 1-based material index; with two materials
                    // already stored, the new one gets index 3. Add throws if the key already
                    // exists, so this must only run after the lookup above misses.
                    materials.Add(element.ToMaterials(doc, materials.Count() + 1).GetValueOrDefault());
                }

                // The lookup is repeated so that material refers to the entry just added. Its
                // Index is needed for section.MaterialId.
                materials.TryGetValue(materialId, out material);

                // GetStructuralSection returns null when the family defines no structural section.
                // That null decides, further down, whether a sub-item or a LoadSection name is
                // sent.
                var structuralSection = fi.Symbol.GetStructuralSection();

                Section section = null;
                SectionSubItem sectionSubItem = new SectionSubItem();

                //replacing '"' and ''' to "ft" and "in"
                var updateNameOfSection = fi.Name.Replace("'", "ft").Replace("\"", "in");

                if (updateNameOfSection != null)
                {
                    // The name is only written back to the element when the replacement changed
                    // it, which avoids modifying the document needlessly.
                    if (!fi.Name.Equals(updateNameOfSection))
                    {
                        fi.Name = updateNameOfSection;
                    }
                }

                // The section takes the instance name after any rename, so exported names never
                // contain quote characters.
                section = new Section(sectionIndex, fi.Name);

                sectionSubItem.selection = FindSectionSelection(fi);

                //Extract member dimensions.
                var dimensions = SectionUtil.GetDimensions(fi);
                sectionSubItem.Dimensions = dimensions;

                // When no material could be found, MaterialId keeps its default value.
                if (material != null)
                {
                    section.MaterialId = material.Index;
                }

                // Area, Iy, Iz and J always come from SectionUtil. The shape and dimensions set
                // here are only kept when no structural section overrides them below.
                var sectionProps = SectionUtil.GetSectionProperties(element, fi, doc, material, dimensions);
                section.Iy = sectionProps.Iy;
                section.Iz = sectionProps.Iz;
                section.J = sectionProps.J;
                section.Area = sectionProps.Area;
                sectionSubItem.Shape = sectionProps.shape;

                // When the family has a structural section, its section-wise dimensions replace the
                // values computed above. Otherwise no sub-item is sent and the section is referred
                // to by name through LoadSection.
                if (structuralSection != null)
                {
                    //Get Section properties for composite sections.
                    DimensionInfo dim_info = SectionUtil.GetSectionWiseDims(fi, structuralSection, sectionProps);
                    sectionSubItem.Dimensions = dim_info.DimsDict;
                    sectionSubItem.Shape = dim_info.Shape;
                    section.SectionSubItem = sectionSubItem;
                }
                else
                {
                    section.SectionSubItem = null;
                    section.LoadSection = fi.Name;
                }

                return new KeyValuePair<string, Section>(materialKey, section);
            }

            return null;
        }

        /// <summary>
        /// Converts a wall or a floor into a plate whose node string lists global node indices, and
        /// returns null for anything else. A wall also needs an analytical model. Points that match
        /// no existing node are appended to the shared node list with index Count + 1, so that list
        /// is expected to be numbered 1 to n without gaps. The plate is discarded, returning null,
        /// when its points are not coplanar.
        /// </summary>
        public static KeyValuePair<string, Plate>? ToPlate(this Element element,  List<Node> nodes, IDictionary<ElementId, Material> materials, Document doc, int plateIndex)
        {
            double unit_conv = 1;
            double unit_conv_mm = 1;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("Meters", "from");
                unit_conv_mm = BaseUtil.GetConversionUnit("Millimeters", "from");
            }

            if (element is Wall wall)
            {
                // The surface points are in Revit internal units. containsID converts them before
                // comparing, and new nodes are scaled with unit_conv when stored.
                var surfaceMinusOpeningPoints = wall.surfaceMinusOpenings();
                var analyticalModel = BaseUtil.GetAnalyticalModel(doc, wall);
                if (analyticalModel != null)
                {
                    // Openings are found before any new nodes are added. Each opening comes back
                    // as a comma-separated string of node ids, which is what the removal loop
                    // further down assumes.
                    var wallOpeningCurves = wall.FindSurfaceOpening(doc, nodes, surfaceMinusOpeningPoints);
                    var wallOuterLoopIndices = new List<int>();
                    var pointListTemp = new List<Node>();

                    var wallOpeningPointsToNodes = new List<int>();

                    foreach (var p in surfaceMinusOpeningPoints)
                    {
                        if (!containsID(p.X, p.Y, p.Z, nodes))
                        {
                            nodes.Add(new Node(nodes.Count() + 1, p.X * unit_conv, p.Y * unit_conv, p.Z * unit_conv));
                        }

                        // pointListTemp deduplicates points for this plate only. The shared node
                        // list deduplicates across every plate.
                        if (!containsID(p.X, p.Y, p.Z, pointListTemp))
                        {
                            //Get intermediate node ID for surface minus opening points.
                            var currentNodeId = 0;
                            if (containsID(p.X, p.Y, p.Z, nodes))
                            {
                                currentNodeId = findID(p.X, p.Y, p.Z, nodes);
                            }
                            else
                            {
                                currentNodeId = (pointListTemp.Count + 1);
                            }

                            //Add the points in pointListTemp which needed for outer line experiment
                            pointListTemp.Add(new Node(currentNodeId, p.X * unit_conv, p.Y * unit_conv, p.Z * unit_conv));
                        }

                        if (!wallOpeningPointsToNodes.Contains(nodes.Count()))
                        {
                            wallOpeningPointsToNodes.Add(nodes.Count());
                        }
                    }

                    var plate = new Plate(plateIndex, "wall")
                    {
                    };

                    //Find hull edges
                    ConcaveHull.Hull.hull_edges = new List<ConcaveHull.Line>();
                    ConcaveHull.Hull.hull_concave_edges = new List<ConcaveHull.Line>();

                    // Both branches below produce the same string: the distinct pointListTemp
                    // indices in the order the points were visited. The outer-loop result only
                    // decides which branch runs.
                    wallOuterLoopIndices = wall.FindOuterLoop(nodes);
                    if (wallOuterLoopIndices != null && wallOuterLoopIndices.Count() < 3)
                    {
                        var wallOuterLoopIndices_ = new List<int>();

                        foreach (var v in pointListTemp)
                        {
                            if (!wallOuterLoopIndices_.Contains(v.Index))
                            {
                                wallOuterLoopIndices_.Add(v.Index);
                            }
                        }

                        // For example, temporary nodes with indices 5, 6, 6 and 7 give "5,6,7".
                        plate.nodesStr = string.Join(",", wallOuterLoopIndices_.ToArray());
                    }
                    else
                    {
                        var nodesIndicies = new List<int>();

                        foreach (var v in pointListTemp)
                        {
                            if (!nodesIndicies.Contains(v.Index))
                            {
                                nodesIndicies.Add(v.Index);
                            }
                        }

                        plate.nodesStr = string.Join(",", nodesIndicies.ToArray());
                    }

                    // ToMaterials always returns a value for a wall, so .Value cannot fail here.
                    // The Count() + 1 index only matters when the material turns out to be new.
                    var materialToAdd = wall.ToMaterials(doc, materials.Count() + 1).Value;
                    Material material = null;

                    // When the material is already known, the freshly built one is discarded and
                    // the stored material's index is reused. This keeps one index per material id.
                    if (!materials.TryGetValue(materialToAdd.Key, out material))
                    {
                        materials.Add(materialToAdd.Key, materialToAdd.Value);
                        plate.MaterialId = materialToAdd.Value.Index;
                    }
                    else
                    {
                        Material material_ = null;
                        materials.TryGetValue(materialToAdd.Key, out material_);
                        plate.MaterialId = material_.Index;
                    }

                    // The width is in feet: a wall width of 0.5 ft times 12 gives a thickness of
                    // 6 in, and the millimetre factor gives millimetres.
                    var thickness = wall.WallType.Width;
                    // Imperial thickness is converted from feet to inches with the factor 12.
                    // Metric thickness uses the BaseUtil millimetre factor. Either result is then
                    // rounded to two decimals.
                    if (RevitCommandExport.unit_system == "IMPERIAL")
                    {
                        thickness *= 12;
                    }
                    else
                    {
                        thickness *= unit_conv_mm;
                    }
                    plate.Thickness = Math.Round(thickness, 2);
                    plate.Type = "mindlin";

                    var view = new FilteredElementCollector(doc).OfClass(typeof(View3D)).ToElements().FirstOrDefault(v => v != null && v.Name.Equals("{3D}"));

                    // The array has one slot per opening. Slots for blank openings stay null and
                    // are filtered out after the loop.
                    var plateOpening = new string[wallOpeningCurves.Length];

                    for (var i = 0; i < wallOpeningCurves.Length; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(wallOpeningCurves[i]))
                        {
                            //Remove opening points from plate
                            foreach (var toRemove in wallOpeningCurves[i].Split(',').ToList())
                            {
                                if (!string.IsNullOrEmpty(toRemove))
                                {
                                    // Ids are removed token by token, so "3" never removes part of
                                    // "13". For example, "1,2,3,4" minus "3" becomes "1,2,4",
                                    // minus "1" becomes "2,3,4" through the start check, and minus
                                    // "4" becomes "1,2,3" through the end check. A string that
                                    // consists only of the id is left unchanged.
                                    plate.nodesStr = plate.nodesStr.Replace("," + toRemove + ",", ",");

                                    //Remove from start of plate point string
                                    if (plate.nodesStr.StartsWith(toRemove + ","))
                                    {
                                        plate.nodesStr = plate.nodesStr.Substring(toRemove.Length + 1);
                                    }

                                    //Remove from end of plate point string
                                    if (plate.nodesStr.EndsWith("," + toRemove))
                                    {
                                        plate.nodesStr = plate.nodesStr.Substring(0, plate.nodesStr.Length - toRemove.Length - 1);
                                    }
                                }
                            }

                            //Sometime last point has an additional "," so remove them
                            //We don't need anything to calculate with the PlateOpening as of now
                            //so no need to update openings variable
                            if (!string.IsNullOrWhiteSpace(wallOpeningCurves[i]))
                            {
                                // A trailing comma is trimmed from the opening, so "9,10,11," is
                                // stored as "9,10,11".
                                if (wallOpeningCurves[i].EndsWith(","))
                                {
                                    wallOpeningCurves[i] = wallOpeningCurves[i].Substring(0, wallOpeningCurves[i].LastIndexOf(","));
                                }

                                plateOpening[i] = wallOpeningCurves[i];
                            }

                        }
                    }

                    // Only non-blank openings remain as holes, in their original order.
                    plateOpening = plateOpening.Where(x => x != null).ToArray();
                    plate.Holes = plateOpening;

                    var nodePointIndices = plate.nodesStr;

                    // A trailing comma is trimmed so the planarity check and the stored string
                    // both see a clean id list.
                    if (nodePointIndices.EndsWith(","))
                    {
                        nodePointIndices = nodePointIndices.Substring(0, nodePointIndices.LastIndexOf(","));
                    }

                    // A non-planar point set returns null, and only a debug message records that
                    // the plate was dropped.
                    if (PlateUtil.IsPlatePointsInSamePlane(nodePointIndices, nodes) == true)
                    {
                        plate.nodesStr = nodePointIndices;
                        return new KeyValuePair<string, Plate>(Convert.ToString(plateIndex), plate);
                    }
                    else
                    {
                        Debug.Print("Discarding the non plane points on the Plate::" + nodePointIndices);
                        return null;
                    }

                }
                else
                {
                    return null;
                }
            }
            else if (element is Floor floor)
            {
                // The floor branch deduplicates points the same way as the wall branch, but it
                // needs no analytical model and does not track the opening-to-node counts.
                var surfaceMinusOpeningPoints = floor.surfaceMinusOpenings();

                var pointPlate = new List<Node>();
                var pointListTemp = new List<Node>();

                foreach (var p in surfaceMinusOpeningPoints)
                {
                    if (!containsID(p.X, p.Y, p.Z, nodes))
                    {
                        nodes.Add(new Node(nodes.Count() + 1, p.X * unit_conv, p.Y * unit_conv, p.Z * unit_conv));
                    }

                    if (!containsID(p.X, p.Y, p.Z, pointListTemp))
                    {
                        //Get intermediate node ID for surface minus opening points.
                        var currentNodeId = 0;
                        if (containsID(p.X, p.Y, p.Z, nodes))
                        {
                            currentNodeId = findID(p.X, p.Y, p.Z, nodes);
                        }
                        else
                        {
                            currentNodeId = (pointListTemp.Count + 1);
                        }

                        //Add the points in pointListTemp which needed for outer line experiment
                        pointListTemp.Add(new Node(currentNodeId, p.X * unit_conv, p.Y * unit_conv, p.Z * unit_conv));
                    }
                }

                var plate = new Plate(plateIndex, "floor")
                {
                };

                //Find hull edges
                ConcaveHull.Hull.hull_edges = new List<ConcaveHull.Line>();
                ConcaveHull.Hull.hull_concave_edges = new List<ConcaveHull.Line>();

                // The convex hull is computed over this plate's points before the node string is
                // built from pointListTemp. The static edge lists were cleared just above.
                ConcaveHull.Hull.setConvHull(pointListTemp);

                var floorOuterLoopIndices = new List<int>();

                foreach (var v in pointListTemp)
                {
                    if (!floorOuterLoopIndices.Contains(v.Index))
                    {
                        floorOuterLoopIndices.Add(v.Index);
                    }
                }

                plate.nodesStr = string.Join(",", floorOuterLoopIndices.ToArray());

                var materialToAdd = floor.ToMaterials(doc, materials.Count() + 1).Value;
                Material material = null;

                if (!materials.TryGetValue(materialToAdd.Key, out material))
                {
                    materials.Add(materialToAdd.Key, materialToAdd.Value);
                    plate.MaterialId = materialToAdd.Value.Index;
                }
                else
                {
                    Material material_ = null;
                    materials.TryGetValue(materialToAdd.Key, out material_);
                    plate.MaterialId = material_.Index;
                }

                //.........Floor thickness using exising Floor type.
                var paramFloorWidth = element.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
                double floorWidth = 0;
                if (paramFloorWidth != null)
                {
                    floorWidth = paramFloorWidth.AsDouble() ;

                    if (RevitCommandExport.unit_system == "IMPERIAL")
                    {
                        // Feet to inches: a 0.75 ft slab gives 9 in.
                        floorWidth *= 12;
                    }
                    else
                    {
                        floorWidth *= unit_conv_mm;
                    }
                }

                plate.Thickness = Math.Round(floorWidth, 2);
                plate.Type = "mindlin";

                //3D View for Openings
                var view = new FilteredElementCollector(doc).OfClass(typeof(View3D)).ToElements().FirstOrDefault(v => v != null && v.Name.Equals("{3D}"));
                // A null result leaves Holes unset. Otherwise each non-blank opening, with any
                // trailing comma trimmed, fills the next free slot, so the kept openings are
                // packed at the front of the array.
                var floorOpenings = floor.FindFloorOpening(nodes);

                if (floorOpenings != null)
                {
                    var plateOpening = new string[floorOpenings.Length];

                    var plateOpeningIndex = 0;

                    if (floorOpenings != null && floorOpenings.Count() > 0)
                    {
                        foreach (var opening in floorOpenings)
                        {
                            var openingTemp = opening;

                            if (!string.IsNullOrWhiteSpace(opening))
                            {
                                if (!string.IsNullOrWhiteSpace(opening))
                                {
                                    //Sometime last point has an additional "," so remove them
                                    //We don't need anything to calculate with the PlateOpening as of now
                                    //so no need to update openings variable
                                    if (opening.EndsWith(","))
                                    {
                                        openingTemp = opening.Substring(0, opening.LastIndexOf(","));
                                    }

                                    plateOpening[plateOpeningIndex] = string.Join(",", openingTemp.Split(','));
                                    plateOpeningIndex++;
                                }
                            }
                        }
                    }

                    // Unfilled slots are dropped, and so is any opening whose text is exactly "0".
                    plateOpening = plateOpening.Where(x => x != null && x != "0").ToArray();
                    plate.Holes = plateOpening;
                }

                var nodePointIndices = plate.nodesStr;

                if (nodePointIndices.EndsWith(","))
                {
                    nodePointIndices = nodePointIndices.Substring(0, nodePointIndices.LastIndexOf(","));
                }

                // Unlike the wall branch, an empty node string is rejected here before the plane
                // check is run.
                if (nodePointIndices != null && nodePointIndices != "" && PlateUtil.IsPlatePointsInSamePlane(nodePointIndices, nodes) == true)
                {
                    plate.nodesStr = nodePointIndices;
                    return new KeyValuePair<string, Plate>(Convert.ToString(plateIndex), plate);
                }
                else
                {
                    Debug.Print("Discarding the non plane points on the Plate::" + nodePointIndices);
                    return null;

                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Always returns a pair with a non-null load. Force components are scaled with the
        /// BaseUtil kilonewton factor in a metric export, or with a fixed constant otherwise. The
        /// node is looked up from the load's point in Revit coordinates.
        /// </summary>
        public static KeyValuePair<string, PL>? ToPL(this PointLoad element, List<Node> nodes, Document doc, int PLindex)
        {
            double unit_conv = 1;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("Meters", "from");
                var unit_conv_Load = BaseUtil.GetConversionUnit("Kilonewtons", "from");

                var pl = new PL(PLindex);
                var vector = element.ForceVector;

                pl.X_mag = vector.X * unit_conv_Load;
                pl.Y_mag = vector.Y * unit_conv_Load;
                pl.Z_mag = vector.Z * unit_conv_Load;
                pl.Node = findID(element.Point.X, element.Point.Y, element.Point.Z, nodes);

                return new KeyValuePair<string, PL>(PLindex.ToString(), pl);
            }
            else
            {
                // This is the same constant that ToDL applies to line loads in an imperial export.
                var unit_conv_Load = 0.00006852176585679177;

                var pl = new PL(PLindex);
                var vector = element.ForceVector;

                pl.X_mag = vector.X * unit_conv_Load;
                pl.Y_mag = vector.Y * unit_conv_Load;
                pl.Z_mag = vector.Z * unit_conv_Load;
                pl.Node = findID(element.Point.X, element.Point.Y, element.Point.Z, nodes);

                return new KeyValuePair<string, PL>(PLindex.ToString(), pl);
            }
        }

        /// <summary>
        /// Turns one Revit line load into one or more SkyCiv distributed loads. When a member joins
        /// the load's two end nodes, one load is placed on it with start and end positions given as
        /// percentages of the member. When none does, the load is spread over the members lying
        /// between its ends. Indices are assigned from DLindex upward, and the returned list may be
        /// empty.
        /// </summary>
        public static List<KeyValuePair<string, DL>> ToDL(this LineLoad element, List<Node> nodes, List<Member> members, 
            Document doc, int DLindex, Dictionary<ElementId, SkyCivAPI.Models.Material> materials)
        {
            double unit_conv = 1;
            double unit_conv_length = 1;
            var dlList = new List<KeyValuePair<string, DL>>();

            // unit_conv here is the factor for force per length. Coordinates use unit_conv_length,
            // which stays 1 in an imperial export.
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("KilonewtonsPerMeter", "from");
                unit_conv_length = BaseUtil.GetConversionUnit("Meters", "from");
            }
            else
            {
                //lb/ft to kip/ft
                unit_conv = 0.00006852176585679177;
            }

            // The raw Revit points go to member lookup and splitting, while the converted copies
            // are compared with stored node coordinates.
            var xyzStart = element.StartPoint;
            var xyzEnd = element.EndPoint;

            var xyzStart_Conv = new XYZ(element.StartPoint.X * unit_conv_length, element.StartPoint.Y * unit_conv_length, element.StartPoint.Z * unit_conv_length);
            var xyzEnd_Conv = new XYZ(element.EndPoint.X * unit_conv_length, element.EndPoint.Y * unit_conv_length, element.EndPoint.Z * unit_conv_length);

            // FindMember may call MemberUtil.SplitMembers, which receives the node and member
            // lists. A result of -1 sends the load down the intermediate-member path instead.
            var foundMemberIndex = FindMember(element, doc, xyzStart, xyzEnd, nodes, members, materials);

            var memberDLsplit = false;
            List<int> memberIndexOfSubMemberOfDL = null;

            if (foundMemberIndex == -1)
            {
                //Member not found. Check if its split by other members.
                memberIndexOfSubMemberOfDL = MemberUtil.GetIntermediateMembers(xyzStart, xyzEnd, nodes, members);
                // The flag records that each member carries only part of the load, so below the
                // load is taken to span each member fully.
                memberDLsplit = true;
            }
            else
            {
                if (memberIndexOfSubMemberOfDL == null)
                {
                    memberIndexOfSubMemberOfDL = new List<int>();
                }

                memberIndexOfSubMemberOfDL.Add(foundMemberIndex);
            }
            
            foreach (var memberInList in memberIndexOfSubMemberOfDL)
            {
                var member = members.Where(x => x.Index == memberInList).FirstOrDefault();

                if (member != null)
                {
                    var dl = new DL(DLindex);
                    var nodeAIndex = member.NodeA;
                    var nodeBIndex = member.NodeB;

                    // Every member's NodeA and NodeB must exist in nodes, because First() throws
                    // when no node matches.
                    var nodeA = nodes.Where(n => n.Index == nodeAIndex).First();
                    var nodeB = nodes.Where(n => n.Index == nodeBIndex).First();

                    if (memberDLsplit)
                    {
                        //Use members NodeA and NodeB for DL instead
                        xyzStart_Conv = new XYZ(nodeA.X, nodeA.Y, nodeA.Z);
                        xyzEnd_Conv = new XYZ(nodeB.X, nodeB.Y, nodeB.Z);
                    }
                    else
                    {
                        //Use original drawn DL member coordinates
                        xyzStart_Conv = new XYZ(element.StartPoint.X * unit_conv_length, element.StartPoint.Y * unit_conv_length, element.StartPoint.Z * unit_conv_length);
                        xyzEnd_Conv = new XYZ(element.EndPoint.X * unit_conv_length, element.EndPoint.Y * unit_conv_length, element.EndPoint.Z * unit_conv_length);
                    }

                    bool PositionA = false;
                    double position_A_Val = 0;
                    double position_B_Val = 100;

                    // Positions are measured along X when either end differs from its node by
                    // 0.005 or more in X; otherwise along Y; otherwise they stay 0 to 100.
                    // Example: nodeA.X = 0, nodeB.X = 10, and the load runs from X = 2 to X = 8,
                    // giving a start of 20 and an end of 80.
                    if (Math.Round(Math.Abs(xyzStart_Conv.X - nodeA.X), 2) != 0 || Math.Round(Math.Abs(xyzEnd_Conv.X - nodeB.X), 2) != 0)
                    {
                        var dist_A_Start = xyzStart_Conv.X > nodeA.X ? xyzStart_Conv.X - nodeA.X : nodeA.X - xyzStart_Conv.X;
                        // This is the member's span along X, used as the 100 % reference for both
                        // ends.
                        var dist_B_End = nodeB.X > nodeA.X ? nodeB.X - nodeA.X : nodeA.X - nodeB.X;
                        var position_per_distStart = ((dist_A_Start / dist_B_End) * 100);

                        var dist_A_End = xyzEnd_Conv.X > nodeA.X ? xyzEnd_Conv.X - nodeA.X : nodeA.X - xyzEnd_Conv.X;
                        var position_per_distEnd = ((dist_A_End / dist_B_End) * 100);

                        position_A_Val = position_per_distStart;
                        position_B_Val = position_per_distEnd;
                    }
                    else if (Math.Round(Math.Abs(xyzStart_Conv.Y - nodeA.Y), 2) != 0 || Math.Round(Math.Abs(xyzEnd_Conv.Y - nodeB.Y), 2) != 0)
                    {
                        var dist_A_Start = xyzStart_Conv.Y > nodeA.Y ? xyzStart_Conv.Y - nodeA.Y : nodeA.Y - xyzStart_Conv.Y;
                        var dist_B_Start = nodeB.Y > nodeA.Y ? nodeB.Y - nodeA.Y : nodeA.Y - nodeB.Y;
                        var dist_per_Start = ((dist_A_Start / dist_B_Start) * 100);

                        var dist_A_End = xyzEnd_Conv.Y > nodeA.Y ? xyzEnd_Conv.Y - nodeA.Y : nodeA.Y - xyzEnd_Conv.Y;
                        var dist_B_End = nodeB.Y > nodeA.Y ? nodeB.Y - nodeA.Y : nodeA.Y - nodeB.Y;
                        var dist_per_End = ((dist_A_End / dist_B_End) * 100);

                        position_A_Val = dist_per_Start;
                        position_B_Val = dist_per_End;
                    }

                    // Only a strictly smaller start position keeps the drawn order. A load drawn
                    // from X = 8 to X = 2 gives 80 and 20, so it is swapped: Position_A becomes 20
                    // and takes ForceVector2, and Position_B becomes 80 and takes ForceVector1.
                    if (position_A_Val < position_B_Val)
                    {
                        PositionA = true;
                    }

                    var vector1 = element.ForceVector1;
                    var vector2 = element.ForceVector2;

                    if (PositionA)
                    {
                        dl.X_mag_A = vector1.X * unit_conv;
                        dl.Y_mag_A = vector1.Y * unit_conv;
                        dl.Z_mag_A = vector1.Z * unit_conv;
                        dl.Position_A = Math.Round(position_A_Val, 2);

                        dl.X_mag_B = vector2.X * unit_conv;
                        dl.Y_mag_B = vector2.Y * unit_conv;
                        dl.Z_mag_B = vector2.Z * unit_conv;
                        dl.Position_B = Math.Round(position_B_Val, 2);
                    }
                    else
                    {
                        dl.X_mag_B = vector1.X * unit_conv;
                        dl.Y_mag_B = vector1.Y * unit_conv;
                        dl.Z_mag_B = vector1.Z * unit_conv;
                        dl.Position_B = Math.Round(position_A_Val, 2);

                        dl.X_mag_A = vector2.X * unit_conv;
                        dl.Y_mag_A = vector2.Y * unit_conv;
                        dl.Z_mag_A = vector2.Z * unit_conv;
                        dl.Position_A = Math.Round(position_B_Val, 2);
                    }
                    // The load group is the load case name, or empty when the load has no case.
                    dl.load_group = (element.LoadCase != null ? element.LoadCase.Name : "");
                    dl.Axes = "Global";
                    dl.Member = member.Index;

                    // Only members with a positive index produce a load, and DLindex advances only
                    // for loads that are added. The returned keys are therefore consecutive.
                    if (member.Index > 0)
                    {
                        dlList.Add(new KeyValuePair<string, DL>(DLindex.ToString(), dl));
                        DLindex++;
                    }
                }
            }

            return dlList;
        }

        /// <summary>
        /// Given member not imported, import the member. Given member already imported, return index of the member.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="doc"></param>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="nodes"></param>
        /// <param name="members"></param>
        /// <param name="materials"></param>
        static int FindMember(LineLoad element, Document doc, XYZ startPoint, XYZ endPoint, List<Node> nodes, List<Member> members, Dictionary<ElementId, Material> materials)
        {
            double unit_conv = 1;
            if(RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("Meters", "from");
            }

            // Both ends are resolved to node ids, and a member counts as found in either
            // direction: NA to NE or NE to NA.
            var NA = findID(startPoint.X, startPoint.Y, startPoint.Z, nodes);
            var NE = findID(endPoint.X, endPoint.Y, endPoint.Z, nodes);
            
            foreach (var member in members)
            {
                if ((member.NodeA == NA && member.NodeB == NE) || (member.NodeB == NA && member.NodeA == NE)) return member.Index;
            }

            // When no member joins the two nodes, the decision is left to SplitMembers, which may
            // change the node and member lists. Its result is returned unchanged, including -1.
            return MemberUtil.SplitMembers(startPoint, endPoint, nodes, members);
        }

        /// <summary>
        /// Always returns exactly four keys: family_code, family_name, section_name and name. Each
        /// is filled from the family or the instance, with a fallback when the text is empty.
        /// </summary>
        private static Dictionary<string, string> FindSectionSelection(this FamilyInstance fi)
        {
            var selectionDict = new Dictionary<string, string>();

            if (fi.Symbol.Family.StructuralCodeName.ToString() != null && fi.Symbol.Family.StructuralCodeName.ToString() != "")
            {
                // Enum values are stored under their ToString() names. An empty name falls back to
                // the literal text "null".
                selectionDict.Add("family_code", fi.Symbol.Family.StructuralCodeName.ToString());
            }
            else
            {
                selectionDict.Add("family_code", "null");
            }

            if (fi.Symbol.Family.StructuralFamilyNameKey.ToString() != null && fi.Symbol.Family.StructuralFamilyNameKey.ToString() != "")
            {
                selectionDict.Add("family_name", fi.Symbol.Family.StructuralFamilyNameKey.ToString());
            }
            else
            {
                // When the structural name key is empty, the family's own name is used instead of
                // "null".
                selectionDict.Add("family_name", fi.Symbol.Family.Name);
            }

            if (fi.Symbol.Family.StructuralSectionShape.ToString() != null || fi.Symbol.Family.StructuralSectionShape.ToString() != "")
            {
                selectionDict.Add("section_name", fi.Symbol.Family.StructuralSectionShape.ToString());
            }
            else
            {
                selectionDict.Add("section_name", "null");
            }

            if (fi.Name.ToString() != null || fi.Name.ToString() != "")
            {
                selectionDict.Add("name", fi.Name.ToString());
            }
            else
            {
                selectionDict.Add("name", "null");
            }

            return selectionDict;
        }

        public static int findID(double x, double y, double z, List<Node> nodes)
        {
            // All node lookups by position in this class go through this wrapper and pass true as
            // the last argument.
            return NodeUtil.findID(x, y, z, nodes, true);
        }

        /// <summary>
        /// The input point is in Revit internal units and is scaled here. Stored nodes already hold
        /// converted coordinates. The test is a box of 0.01 on each axis, not a distance, so in an
        /// imperial export a node at X = 10.005 matches a point at X = 10.0. An empty list returns
        /// false.
        /// </summary>
        public static bool containsID(double x, double y, double z, List<Node> nodes)
        {
            double unit_conv = 1;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("Meters", "from");
            }

            double tol = 0.01;
            bool contains_id = false;
            for (int i = 0; i < nodes.Count(); i++)
            {
                Node node = nodes[i];
                
                if (Math.Abs(node.X - x * unit_conv) < tol && Math.Abs(node.Y - y * unit_conv) < tol && Math.Abs(node.Z - z * unit_conv) < tol)
                {
                    contains_id = true;
                    break;
                }
            }
            return contains_id;
        }

        /// <summary>
        /// Uses the KilonewtonMeters factor in a metric export and the KipFeet factor otherwise. A
        /// null moment vector still returns a pair, but with a null Moment, so callers must check
        /// Value as well as HasValue.
        /// </summary>
        public static KeyValuePair<string, Moment>? ToMoment(this PointLoad element, List<Node> nodes, Document doc, int momentIndex)
        {
            double unit_conv = 1;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("KilonewtonMeters", "from");
            }
            else
            {
                unit_conv = BaseUtil.GetConversionUnit("KipFeet", "from");
            }

            var vec = element.MomentVector;

            if (vec != null)
            {
                var moment = new Moment(momentIndex)
                {
                };

                moment.XMag = vec.X * unit_conv;
                moment.YMag = vec.Y * unit_conv;
                moment.ZMag = vec.Z * unit_conv;
                moment.Node = findID(element.Point.X, element.Point.Y, element.Point.Z, nodes);
                // The load group comes from LoadCaseName, while line and area loads read
                // LoadCase.Name.
                moment.LoadGroup = element.LoadCaseName;

                return new KeyValuePair<string, Moment>(momentIndex.ToString(), moment);
            }
            else
            {
                return new KeyValuePair<string, Moment>(momentIndex.ToString(), null);
            }
        }

        /// <summary>
        /// Converts an area load into a uniform pressure using ForceVector1 only. The load is
        /// linked to a plate whose node set equals one of the load's loops. PlateId keeps its
        /// default when nothing matches, and when several loops or plates match, the last match
        /// checked wins. The pair is always returned.
        /// </summary>
        public static KeyValuePair<string, PlatePressure>? ToPlatePressure(this AreaLoad element, List<Node> nodes, IDictionary<ElementId, SkyCivAPI.Models.Material> materials,
            Document doc, int pressureIndex, List<KeyValuePair<string, Plate>> plates)
        {
            double unit_conv = 1;
            if (RevitCommandExport.unit_system == "METRIC")
            {
                //MPa of Standard Unit
                unit_conv = BaseUtil.GetConversionUnit("Megapascals", "from");
            }
            else
            {
                //lb/ft2 to kip/ft2
                unit_conv = BaseUtil.GetConversionUnit("KipsPerSquareFoot", "from");
            }
            var platePressure = new PlatePressure(pressureIndex);

            var vec = element.ForceVector1;

            platePressure.XMag = vec.X * unit_conv;
            platePressure.YMag = vec.Y * unit_conv;
            platePressure.ZMag = vec.Z * unit_conv;

            platePressure.LoadGroup = (element.LoadCase != null ? element.LoadCase.Name : "");
            platePressure.Axes = "global";

            var loops = element.GetLoops();

            foreach (var loop in loops)
            {
                var loopNodeIds = new StringBuilder("");
                var crvIter = loop.GetCurveLoopIterator();
                crvIter.Reset();

                while (crvIter.MoveNext())
                {
                    var currentCurve = crvIter.Current;

                    if (currentCurve is Autodesk.Revit.DB.Line)
                    {
                        var le = (Autodesk.Revit.DB.Line)currentCurve;
                        // Only straight segments add an id, one per segment from its start point.
                        // Curved edges add nothing, so a loop containing arcs gives a shorter id
                        // set that may not match any plate.
                        loopNodeIds.Append(findID(le.Origin.X, le.Origin.Y, le.Origin.Z, nodes).ToString() + ",");
                    }
                }

                var loopNodesStr = loopNodeIds.ToString();

                if (loopNodesStr.EndsWith(","))
                {
                    loopNodesStr = loopNodesStr.Substring(0, loopNodesStr.LastIndexOf(","));
                }

                // Sorting the ids lets the load loop be compared with a plate outline regardless
                // of starting point or direction. A loop that yields no ids gives an empty string,
                // which matches no plate.
                loopNodesStr = string.Join(",",
                        loopNodesStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(
                            x => int.Parse(x)).OrderBy(x => x));

                foreach (var plt in plates)
                {
                    var compareWithPl = "";

                    if (plt.Value.nodesStr.EndsWith(","))
                    {
                        compareWithPl = plt.Value.nodesStr.Substring(0, plt.Value.nodesStr.LastIndexOf(","));
                    }
                    else
                    {
                        compareWithPl = plt.Value.nodesStr;
                    }

                    if (compareWithPl == "")
                    {
                        continue;
                    }

                    // Plate node strings must be comma lists of integers, because int.Parse throws
                    // on anything else.
                    var compareWithPlString = string.Join(",",
                        compareWithPl.Split(Convert.ToChar(",")).Select(
                            x => int.Parse(x)).OrderBy(x => x));

                    if (loopNodesStr == compareWithPlString)
                    {
                        // Plate keys are parsed as integers, which holds for ToPlate's keys
                        // because they are plate indices written as numbers.
                        platePressure.PlateId = int.Parse(plt.Key);
                    }
                }
            }

            return new KeyValuePair<string, PlatePressure>(Convert.ToString(pressureIndex), platePressure);
        }

        /// <summary>
        /// Collects every planar face of every solid at the top level of the floor's geometry,
        /// using default geometry options. Non-planar faces, and solids nested inside geometry
        /// instances, are not included.
        /// </summary>
        public static List<Autodesk.Revit.DB.PlanarFace> GetPlanarFaces(this Floor floor)
        {
            var PlanarFaceList = new List<Autodesk.Revit.DB.PlanarFace>();

            List<Solid> solidList = new List<Solid>();
            Options op = floor.Document.Application.Create.NewGeometryOptions();
            if (op != null)
            {
                GeometryElement ge = floor.get_Geometry(op);
                if (ge != null)
                {
                    foreach (GeometryObject go in ge)
                    {
                        if (go is Solid)
                        {
                            solidList.Add(go as Solid);
                        }
                    }
                }
            }

            foreach (Solid s in solidList)
            {
                foreach (Autodesk.Revit.DB.Face f in s.Faces)
                {
                    if (f is Autodesk.Revit.DB.PlanarFace)
                    {
                        PlanarFaceList.Add(f as Autodesk.Revit.DB.PlanarFace);
                    }
                }
            }

            return PlanarFaceList;
        }

        /// <summary>
        /// Ignores the document and always returns one self-weight entry, with key 1, index 1 and
        /// the text "LW1".
        /// </summary>
        public static Dictionary<int, SelfWeight> GetSelfWeights(Document doc)
        {
            var swList = new Dictionary<int, SelfWeight>();
            swList.Add(1, new SelfWeight(1, "LW1"));
            return swList;
        }        

        /// <summary>
        /// Returns the points rounded to six decimals, sorted, and with any point within 0.0001 of
        /// the point before it removed, so a run of near-duplicates keeps only its first point.
        /// </summary>
        private static List<Autodesk.Revit.DB.XYZ> GetDistinctPoints(List<Autodesk.Revit.DB.XYZ> lstxyz)
        {
            List<XYZ> distinctlstxyz = new List<XYZ>();
            int i = 1;
            int start_index = 1;

            foreach (XYZ v in lstxyz)
            {
                distinctlstxyz.Add(new XYZ(Math.Round(v.X, 6), Math.Round(v.Y, 6), Math.Round(v.Z, 6)));
            }

            // LINQ's OrderBy is stable, so the last sort wins: Z first, then X, then Y. For
            // example, (1,0,0), (0,5,0), (0,1,1) sort to (0,5,0), (1,0,0), (0,1,1).
            distinctlstxyz = distinctlstxyz.OrderBy(p => p.Y).ToList();
            distinctlstxyz = distinctlstxyz.OrderBy(p => p.X).ToList();
            distinctlstxyz = distinctlstxyz.OrderBy(p => p.Z).ToList();

            bool status = true;
            while (status)
            {
                status = false;
                i = start_index;

                for (; i < distinctlstxyz.Count; i++)
                {
                    // Only neighbours in the sorted order are compared. Two close points separated
                    // in that order by a third point are both kept.
                    if (distinctlstxyz[i - 1].DistanceTo(distinctlstxyz[i]) < 0.0001)
                    {
                        status = true;
                        start_index = i;
                        break;
                    }
                }

                if (status)
                {
                    // The later point of the pair is removed. The next pass restarts at that same
                    // position, because everything before it has already been checked.
                    distinctlstxyz.RemoveAt(start_index);
                }
            }
            return distinctlstxyz;
        }

        /// <summary>
        /// Sorts input curve vector such that curve ends are contiguous.
        /// </summary>
        /// <param name="curves"></param>
        public static void SortCurvesContiguous(IList<Autodesk.Revit.DB.Curve> curves)
        {
            int n = curves.Count;

            for (int i = 0; i < n; i++)
            {
                Autodesk.Revit.DB.Curve curve_i = curves[i];
                Autodesk.Revit.DB.XYZ p = curve_i.GetEndPoint(1);
                // The last curve needs no successor, so found starts out true for it.
                bool found = i + 1 >= n;

                for (int j = i + 1; j < n; ++j)
                {
                    Autodesk.Revit.DB.XYZ q = curves[j].GetEndPoint(0);

                    if (q.DistanceTo(p) < 0.005208333333333333)
                    {
                        if (i + 1 != j)
                        {
                            Autodesk.Revit.DB.Curve tmp = curves[i + 1];
                            curves[i + 1] = curves[j];
                            curves[j] = tmp;
                        }
                        found = true;
                        break;
                    }

                    Autodesk.Revit.DB.XYZ r = curves[j].GetEndPoint(1);

                    if (r.DistanceTo(p) < 0.005208333333333333)
                    {
                        if (i + 1 == j)
                        {
                            // When the matching curve is already next, it is replaced by its
                            // reversed copy and no swap is needed.
                            curves[i + 1] = curves[j].CreateReversed();
                        }
                        else
                        {
                            Autodesk.Revit.DB.Curve tmp = curves[i + 1];
                            curves[i + 1] = curves[j].CreateReversed();
                            curves[j] = tmp;
                        }
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    throw new Exception("SortCurvesContiguous: non-contiguous input curves");
                }
            }

        }

        /// <summary>
        /// Given new member, import the member. Given member already exists, get the Member release types and add them to sections.
        /// </summary>
        /// <param name="amskList"></param>
        /// <param name="nodes"></param>
        /// <param name="members"></param>
        public static void ToMemberReleases(this List<AnalyticalMember> amskList, List<Node> nodes, List<Member> members)
        {
            double unit_conv = 1;

            if (RevitCommandExport.unit_system == "METRIC")
            {
                unit_conv = BaseUtil.GetConversionUnit("Meters", "from");
            }
            
            for (var i = 0; i < amskList.Count; i++)
            {
                var amsk = amskList[i];

                //Get the "Member Number" from parameters for the member index in Revit plugin
                var memberIndexParameter = amsk.LookupParameter("Member Number");
                string memberIndexParamStr = null;
                int memberParamInt = 0;

                if (memberIndexParameter != null)
                {
                    memberIndexParamStr = memberIndexParameter.AsValueString();
                    // A missing or non-numeric value leaves memberParamInt at 0, and 0 means the
                    // member keeps its current index.
                    int.TryParse(memberIndexParamStr, out memberParamInt);
                }

                var fx1 = false;
                var fy1 = false;
                var fz1 = false;
                var mx1 = false;
                var my1 = false;
                var mz1 = false;

                var fx2 = false;
                var fy2 = false;
                var fz2 = false;
                var mx2 = false;
                var my2 = false;
                var mz2 = false;

                var releaseValues = amsk.GetReleaseConditions();

                // The first release entry is the curve's start and the second its end. A missing
                // entry leaves that end fully fixed.
                if (releaseValues != null && releaseValues.Count > 0)
                {
                    var startRelease = releaseValues[0];

                    if (releaseValues != null)
                    {
                        fx1 = startRelease.Fx;
                        fy1 = startRelease.Fy;
                        fz1 = startRelease.Fz;
                        mx1 = startRelease.Mx;
                        my1 = startRelease.My;
                        mz1 = startRelease.Mz;
                    }

                    if (releaseValues.Count > 1)
                    {
                        var endRelease = releaseValues[1];

                        fx2 = endRelease.Fx;
                        fy2 = endRelease.Fy;
                        fz2 = endRelease.Fz;
                        mx2 = endRelease.Mx;
                        my2 = endRelease.My;
                        mz2 = endRelease.Mz;
                    }
                }
                //........Use Startpoint and Endpoint of the Analytical Member
                if (amsk.GetCurve() != null)
                {
                    // Curve ends are converted the same way as the stored nodes, and each end
                    // takes the first node within 0.01 of it.
                    var startPoint = new XYZ(amsk.GetCurve().GetEndPoint(0).X * unit_conv, amsk.GetCurve().GetEndPoint(0).Y * unit_conv, amsk.GetCurve().GetEndPoint(0).Z * unit_conv);
                    var startPointNode = nodes.Where(n => startPoint.DistanceTo(new XYZ(n.X, n.Y, n.Z)) < 0.01).FirstOrDefault();

                    var endPoint = new XYZ(amsk.GetCurve().GetEndPoint(1).X * unit_conv, amsk.GetCurve().GetEndPoint(1).Y * unit_conv, amsk.GetCurve().GetEndPoint(1).Z * unit_conv);
                    var endPointNode = nodes.Where(n => endPoint.DistanceTo(new XYZ(n.X, n.Y, n.Z)) < 0.01).FirstOrDefault();

                    if (startPointNode != null && endPointNode != null)
                    {
                        var match = members.Where(m => m.NodeA == startPointNode.Index && m.NodeB == endPointNode.Index).FirstOrDefault();

                        if (match != null)
                        {
                            if (memberParamInt != 0)
                            {
                                //Exisiting index needs to be changed
                                var existingMember = members.Where(m => m.Index == memberParamInt).FirstOrDefault();

                                if (existingMember != null)
                                {
                                    if (!existingMember.Equals(match))
                                    {
                                        //Reindex Old Member
                                        existingMember.Index = members.Max(x => x.Index) + 1;
                                    }
                                }

                                //Update member index from Revit
                                match.Index = memberParamInt;
                            }

                            //Update Member fixity
                            match.FixityA = GetReleaseCode(fx1) + GetReleaseCode(fy1) + GetReleaseCode(fz1) + GetReleaseCode(mx1) + GetReleaseCode(my1) + GetReleaseCode(mz1);
                            // Example: a start release on My and Mz only gives FixityA "FFFFRR". A
                            // member with no release entries gets "FFFFFF" at both ends.
                            match.FixityB = GetReleaseCode(fx2) + GetReleaseCode(fy2) + GetReleaseCode(fz2) + GetReleaseCode(mx2) + GetReleaseCode(my2) + GetReleaseCode(mz2);

                            continue;
                        }
                        else
                        {
                            //Handle Reverse members
                            //If a match is not found between StartPoint & EndPoint, check for a match between EndPoint & StartPoint. 
                            //If a match is found in this step, then use StartingPoint from previous step as ending point and vice versa
                            match = members.Where(m => m.NodeB == startPointNode.Index && m.NodeA == endPointNode.Index).FirstOrDefault();

                            if (match != null)
                            {
                                //Member is reversed (B-A instead of A-B).

                                if (memberParamInt != 0)
                                {
                                    //Exisiting index needs to be changed
                                    var existingMember = members.Where(m => m.Index == memberParamInt).FirstOrDefault();

                                    // No Equals check is made here. When the match already holds
                                    // the number, it is first moved to max + 1 and then set back,
                                    // so its index ends unchanged.
                                    if (existingMember != null)
                                    {
                                        //Reindex Old Member
                                        existingMember.Index = members.Max(x => x.Index) + 1;
                                    }

                                    //Update member index from Revit
                                    match.Index = memberParamInt;
                                }

                                //Update Member fixity: the curve runs from node B to node A
                                match.FixityA = GetReleaseCode(fx2) + GetReleaseCode(fy2) + GetReleaseCode(fz2) + GetReleaseCode(mx2) + GetReleaseCode(my2) + GetReleaseCode(mz2);
                                match.FixityB = GetReleaseCode(fx1) + GetReleaseCode(fy1) + GetReleaseCode(fz1) + GetReleaseCode(mx1) + GetReleaseCode(my1) + GetReleaseCode(mz1);

                                continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A released degree of freedom maps to "R" and a fixed one to "F".
        /// </summary>
        private static string GetReleaseCode(bool relaseVal)
        {
            if (relaseVal == true)
            {
                return "R";
            }
            else
            {
                return "F";
            }
        }
    }
}
