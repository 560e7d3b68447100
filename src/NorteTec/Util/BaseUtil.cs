using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using NorteTec.Models;

namespace NorteTec.Util
{
    public class BaseUtil
    {
        /// <summary>
        /// The factor for one Revit internal unit in the named unit (a UnitTypeId property name)
        /// with direction "from", or for one named unit in internal units with "to".
        /// </summary>
        public static double GetConversionUnit(string unitTypeIdName, string direction)
        {
            var unit = (ForgeTypeId)typeof(UnitTypeId).GetProperty(unitTypeIdName).GetValue(null);
            return direction == "to" ? UnitUtils.ConvertToInternalUnits(1, unit) : UnitUtils.ConvertFromInternalUnits(1, unit);
        }

        public static double GetConversionUnit(UnitsEnum unit, string direction)
        {
            return GetConversionUnit(UnitTypeIdNames[unit], direction);
        }

        private static readonly Dictionary<UnitsEnum, string> UnitTypeIdNames = new Dictionary<UnitsEnum, string>
        {
            { UnitsEnum.METERS, "Meters" },
            { UnitsEnum.MILLIMETERS, "Millimeters" },
            { UnitsEnum.FEET, "Feet" },
            { UnitsEnum.INCHES, "Inches" },
            { UnitsEnum.KIPS, "Kips" },
            { UnitsEnum.KIPPERFEET, "KipsPerFoot" },
            { UnitsEnum.SQUAREMILLIMETERS, "SquareMillimeters" },
            { UnitsEnum.MILLIMETERSTOTHEFOURTHPOWER, "MillimetersToTheFourthPower" },
            { UnitsEnum.KILONEWTONSPERCUBICMETER, "KilonewtonsPerCubicMeter" },
            { UnitsEnum.NEWTONSPERSQUAREMILLIMETER, "NewtonsPerSquareMillimeter" }
        };

        /// <summary>
        /// The analytical element associated with a physical element, or null.
        /// </summary>
        public static AnalyticalElement GetAnalyticalModel(Document doc, Element element)
        {
            var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            return doc.GetElement(manager.GetAssociatedElementId(element.Id)) as AnalyticalElement;
        }

        public static List<AnalyticalMember> GetAnalyticalMembers(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(AnalyticalMember)).Cast<AnalyticalMember>().ToList();
        }

        /// <summary>
        /// "column" for the listed members, "beam" for any other.
        /// </summary>
        public static string GetStructuralRole(int memberId, List<int> columnMembers)
        {
            return columnMembers.Contains(memberId) ? "column" : "beam";
        }
    }
}
