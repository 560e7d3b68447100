using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Newtonsoft.Json;
using SkyCivAPI.Models;
using Material = SkyCivAPI.Models.Material;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace NorteTec.Util
{

    /// <summary>
    /// Utility class to extract section utilities from Revit
    /// </summary>
    public partial class SectionUtil
    {
        /// <summary>
        /// Gets section properties from a Revit element
        /// </summary>
        /// <param name="element">Revit element</param>
        /// <param name="familyInstance">Revit element family instance</param>
        /// <param name="doc">Revit document</param>
        /// <param name="material">SkyCiv Material class</param>
        /// <returns>SectionProperties SkyCiv object</returns>
        public static SectionProperties GetSectionProperties(Element element, FamilyInstance familyInstance, Document doc, Material material, Dictionary<string, double> dimensions)
        {
            /* First we need the section for inertias */
            var structuralSection = familyInstance.Symbol.GetStructuralSection();
            double convert = 1.0;
            double convert_area = 1.0;
            double convert_inertia = 1.0;
            /* For area and inertias we need to convert from imperial to metric depending on the unit system */
            if (ElleTro.RevitCommandExport.unit_system == "METRIC")
            {
                convert = BaseUtil.GetConversionUnit("Millimeters", "from");
                convert_area = BaseUtil.GetConversionUnit("SquareMillimeters", "from");
                convert_inertia = BaseUtil.GetConversionUnit("MillimetersToTheFourthPower", "from");
            } else
            {
                convert = BaseUtil.GetConversionUnit("Inches", "from");
                convert_area = BaseUtil.GetConversionUnit("SquareInches", "from");
                convert_inertia = BaseUtil.GetConversionUnit("InchesToTheFourthPower", "from");
            }
            /*
             * First try setting values from revit family instance dimensions 
             * The problem is revit might have margins that are considered in the section 
             * It retrieves the full material, not just the section 
             */
            var h_param = doc.GetElement(element.GetTypeId()).LookupParameter("h");
            var b_param = doc.GetElement(element.GetTypeId()).LookupParameter("b");
            var depth = 0.0;
            var width = 0.0;
            //Parameter can't go null if asking for asvaluestring
            if (h_param != null && h_param.AsValueString() != null && h_param.AsValueString() != "")
            {
                // TryParse sets depth to 0 when the display string does not parse, so an
                // unparseable "h" behaves like a missing one and the fallbacks below take over.
                // Parsing uses the current culture.
                double.TryParse(h_param.AsValueString(), out depth);
            }
            if(b_param != null && b_param.AsValueString() != null && b_param.AsValueString() != "")
            {
                double.TryParse(b_param.AsValueString(), out width);
                /*
                 * There is a special case when parameters are in mm, because imperial conversion
                 * is done automatically with the call to conversion functions. We need to set
                 * a factor depending on this conversion to completely revert the effect.
                 */
                if (b_param.GetUnitTypeId() != null && b_param.GetUnitTypeId().Equals(UnitTypeId.Millimeters))
                {
                    // When the "b" parameter is stored in millimetres, the area and inertia
                    // factors are reset to 1 so no further conversion is applied to those values.
                    // Only the unit of "b" is checked; the unit of "h" is never looked at.
                    convert_area = 1;
                    convert_inertia = 1;
                }
            }
            // If the section only has width declared we set it as equal to the depth
            if(width != 0.0 && depth == 0.0)
            {
                // A section with only "b" declared is treated as square. For example, b = 400 and
                // no h gives depth = 400.
                depth = width;
            }
            /* If the values are not found through the built-in member properties 
             * Like width and height, try to find them in the dimensions that were
             * extracted from the instance name.
             */
            if (structuralSection != null)
            {
                Type type = structuralSection.GetType();
                // Reflection is used because Width and Height exist only on some StructuralSection
                // subclasses. Values found this way are rounded to 4 decimals and are not
                // multiplied by a length factor here.
                if (width == 0.0)
                {
                    PropertyInfo property = type.GetProperty("Width");
                    if (property != null)
                    {
                        var val = property.GetValue(structuralSection);
                        if (val.GetType() == typeof(double))
                        {
                            width = Math.Round((double)val, 4);
                        } else
                        {
                            width = Math.Round(double.Parse(val.ToString()), 4);
                        }
                    }

                }
                if (depth == 0.0)
                {
                    PropertyInfo property = type.GetProperty("Height");
                    if (property != null)
                    {
                        var val = property.GetValue(structuralSection);
                        if (val.GetType() == typeof(double))
                        {
                            depth = Math.Round((double)val, 4);
                        } else
                        {
                            depth = Math.Round(double.Parse(val.ToString()), 4);
                        }
                    }
                }
            }
            // The name-derived dimensions are used only when both values are still 0. TryGetValue
            // writes 0 for a missing key, so a dictionary without "depth" or "width" leaves that
            // value at 0. They are in millimetres or inches, so they are taken back to internal
            // units, which the factors below convert from.
            if (depth == 0.0 && width == 0.0)
            {
                dimensions.TryGetValue("depth", out depth);
                dimensions.TryGetValue("width", out width);
                depth /= convert;
                width /= convert;
            }

            var section = new SectionProperties();
            /* If it's a concrete section then we need to 
             * calculate all manually
             */
            if (material.Class != null && (material.Class.ToLower().Equals("concrete")
                || material.Class.ToLower().Equals("wood")))
            {
                // Concrete and wood fall back to solid-rectangle formulas when Revit reports 0 or
                // has no section. For example, width 300 and depth 500 give Iy = 300·500³/12 =
                // 3.125e9 and Iz = 500·300³/12 = 1.125e9.
                section.Iy = structuralSection != null && structuralSection.MomentOfInertiaStrongAxis != 0 ? structuralSection.MomentOfInertiaStrongAxis : (width * Math.Pow(depth, 3) / 12);
                section.Iz = structuralSection != null && structuralSection.MomentOfInertiaWeakAxis != 0 ? structuralSection.MomentOfInertiaWeakAxis : (depth * Math.Pow(width, 3) / 12);
                // When no torsional constant is available, J is taken as Iy + Iz, which is 4.25e9
                // in the 300×500 example.
                section.J = structuralSection != null && structuralSection.TorsionalMomentOfInertia != 0 ? structuralSection.TorsionalMomentOfInertia : section.Iy + section.Iz;
                // The area is multiplied by the area factor inside each branch. The inertias are
                // converted only once, after both branches, so they must not be scaled here as
                // well.
                section.Area = (structuralSection != null && structuralSection.SectionArea != 0 ? structuralSection.SectionArea : (depth * width)) * convert_area;
            }
            else
            {
                // Other materials rely only on Revit's section. Without one, every property stays
                // 0 rather than being estimated from width and depth.
                section.Iy = structuralSection == null ? 0 : structuralSection.MomentOfInertiaStrongAxis;
                section.Iz = structuralSection == null ? 0 : structuralSection.MomentOfInertiaWeakAxis;
                section.J = structuralSection == null ? 0 : structuralSection.TorsionalMomentOfInertia;
                section.Area = structuralSection == null ? 0 : structuralSection.SectionArea * convert_area;
            }
            // Inertia conversion runs last so it covers both the Revit values and the
            // hand-computed fallbacks.
            section.Iy = section.Iy * convert_inertia;
            section.Iz = section.Iz * convert_inertia;
            section.J = section.J * convert_inertia;
            /* In case the section has a predefined General shape, we can try to guess the shape 
             * through the general shape variable
             */
            if(structuralSection != null)
            {
                // The shape is set only when a Revit section exists; otherwise it keeps the
                // default of SectionProperties.
                section.shape = GetShape(structuralSection);
            }
            return section;
        }

        /// <summary>
        /// Gets the section id of a given member
        /// if any of its nodes is equal to the parameter
        /// i.e. when modelling several connected members
        /// and there's no information about the member section
        /// We can try to guess the member section through this method
        /// </summary>
        /// <param name="nodeA">Node A Id as an integer</param>
        /// <param name="nodeB">Node B Id as an integer</param>
        /// <param name="members">List of SkyCiv members</param>
        /// <returns>Integer of the member section</returns>
        public static int GetMemberSectionId(int nodeA, int nodeB, List<Member> members)
        {
            int val = -1;
            foreach (Member member in members)
            {
                // The first member that shares any node with the given pair wins, whichever end it
                // is on, so the result depends on list order. The method returns -1 when no member
                // touches either node or the list is empty.
                if (member.NodeA == nodeA || member.NodeB == nodeB || member.NodeB == nodeA || member.NodeA == nodeB)
                {
                    val = member.SectionId;
                    break;
                }
            }
            return val;
        }

        /// <summary>
        /// Gets the revit section shape to try to guess 
        /// the SkyCiv shape of the member for structural analysis
        /// </summary>
        /// <param name="structuralSection">Revit StructuralSection</param>
        /// <returns>String of the SkyCiv shape</returns>
        public static string GetShape(StructuralSection structuralSection)
        {
            string shape = "NotDefined";
            Dictionary<string, string> predefinedShapesDic = new Dictionary<string, string>();
            predefinedShapesDic.Add("GeneralI", "ibeam");
            predefinedShapesDic.Add("GeneralC", "lipped channel");
            predefinedShapesDic.Add("GeneralU", "channel");
            predefinedShapesDic.Add("GeneralLA", "lipped angle");
            predefinedShapesDic.Add("GeneralW", "angle");
            predefinedShapesDic.Add("GeneralT", "tbeam");
            predefinedShapesDic.Add("GeneralH", "hollow rectangle");
            predefinedShapesDic.Add("GeneralS", "circle");
            predefinedShapesDic.Add("GeneralR", "hollow circle");
            predefinedShapesDic.Add("GeneralF", "rectangle");
            predefinedShapesDic.Add("GeneralCEx", "lipped channel");
            predefinedShapesDic.Add("GeneralLZ", "zsection");
            
            if (structuralSection != null)
            {
                /*
                 * Check if there is a general shape
                 * if that is the case
                 * get it from the dictionary
                 * if that's not the case
                 * try to guess the shape through
                 * additional attributes
                 */ 
                var shapeCode = structuralSection.StructuralSectionGeneralShape.ToString();
                // Name-based guessing is used only when the general shape is NotDefined. The
                // checks run in order and the first substring match decides; a name matching none
                // of them returns "NotDefined".
                if (shapeCode != null && "NotDefined".Equals(shapeCode)){
                    shapeCode = structuralSection.StructuralSectionShape.ToString();
                    var shapeName = structuralSection.StructuralSectionShapeName.ToString();
                    if (shapeName != null && shapeName.Contains("I-shape"))
                    {
                        shape = "ibeam";
                    }
                    else if (shapeName != null && shapeName.Contains("C-channel"))
                    {
                        shape = "channel";
                    }
                    else if (shapeName != null && shapeName.Contains("Angle"))
                    {
                        shape = "angle";
                    }
                    else if (shapeName != null && shapeName.Contains("I-split"))
                    {
                        shape = "tbeam";
                    }
                    else if (shapeName != null && shapeName.Contains("Structural Tees"))
                    {
                        shape = "tbeam";
                    }
                }
                else
                {
                    // TryGetValue sets shape to null when the code is not a key in the dictionary,
                    // so callers can receive null as well as "NotDefined".
                    predefinedShapesDic.TryGetValue(shapeCode, out shape);
                }
            }
            return shape;
        }

        /// <summary>
        /// Retrieve the dimensions of a rectangular section from its name
        /// by splitting the name on the letter x.
        /// If the name holds fewer than two dimensions, they are read from the
        /// Revit structural section instead.
        /// </summary>
        /// <param name="fi">Revit family instance</param>
        /// <returns>A dictionary with keys depth and width, or diameter and thickness</returns>
        public static Dictionary<string, double> GetDimensions(FamilyInstance fi)
        {
            double section_unit_factor;
            double section_area_unit_factor;
            double inertia_unit_factor;
            if (ElleTro.RevitCommandExport.unit_system == "METRIC")
            {
                section_unit_factor = BaseUtil.GetConversionUnit("Millimeters", "from");
                section_area_unit_factor = BaseUtil.GetConversionUnit("SquareMillimeters", "from");
                inertia_unit_factor = BaseUtil.GetConversionUnit("MillimetersToTheFourthPower", "from");
            } else
            {
                section_unit_factor = BaseUtil.GetConversionUnit("Inches", "from");
                section_area_unit_factor = BaseUtil.GetConversionUnit("SquareInches", "from");
                inertia_unit_factor = BaseUtil.GetConversionUnit("InchesToTheFourthPower", "from");
            }
            var structural_sec = fi.Symbol.GetStructuralSection();
            // Foot and inch marks are replaced with letters before the name is split into numbers.
            string true_name = fi.Name.Replace("'", "ft").Replace("\"", "in");
            Dictionary<string, double> dims = new Dictionary<string, double>();
            var dim_arr = SplitDimensions(true_name);

            // With fewer than two numbers in the name, the dimensions come from the Revit section.
            // A GeneralR section yields "diameter" and "thickness"; any other shape yields "depth"
            // and "width".
            if (dim_arr.Count() < 2)
            {
                if (structural_sec != null)
                {
                    Type type = structural_sec.GetType();
                    if (structural_sec.StructuralSectionGeneralShape.ToString().Equals("GeneralR"))
                    {
                        PropertyInfo property = type.GetProperty("Diameter");
                        if (property != null)
                        {
                            double prop;
                            var val = property.GetValue(structural_sec);
                            if (val.GetType() == typeof(double))
                            {
                                // Values are converted to the chosen unit system first and then
                                // rounded to 4 decimals.
                                prop = Math.Round((double)val * section_unit_factor, 4);
                            } else
                            {
                                //If the revit model is too small, could lead to a parsing error about scientific e notation
                                prop = Math.Round(double.Parse(val.ToString(), CultureInfo.InvariantCulture) * section_unit_factor, 4);
                            }
                            dims.Add("diameter", prop);
                        }
                        property = type.GetProperty("WallNominalThickness");
                        if (property != null)
                        {
                            double prop;
                            var val = property.GetValue(structural_sec);
                            if (val.GetType() == typeof(double))
                            {
                                prop = Math.Round((double)val * section_unit_factor, 4);
                            }
                            else
                            {
                                //If the revit model is too small, could lead to a parsing error about scientific e notation
                                prop = Math.Round(double.Parse(val.ToString(), CultureInfo.InvariantCulture) * section_unit_factor, 4);
                            }
                            dims.Add("thickness", prop);
                        }

                    }
                    else
                    {
                        PropertyInfo property = type.GetProperty("Height");
                        if (property != null)
                        {
                            double prop;
                            var val = property.GetValue(structural_sec);
                            if (val.GetType() == typeof(double))
                            {
                                prop = Math.Round((double)val * section_unit_factor, 4);
                            }
                            else
                            {
                                //If the revit model is too small, could lead to a parsing error about scientific e notation
                                prop = Math.Round(double.Parse(val.ToString(), CultureInfo.InvariantCulture) * section_unit_factor, 4);
                            }
                            dims.Add("depth", prop);
                        }
                        property = type.GetProperty("Width");
                        if (property != null)
                        {
                            double prop;
                            var val = property.GetValue(structural_sec);
                            if (val.GetType() == typeof(double))
                            {
                                prop = Math.Round((double)val * section_unit_factor, 4);
                            }
                            else
                            {
                                //If the revit model is too small, could lead to a parsing error about scientific e notation
                                prop = Math.Round(double.Parse(val.ToString(), CultureInfo.InvariantCulture) * section_unit_factor, 4);
                            }
                            dims.Add("width", prop);
                        }

                    }
                }
            }
            else
            {
                if(dim_arr != null || dim_arr.ElementAt(0) != null)
                {
                    // The first number in the name is stored as width and the second as depth; any
                    // further numbers are ignored. For example, "300x500" gives width 300 and
                    // depth 500.
                    dims.Add("width", dim_arr.ElementAt(0));
                }
                dims.Add("depth", dim_arr.ElementAt(1));
            }
            return dims;
        }

        /// <summary>
        /// The shape of a structural section and its dimensions under the names the shape uses
        /// (ibeam: h, TFw, TFt, BFw, BFt, Wt; rectangle: b, h; circles: D, t; else depth and width),
        /// in millimetres or inches.
        /// </summary>
        public static DimensionInfo GetSectionWiseDims(FamilyInstance fi, StructuralSection ss, SectionProperties props)
        {
            double unit_factor = BaseUtil.GetConversionUnit(ElleTro.RevitCommandExport.unit_system == "METRIC" ? "Millimeters" : "Inches", "from");
            Type type = ss.GetType();
            string shape = GetShape(ss);
            var names = new Dictionary<string, string> { { "depth", "Height" }, { "width", "Width" } };
            if (shape == "ibeam")
            {
                names = new Dictionary<string, string> { { "h", "Height" }, { "TFw", "Width" }, { "TFt", "FlangeThickness" }, { "BFw", "Width" }, { "BFt", "FlangeThickness" }, { "Wt", "WebThickness" } };
            }
            else if (shape == "rectangle")
            {
                names = new Dictionary<string, string> { { "b", "Width" }, { "h", "Height" } };
            }
            else if (shape == "circle" || shape == "hollow circle")
            {
                names = new Dictionary<string, string> { { "D", "Diameter" }, { "t", "WallNominalThickness" } };
            }
            return new DimensionInfo
            {
                Shape = shape,
                DimsDict = names.ToDictionary(n => n.Key, n => GetPropertyValue(ss, type, n.Value, unit_factor))
            };
        }

        private static List<double> SplitDimensions(string true_name)
        {
            // A name containing ø returns no numbers, so circular sections always take the
            // Revit-section path in GetDimensions.
            if (true_name.Contains("ø"))
            {
                return new List<double>();
            }

            // Splitting uses a lowercase x only, so names written with an uppercase X come back as
            // a single segment.
            string[] dim_split = Regex.Split(true_name, "x"); //Spliting by x, we could have a pipe ø, three columns maybe
            List<double> dim_arr = new List<double>();
            foreach (string dim in dim_split)
            {
                double parsedVal = 0;
                // Within a segment, every space-separated token that parses as a number is added
                // to the running total.
                if (dim.Contains(" "))
                {
                    string[] val_split = Regex.Split(dim, " ");
                    foreach (string v in val_split)
                    {
                        double parsedVal_temp;
                        bool is_val = double.TryParse(v, out parsedVal_temp) || Regex.IsMatch(v, @"^\d+/\d+$");
                        if (is_val)
                        {
                            if (v.Contains("/"))
                            {
                                string[] f = Regex.Split(v, "/");
                                parsedVal += double.Parse(f[0], CultureInfo.InvariantCulture) / double.Parse(f[1]);
                            }
                            else
                            {
                                parsedVal += double.Parse(v, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
                else
                {
                    double.TryParse(dim, out parsedVal);
                }
                // Segments that parse to 0 or not at all are dropped, so the list count reflects
                // only the numbers actually found in the name.
                if (parsedVal == 0) continue;
                dim_arr.Add(parsedVal);
            }
            return dim_arr;
        }

        /*
         * Uses reflection to determine type and get value from section property 
         */
        public static double GetPropertyValue(StructuralSection ss, Type type, string property, double unit_factor)
        {
            // The method returns 0 when the property does not exist on the section's runtime type,
            // or when its value is neither a double nor a string.
            double prop_value = 0.0;
            PropertyInfo pi_prop = type.GetProperty(property);
            if (pi_prop != null)
            {
                object prop = pi_prop.GetValue(ss);
                if (prop.GetType() == typeof(double))
                {
                    prop_value = (double)pi_prop.GetValue(ss);
                    prop_value = Math.Round(prop_value * unit_factor, 4);
                }
                if (prop.GetType() == typeof(string))
                {
                    var value = pi_prop.GetValue(ss).ToString();
                    // String values are parsed with en-US rules so a dot decimal separator is read
                    // the same way on any machine culture.
                    prop_value = Math.Round(double.Parse(value, CultureInfo.GetCultureInfo("en-US")) * unit_factor, 4);
                }
            }
            return prop_value;
        }

        /*
         * Get family sections parameters and its value
         * Will be helpful to manually compute sections
         */
        private static string FamilyParamValueString(FamilyType t, FamilyParameter fp, Document doc)
        {
            // The formatted display string is kept as the result for storage types not listed
            // below. The listed types replace it with the raw value plus a type tag.
            string theValue = t.AsValueString(fp);
            switch (fp.StorageType)
            {
                case StorageType.Double:
                    theValue = ((double)t.AsDouble(fp)).ToString() + " (double)";
                    break;
                case StorageType.ElementId:
                    ElementId id = t.AsElementId(fp);
                    Element elem = doc.GetElement(id);
                    // Element ids are reported by their integer value only.
                    theValue = id.IntegerValue + " ()";
                    break;
                case StorageType.Integer:
                    theValue = t.AsInteger(fp) + " (int)";
                    break;
                case StorageType.String:
                    theValue = "'" + t.AsString(fp) + "' (string)";
                    break;
            }

            return theValue;
        }

    }
}
