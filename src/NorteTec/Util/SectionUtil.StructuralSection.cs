/*
 * Builds Revit structural section objects from JSON section data, picking a subtype by the first
 * polygon's shape name and filling its dimensions and section properties. Every number is read by
 * GetSectionValue, which yields 0 when the token is absent, and then scaled by GetConvertedValue.
 * That scaling uses a BaseUtil factor only when the unit system is metric; otherwise values pass
 * through unchanged.
 */
using Autodesk.Revit.DB.Structure.StructuralSections;
using Newtonsoft.Json.Linq;

namespace NorteTec.Util
{
	public partial class SectionUtil
	{
		/// <summary>
		/// The analytical section of an S3D section: its area, moments of inertia and torsion
		/// constant, its general shape from the first polygon's shape name, and the dimensions of
		/// I, rectangle and hollow circle shapes.
		/// </summary>
		public StructuralSection CreateStructuralSection(JToken section, string unit_system)
		{
			// A section with no aux, no polygons or an empty polygon array leaves polygon null,
			// which falls through to the default case.
			JToken polygon = section["aux"]?["polygons"]?[0];
			JToken dims = polygon?["dimensions"];
			// A missing dimension key reads as 0, and 0 times any factor stays 0, so the shape
			// gets a zero dimension rather than an error.
			double Dim(string key) => GetConvertedValue("section_length", unit_system, GetSectionValue(dims?[key]?["value"]));
			StructuralSection ss;
			// Shape names match exactly and case-sensitively. Only ibeam, rectangle and hollow
			// circle receive dimensions; the other named shapes set only the general shape.
			switch (polygon?["shape"]?.ToString())
			{
				case "ibeam":
					ss = new StructuralSectionGeneralI { Width = Dim("TFw"), Height = Dim("h"), FlangeThickness = Dim("TFt"), WebThickness = Dim("Wt"), StructuralSectionGeneralShape = StructuralSectionGeneralShape.GeneralI };
					break;
				case "rectangle":
					ss = new StructuralSectionRectangularBar { Width = Dim("b"), Height = Dim("h"), StructuralSectionGeneralShape = StructuralSectionGeneralShape.GeneralF };
					break;
				case "hollow circle":
					ss = new StructuralSectionGeneralR { Diameter = Dim("D"), WallNominalThickness = Dim("t"), StructuralSectionGeneralShape = StructuralSectionGeneralShape.GeneralR };
					break;
				case "channel":
					ss = new StructuralSection { StructuralSectionGeneralShape = StructuralSectionGeneralShape.GeneralU };
					break;
				case "lbeam":
					ss = new StructuralSection { StructuralSectionGeneralShape = StructuralSectionGeneralShape.GeneralW };
					break;
				case "tbeam":
					ss = new StructuralSection { StructuralSectionGeneralShape = StructuralSectionGeneralShape.GeneralT };
					break;
				case "hollow rectangle":
					ss = new StructuralSection { StructuralSectionGeneralShape = StructuralSectionGeneralShape.GeneralH };
					break;
				default:
					ss = new StructuralSection();
					break;
			}
			// These run after the switch, so every branch, including default, gets area and
			// inertia values. Iz feeds the strong axis and Iy the weak axis.
			ss.SectionArea = GetConvertedValue("area", unit_system, GetSectionValue(section["area"]));
			ss.MomentOfInertiaStrongAxis = GetConvertedValue("moment_of_inertia", unit_system, GetSectionValue(section["Iz"]));
			ss.MomentOfInertiaWeakAxis = GetConvertedValue("moment_of_inertia", unit_system, GetSectionValue(section["Iy"]));
			ss.TorsionalMomentOfInertia = GetConvertedValue("moment_of_inertia", unit_system, GetSectionValue(section["J"]));
			ss.StructuralSectionShapeName = section["name"]?.ToString();
			return ss;
		}

		private double GetConvertedValue(string unit, string unit_system, double value)
		{
			double factor = 1.0;
			double result = value;

			// ToLower makes the check case-insensitive, so "Metric" also matches.
			if (unit_system.ToLower() == "metric")
			{
				if (unit == "section_length")
				{
					factor = BaseUtil.GetConversionUnit(Models.UnitsEnum.MILLIMETERS, "to");
				}
				else if (unit == "area")
				{
					factor = BaseUtil.GetConversionUnit(Models.UnitsEnum.SQUAREMILLIMETERS, "to");
				}
				else if (unit == "moment_of_inertia")
				{
					factor = BaseUtil.GetConversionUnit(Models.UnitsEnum.MILLIMETERSTOTHEFOURTHPOWER, "to");
				}

				// An unrecognised unit keeps factor at 1.0, so the value passes through unscaled.
				result = value * factor;
			}

			return result;
		}

		public double GetSectionValue(dynamic section_obj)
		{
			double result = 0.0;

			if (section_obj != null)
			{
				// Value is bound at runtime through dynamic and must convert to double.
				result = section_obj.Value;
			}

			return result;
		}
	}
}
