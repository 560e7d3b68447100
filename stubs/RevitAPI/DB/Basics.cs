// Plain stand-in for Revit's API: element sets, categories and text notes.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Some categories; an ElementSet's Insert returns false for an element it already holds, and a
    /// text note finds its type by id.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_AnalyticalMember = -2009633,
        OST_GenericModel = -2000151,
        OST_Levels = -2000240,
        OST_Materials = -2000700,
        OST_StructuralColumns = -2001330,
        OST_StructuralFraming = -2001320
    }

    public class ElementSet : IEnumerable
    {
        private readonly List<Element> elements = new List<Element>();

        public int Size => elements.Count;

        public bool IsEmpty => elements.Count == 0;

        public bool Insert(Element element)
        {
            if (elements.Contains(element))
                return false;
            elements.Add(element);
            return true;
        }

        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }

    public partial class TextNoteType : ElementType
    {
    }

    public partial class TextNote : Element
    {
        [JsonProperty]
        public string Text { get; internal set; }

        [JsonProperty]
        public XYZ Coord { get; internal set; }

        [JsonProperty]
        public ElementId OwnerViewId { get; internal set; }

        [JsonProperty]
        internal ElementId TypeId { get; set; }

        [JsonIgnore]
        public TextNoteType TextNoteType => Document.GetElement(TypeId) as TextNoteType;
    }
}
