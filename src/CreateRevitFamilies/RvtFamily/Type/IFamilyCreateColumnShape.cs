using CreateRevitFamilies.Models;

namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Draws one column section shape into the family document of a FamilyCreationModel and saves
    /// the family next to the project.
    /// </summary>
    public interface IFamilyCreateColumnShape
    {
        Autodesk.Revit.UI.Result Execute(FamilyCreationModel familyCreationModel);
    }
}
