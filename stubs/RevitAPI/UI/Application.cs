// Plain stand-in for Revit's UI API: the application objects handed to an add-in and its commands,
// and the interfaces an add-in implements.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class CategorySet : IEnumerable
    {
        /// <summary>
        /// Size is fixed at 0 and enumeration yields nothing in this stub, whereas Revit's
        /// CategorySet reports and enumerates the categories it holds.
        /// </summary>
        public int Size => 0;

        public IEnumerator GetEnumerator() => new List<object>().GetEnumerator();
    }

    public class UIControlledApplication
    {
        public UIControlledApplication(Application application)
        {
            Application = application;
            ControlledApplication = new ControlledApplication(application);
        }

        /// <summary>Stand-in only: the application behind it.</summary>
        public Application Application { get; }

        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (Application.RibbonTabs.ContainsKey(tabName))
                throw new ArgumentException("A tab with the name " + tabName + " already exists.");
            Application.RibbonTabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Application.RibbonTabs.TryGetValue(tabName, out List<RibbonPanel> panels))
                throw new ArgumentException("There is no tab with the name " + tabName + ".");
            RibbonPanel panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => new UIApplication(Application).GetRibbonPanels(tabName);
    }

    public class UIApplication : IDisposable
    {
        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        public UIDocument ActiveUIDocument => Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument);

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!Application.RibbonTabs.TryGetValue(tabName, out List<RibbonPanel> panels))
                throw new ArgumentException("There is no tab with the name " + tabName + ".");
            return new List<RibbonPanel>(panels);
        }

        public UIDocument OpenAndActivateDocument(string path)
        {
            Document document = Application.OpenDocumentFile(path);
            Application.ActiveDocument = document;
            return new UIDocument(document);
        }

        public void Dispose()
        {
        }
    }

    public partial class UIDocument : IDisposable
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public Application Application => Document.Application;

        public Selection.Selection Selection => new Selection.Selection(Document);

        public void Dispose()
        {
        }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }

        public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
    }
}
