/*
 * Turns a shape name into the matching column-shape family creator, handing the unit system and
 * family name straight to its constructor. Callers reach the factory through one shared instance
 * that is created on first use.
 */
using CreateRevitFamilies.RvtFamily.Type;
using System;

namespace NorteTec.RvtFamily
{
    public class ShapeCreatorFactory
    {
        private static ShapeCreatorFactory _Instance;
        /// <summary>
        /// The instance is built on the first read and reused after that. The private constructor
        /// means this property is the only way to get a factory.
        /// </summary>
        public static ShapeCreatorFactory Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new ShapeCreatorFactory();

                return _Instance;
            }
        }

        private ShapeCreatorFactory()
        {

        }

        public IFamilyCreateColumnShape GetShapeCreatorInstance(string shapeName, string unit_system, string family_name)
        {
            // Names match exactly and are case-sensitive. For example, "IBeam" does not match
            // "ibeam" and falls through to the exception.
            switch (shapeName)
            {
                case "ibeam":
                    return new FamilyCreateColumnIShape(unit_system, family_name);
                case "lbeam":
                    return new FamilyCreateColumnLShape(unit_system, family_name);
                case "tbeam":
                    return new FamilyCreateColumnTShape(unit_system, family_name);
                case "channel":
                    return new FamilyCreateColumnCShape(unit_system, family_name);
                case "hollow circle":
                    return new FamilyCreateColumnCHSShape(unit_system, family_name);
                case "hollow rectangle":
                    return new FamilyCreateColumnRHSShape(unit_system, family_name);
                case "rectangle":
                    return new FamilyCreateColumnRectShape(unit_system, family_name);
                // A null name or any unlisted name throws instead of returning null.
                default:
                    throw new Exception("This shape isn't supported yet. Please check inputs");
            }
        }
    }
}
