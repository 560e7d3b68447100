namespace NorteTec.Util
{
	public partial class SectionUtil
	{
		private double GetConvertedValue(string unit, string unit_system, double value)
		{
			double num = 1.0;
			double num2 = value;

			// Only a unit system of "metric" (any letter case) is scaled; any other system returns
			// the value unchanged. A null unit_system throws here.
			if (unit_system.ToLower() == "metric")
			{
				if (unit == "section_length")
				{
					num = BaseUtil.GetConversionUnit(Models.UnitsEnum.MILLIMETERS, "to");
				}
				else if (unit == "area")
				{
					num = BaseUtil.GetConversionUnit(Models.UnitsEnum.SQUAREMILLIMETERS, "to");
				}
				else if (unit == "moment_of_inertia")
				{
					num = BaseUtil.GetConversionUnit(Models.UnitsEnum.MILLIMETERSTOTHEFOURTHPOWER, "to");
				}

				// An unrecognised unit keeps num at 1.0, so the value passes through unscaled.
				num2 = value * num;
			}

			return num2;
		}

		public double GetSectionValue(dynamic section_obj)
		{
			double result = 0.0;

			if (section_obj != null)
			{
				// Converted at run time; a Value that cannot become a double throws.
				result = section_obj.Value;
			}

			return result;
		}
	}
}
