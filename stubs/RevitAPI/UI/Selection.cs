// Plain stand-in for Revit's UI API: picking elements. No view can be clicked here, so picking
// offers every element of the document that the selection filter allows, as if the user picked them.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing,
        Element
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            return new FilteredElementCollector(document).WhereElementIsNotElementType()
                .Where(selectionFilter.AllowElement).Select(e => new Reference(e)).ToList();
        }
    }
}
