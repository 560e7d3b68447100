/*
 * Holds the Revit application, a project document, a family document and the options (structural
 * type, section, unit system, template and family name) for family creation, with no logic of its
 * own.
 */
namespace CreateRevitFamilies.Models
{
    public class FamilyCreationModel
    {
        public Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }
        public Autodesk.Revit.DB.Document RevitDoc { get; set; }
        public Autodesk.Revit.DB.Document FamilyDoc { get; set; }
        public Autodesk.Revit.DB.Structure.StructuralType StructuralType { get; set; }
        /// <summary>
        /// Typed as object, so readers must cast it back to whatever type was stored.
        /// </summary>
        public object Section { get; set; }
        public string UnitSystem { get; set; }
        public string TemplateName { get; set; }
        public string FamilyName { get; set; }

    }
}
