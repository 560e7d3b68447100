// Plain stand-in for Revit's API: a document keeps its elements in memory by id and is saved to its
// path as a plain JSON file, which Application.OpenDocumentFile reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document : IDisposable
    {
        internal static readonly JsonSerializerSettings FileSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented
        };

        private Dictionary<int, Element> elements = new Dictionary<int, Element>();
        private int nextId = 1;
        private string title;
        internal Transaction ActiveTransaction;

        internal Document(ApplicationServices.Application application, string title)
        {
            Application = application;
            this.title = title;
        }

        public ApplicationServices.Application Application { get; }

        public string PathName { get; private set; } = "";

        public string Title => PathName == "" ? title : Path.GetFileNameWithoutExtension(PathName);

        public bool IsFamilyDocument { get; internal set; }

        public bool IsModifiable => ActiveTransaction != null;

        internal IEnumerable<Element> Elements => elements.Values.OrderBy(e => e.Id.IntegerValue).ToList();

        public Element GetElement(ElementId id)
        {
            return id != null && elements.TryGetValue(id.IntegerValue, out Element element) ? element : null;
        }

        /// <summary>
        /// Only this element is removed and only its id is returned; Revit also deletes the
        /// elements that depend on it and returns their ids as well.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            AssertModifiable();
            if (!elements.Remove(id.IntegerValue))
                throw new ArgumentException("The element does not exist in the document.");
            return new List<ElementId> { id };
        }

        public void Save()
        {
            if (PathName == "")
                throw new InvalidOperationException("The document has never been saved; use SaveAs.");
            Write(PathName);
        }

        public void SaveAs(string path)
        {
            Write(path);
            PathName = path;
        }

        /// <summary>
        /// The saveModified flag is ignored and nothing is written to disk here, whereas Revit
        /// saves a modified document before closing when the flag is true.
        /// </summary>
        public bool Close(bool saveModified = true)
        {
            Application.Close(this);
            return true;
        }

        public void Dispose()
        {
        }

        internal T AddElement<T>(T element) where T : Element
        {
            AssertModifiable();
            element.Id = new ElementId(nextId++);
            element.Document = this;
            elements[element.Id.IntegerValue] = element;
            return element;
        }

        internal void AssertModifiable()
        {
            if (ActiveTransaction == null)
                throw new InvalidOperationException("Modification of the document is forbidden outside of a transaction.");
        }

        internal string Snapshot()
        {
            return JsonConvert.SerializeObject(new DocumentFile { IsFamilyDocument = IsFamilyDocument, DisplayUnitSystem = DisplayUnitSystem, Elements = Elements.ToList() }, FileSettings);
        }

        internal void Restore(string snapshot)
        {
            DocumentFile file = JsonConvert.DeserializeObject<DocumentFile>(snapshot, FileSettings);
            IsFamilyDocument = file.IsFamilyDocument;
            DisplayUnitSystem = file.DisplayUnitSystem;
            elements = new Dictionary<int, Element>();
            nextId = 1;
            foreach (Element element in file.Elements)
            {
                element.Document = this;
                elements[element.Id.IntegerValue] = element;
                nextId = Math.Max(nextId, element.Id.IntegerValue + 1);
            }
        }

        internal static Document Read(ApplicationServices.Application application, string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The file does not exist.", path);
            Document document = new Document(application, Path.GetFileNameWithoutExtension(path));
            document.Restore(File.ReadAllText(path));
            document.PathName = path;
            return document;
        }

        private void Write(string path)
        {
            File.WriteAllText(path, Snapshot());
        }

        private class DocumentFile
        {
            public bool IsFamilyDocument;
            public UnitSystem DisplayUnitSystem;
            public List<Element> Elements = new List<Element>();
        }
    }
}
