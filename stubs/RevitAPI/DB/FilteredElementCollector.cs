// Plain stand-in for Revit's API: element collectors that really filter the document's elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.Elements;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            elements = elements.Where(e => !(e is ElementType));
            return this;
        }

        /// <summary>
        /// Revit throws when no filter has been applied before extracting or iterating elements;
        /// this stub returns every element in that case.
        /// </summary>
        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();

        public IList<Element> ToElements() => elements.ToList();

        public Element FirstElement() => elements.FirstOrDefault();

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }
}
