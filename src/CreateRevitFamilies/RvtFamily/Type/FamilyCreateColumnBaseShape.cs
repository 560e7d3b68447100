/*
 * Converts lengths to Revit's internal feet by unit-system string, and finds elements of a given
 * class by name in FamilyDoc.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace CreateRevitFamilies.RvtFamily.Type
{
    public class FamilyCreateColumnBaseShape
    {
        public string FamilyName { get; set; }
        public double ConversionFactor { set; get; } = 1.00;

        public string UnitSystem { get; set; } = "metric";


        public Document FamilyDoc { get; set; }


        /// <summary>
        /// A nonzero convFactor is stored and used; zero picks the factor from UnitSystem, so each
        /// call overwrites ConversionFactor. Example: 1000 under "metric" gives 1000 × 0.0032808… ≈
        /// 3.28.
        /// </summary>
        public double ConvertValue(double valueToBeConverted, double convFactor = 0)
        {
            if (convFactor != 0)
            {
                ConversionFactor = convFactor;
            }
            else
            {
                if (UnitSystem == "metric")
                {
                    // Equals 1/304.8, the divisor mmToFeet uses.
                    ConversionFactor = 0.0032808398950131233;
                }
                else
                {
                    ConversionFactor = 0.08333333333333333;
                }
            }

            return valueToBeConverted * ConversionFactor;
        }

        /// <summary>
        /// Any UnitSystem other than "metric" treats the input as inches.
        /// </summary>
        public double mmToFeet(double mmVal)
        {
            if (UnitSystem == "metric")
            {
                return (mmVal / 304.8);
            }
            else
            {
                return (mmVal / 12);
            }

        }

        public void CalculateConversionFactor(string unit_system)
        {
            if (unit_system == "metric")
            {
                ConversionFactor = 0.0032808398950131233;
            }
            else
            {
                ConversionFactor = 0.08333333333333333;
            }
        }


        public Element findElement(System.Type targetType, string targetName)
        {
            var elemTypes = new Autodesk.Revit.DB.ElementClassFilter(targetType);
            var elements = new Autodesk.Revit.DB.FilteredElementCollector(FamilyDoc);
            elements.WherePasses(elemTypes);
            // Dots are stripped from both names, so "1.5" matches "15".
            var matches = from Element element in elements where element.Name == targetName || element.Name.Replace(".", "") == targetName.Replace(".", "") select element;
            var matchList = matches.ToList();
            // With no match, indexing the empty list throws ArgumentOutOfRangeException; with
            // several, the collector's first wins.
            return matchList[0];
        }

    }
}
