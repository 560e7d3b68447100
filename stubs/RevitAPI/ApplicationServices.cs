// Plain stand-in for Revit's API: the application, its documents and the events the add-in listens
// to. It also keeps the ribbon tabs that the add-in builds, which the host shows.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application : IDisposable
    {
        private readonly List<Document> documents = new List<Document>();

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        /// <summary>Stand-in only: the ribbon tabs and their panels, in the order they were created.</summary>
        public Dictionary<string, List<RibbonPanel>> RibbonTabs { get; } = new Dictionary<string, List<RibbonPanel>>();

        /// <summary>Stand-in only: the document shown in the host's view, if any.</summary>
        public Document ActiveDocument { get; internal set; }

        public IList<Document> Documents => documents;

        public Document OpenDocumentFile(string path)
        {
            Document document = Document.Read(this, Path.GetFullPath(path));
            documents.Add(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
            return document;
        }

        /// <summary>Stand-in only: a new empty project document, as Revit's "New" gives.</summary>
        public Document NewProjectDocument(string title)
        {
            Document document = new Document(this, title);
            documents.Add(document);
            return document;
        }

        internal void Close(Document document)
        {
            documents.Remove(document);
            if (ActiveDocument == document)
                ActiveDocument = null;
        }

        public void Dispose()
        {
        }
    }

    public class ControlledApplication
    {
        private readonly Application application;

        public ControlledApplication(Application application)
        {
            this.application = application;
        }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
        {
            add => application.DocumentOpened += value;
            remove => application.DocumentOpened -= value;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Automatic,
        Manual,
        ReadOnly
    }

    public enum RegenerationOption
    {
        Automatic,
        Manual
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; }
    }
}
