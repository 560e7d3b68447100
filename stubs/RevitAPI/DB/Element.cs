// Plain stand-in for Revit's API: the element base class and element types. An element belongs to
// one document; changing it needs a started transaction there.
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private string name;

        [JsonProperty(Order = -2)]
        public ElementId Id { get; internal set; }

        [JsonIgnore]
        public Document Document { get; internal set; }

        [JsonProperty(Order = -1)]
        public virtual string Name
        {
            get => name;
            set
            {
                Document?.AssertModifiable();
                name = value;
            }
        }
    }

    public class ElementType : Element
    {
        /// <summary>A copy of the type under a new name, with parameter values of its own.</summary>
        public ElementType Duplicate(string name)
        {
            ElementType copy = (ElementType)MemberwiseClone();
            copy.Name = name;
            copy.Parameters = Parameters?.ToDictionary(p => p.Key, p => p.Value.Copy());
            return Document.AddElement(copy);
        }
    }
}
