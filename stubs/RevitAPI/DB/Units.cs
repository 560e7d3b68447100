// Plain stand-in for Revit's API: a document's unit system and display units, and unit conversion
// with the real factors. Internal units are those of Revit: feet, kilograms and seconds.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum UnitSystem
    {
        Metric,
        Imperial
    }

    public enum DecimalSymbol
    {
        Dot,
        Comma
    }

    public enum DigitGroupingSymbol
    {
        Comma,
        Dot,
        Space,
        Apostrophe,
        Tick
    }

    public partial class Document
    {
        /// <summary>The unit system the document displays; saved with it.</summary>
        public UnitSystem DisplayUnitSystem { get; set; }

        public Units GetUnits() => new Units(DisplayUnitSystem);
    }

    public partial class Units
    {
        public Units(UnitSystem unitSystem)
        {
            UnitSystem = unitSystem;
        }

        internal UnitSystem UnitSystem { get; }

        /// <summary>
        /// These are fixed values here. Revit's Units gives the decimal and digit grouping symbols
        /// set for the document.
        /// </summary>
        public DecimalSymbol DecimalSymbol => DecimalSymbol.Dot;

        public DigitGroupingSymbol DigitGroupingSymbol => DigitGroupingSymbol.Comma;
    }

    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        internal ForgeTypeId(string typeId, double perInternalUnit)
        {
            TypeId = typeId;
            PerInternalUnit = perInternalUnit;
        }

        public string TypeId { get; }

        /// <summary>Stand-in only: how many of this unit one internal unit makes.</summary>
        internal double PerInternalUnit { get; }

        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;

        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);

        public override int GetHashCode() => TypeId.GetHashCode();

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    /// <summary>
    /// Units by name. One internal force unit is 0.3048 N (kg·ft/s²).
    /// </summary>
    public static partial class UnitTypeId
    {
        private const double Foot = 0.3048;
        private const double Newton = 0.3048;
        private const double PoundForce = 4.4482216152605;

        public static ForgeTypeId Feet { get; } = new ForgeTypeId("feet", 1);
        public static ForgeTypeId Inches { get; } = new ForgeTypeId("inches", 12);
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("meters", Foot);
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("millimeters", Foot * 1000);
        public static ForgeTypeId SquareMillimeters { get; } = new ForgeTypeId("squareMillimeters", Math.Pow(Foot * 1000, 2));
        public static ForgeTypeId SquareInches { get; } = new ForgeTypeId("squareInches", 144);
        public static ForgeTypeId MillimetersToTheFourthPower { get; } = new ForgeTypeId("millimetersToTheFourthPower", Math.Pow(Foot * 1000, 4));
        public static ForgeTypeId InchesToTheFourthPower { get; } = new ForgeTypeId("inchesToTheFourthPower", Math.Pow(12, 4));
        public static ForgeTypeId Kilonewtons { get; } = new ForgeTypeId("kilonewtons", Newton / 1000);
        public static ForgeTypeId Kips { get; } = new ForgeTypeId("kips", Newton / PoundForce / 1000);
        public static ForgeTypeId KilonewtonsPerMeter { get; } = new ForgeTypeId("kilonewtonsPerMeter", Newton / Foot / 1000);
        public static ForgeTypeId KipsPerFoot { get; } = new ForgeTypeId("kipsPerFoot", Newton / PoundForce / 1000);
        public static ForgeTypeId KilonewtonMeters { get; } = new ForgeTypeId("kilonewtonMeters", Newton * Foot / 1000);
        public static ForgeTypeId KipFeet { get; } = new ForgeTypeId("kipFeet", Newton / PoundForce / 1000);
        public static ForgeTypeId Megapascals { get; } = new ForgeTypeId("megapascals", Newton / Foot / Foot / 1e6);
        public static ForgeTypeId NewtonsPerSquareMillimeter { get; } = new ForgeTypeId("newtonsPerSquareMillimeter", Newton / Foot / Foot / 1e6);
        public static ForgeTypeId KipsPerSquareFoot { get; } = new ForgeTypeId("kipsPerSquareFoot", Newton / PoundForce / 1000);
        public static ForgeTypeId KipsPerSquareInch { get; } = new ForgeTypeId("kipsPerSquareInch", Newton / PoundForce / 1000 / 144);
        public static ForgeTypeId KilonewtonsPerCubicMeter { get; } = new ForgeTypeId("kilonewtonsPerCubicMeter", Newton / Math.Pow(Foot, 3) / 1000);
        public static ForgeTypeId PoundsForcePerCubicFoot { get; } = new ForgeTypeId("poundsForcePerCubicFoot", Newton / PoundForce);
        public static ForgeTypeId KilogramsPerCubicMeter { get; } = new ForgeTypeId("kilogramsPerCubicMeter", 1 / Math.Pow(Foot, 3));
        public static ForgeTypeId PoundsMassPerCubicFoot { get; } = new ForgeTypeId("poundsMassPerCubicFoot", 1 / 0.45359237);
    }

    public static partial class SpecTypeId
    {
        public static ForgeTypeId MassDensity { get; } = new ForgeTypeId("massDensity", 1);
    }

    public static partial class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * unitTypeId.PerInternalUnit;

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / unitTypeId.PerInternalUnit;
    }

    public static partial class UnitFormatUtils
    {
        /// <summary>Formats a mass density (internal kg/ft³) in the display unit of the units' system, with its symbol.</summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing)
        {
            // specTypeId is ignored, and every value is formatted as a mass density rounded to at
            // most two decimals. Revit formats by the spec given, with the document's display unit
            // and accuracy for it.
            bool metric = units.UnitSystem == UnitSystem.Metric;
            ForgeTypeId unit = metric ? UnitTypeId.KilogramsPerCubicMeter : UnitTypeId.PoundsMassPerCubicFoot;
            string number = UnitUtils.ConvertFromInternalUnits(value, unit).ToString("0.##", CultureInfo.InvariantCulture);
            return forEditing ? number : number + (metric ? " kg/m³" : " lb/ft³");
        }
    }
}
