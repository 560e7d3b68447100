// The host example: a plain stand-in for Revit itself. It does Revit's part for an add-in and no
// more: reads the add-in manifest, loads the assembly, calls OnStartup, opens documents and runs
// the commands that the ribbon buttons name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public class Host
    {
        private readonly Dictionary<string, int> shownTextNotes = new Dictionary<string, int>();

        public Host(string manifestPath)
        {
            XElement addIn = XDocument.Load(manifestPath).Root.Elements("AddIn").First(a => (string)a.Attribute("Type") == "Application");
            AssemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), (string)addIn.Element("Assembly"));
            AddInAssembly = Assembly.LoadFrom(AssemblyPath);
            AddIn = (IExternalApplication)Activator.CreateInstance(AddInAssembly.GetType((string)addIn.Element("FullClassName"), true), true);
            Application = new Application();
            UIControlledApplication = new UIControlledApplication(Application);
            UIApplication = new UIApplication(Application);
        }

        public string AssemblyPath { get; }
        public Assembly AddInAssembly { get; }
        public IExternalApplication AddIn { get; }
        public Application Application { get; }
        public UIControlledApplication UIControlledApplication { get; }
        public UIApplication UIApplication { get; }

        public Result Start() => AddIn.OnStartup(UIControlledApplication);

        public Result Stop() => AddIn.OnShutdown(UIControlledApplication);

        public Document Open(string path) => UIApplication.OpenAndActivateDocument(path).Document;

        /// <summary>Every push button on the ribbon, those in pulldowns included, in ribbon order.</summary>
        public IEnumerable<PushButton> Buttons => Ribbon().Select(entry => entry.Button);

        /// <summary>The add-in's command classes that no ribbon button names, as Revit's add-in manager lists them.</summary>
        public IEnumerable<string> UnplacedCommands => AddInAssembly.GetTypes()
            .Where(t => typeof(IExternalCommand).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => t.FullName).Except(Buttons.Select(b => b.ClassName)).OrderBy(n => n);

        /// <summary>Every push button with its path ("Item" or "Pulldown/Item") and whether it can be clicked.</summary>
        public IEnumerable<(string Path, PushButton Button, bool Enabled)> Ribbon()
        {
            foreach (RibbonItem item in Application.RibbonTabs.Values.SelectMany(panels => panels).SelectMany(panel => panel.GetItems()))
            {
                if (item is PulldownButton pulldown)
                {
                    foreach (PushButton button in pulldown.GetItems())
                        yield return (pulldown.ItemText + "/" + button.ItemText, button, pulldown.Enabled && button.Enabled);
                }
                else
                    yield return (item.ItemText, (PushButton)item, item.Enabled);
            }
        }

        public Result Click(PushButton button) => Run(button.AssemblyName, button.ClassName, button.AvailabilityClassName);

        /// <summary>Clicks a button by its text or "Pulldown/Item" path, as a user can: only while it is enabled.</summary>
        public Result Click(string text)
        {
            var entry = Ribbon().First(e => e.Path == text || e.Button.ItemText == text);
            if (!entry.Enabled)
                throw new InvalidOperationException(text + " is disabled.");
            return Click(entry.Button);
        }

        /// <summary>Creates the command class from its assembly, checks its availability and calls Execute.</summary>
        public Result Run(string assemblyPath, string className, string availabilityClassName = null, ElementSet elements = null)
        {
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            bool available = availabilityClassName == null
                ? UIApplication.ActiveUIDocument != null
                : ((IExternalCommandAvailability)Activator.CreateInstance(assembly.GetType(availabilityClassName, true), true)).IsCommandAvailable(UIApplication, new CategorySet());
            if (!available)
                throw new InvalidOperationException(className + " is not available now: open a document first.");
            IExternalCommand command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(className, true), true);
            string message = "";
            Result result = command.Execute(new ExternalCommandData(UIApplication), ref message, elements ?? new ElementSet());
            LastMessage = message;
            return result;
        }

        public string LastMessage { get; private set; }

        /// <summary>A short listing of the active document, since the stand-in draws no model: element counts, new text notes and the values each view's analysis display shows.</summary>
        public string Listing()
        {
            Document document = UIApplication.ActiveUIDocument?.Document;
            if (document == null)
                return "No document is open.";
            StringBuilder text = new StringBuilder("Document " + document.Title + " (" + document.PathName + ")" + Environment.NewLine);
            foreach (var group in new FilteredElementCollector(document).GroupBy(e => e.GetType().Name).OrderBy(g => g.Key))
                text.AppendLine("  " + group.Key + ": " + group.Count());
            List<TextNote> notes = new FilteredElementCollector(document).OfClass(typeof(TextNote)).Cast<TextNote>().ToList();
            shownTextNotes.TryGetValue(document.PathName, out int shown);
            foreach (TextNote note in notes.Where(n => n.Id.IntegerValue > shown))
                text.AppendLine("  new text note \"" + note.Text + "\" at " + note.Coord);
            if (notes.Count > 0)
                shownTextNotes[document.PathName] = notes.Max(n => n.Id.IntegerValue);
            foreach (View view in new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>())
            {
                foreach (var field in SpatialFieldManager.GetSpatialFieldManager(view)?.ShownValues() ?? Enumerable.Empty<(string, XYZ, IList<double>)>())
                    text.AppendLine("  view " + view.Name + ": " + field.Result + " " + string.Join(", ", field.Values) + " at " + field.Point);
            }
            return text.ToString();
        }
    }
}
