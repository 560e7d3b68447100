// Plain stand-in for Revit's ribbon classes: they keep what the add-in gives them so that a host can
// show the buttons and run their commands.
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType
    {
        Url,
        ContextId,
        ChmFile,
        HelpTopicUrl
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; }

        public string HelpPath { get; }
    }

    public abstract class RibbonItemData
    {
        private ContextualHelp contextualHelp;

        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }

        public string Text { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        public void SetContextualHelp(ContextualHelp help) => contextualHelp = help;

        public ContextualHelp GetContextualHelp() => contextualHelp;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text)
        {
        }

        public ImageSource LargeImage { get; set; }

        public ImageSource Image { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public abstract class RibbonItem
    {
        private ContextualHelp contextualHelp;

        protected RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            contextualHelp = data.GetContextualHelp();
        }

        public string Name { get; }

        public string ItemText { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        public void SetContextualHelp(ContextualHelp help) => contextualHelp = help;

        public ContextualHelp GetContextualHelp() => contextualHelp;
    }

    public abstract class RibbonButton : RibbonItem
    {
        protected RibbonButton(ButtonData data) : base(data)
        {
            LargeImage = data.LargeImage;
            Image = data.Image;
        }

        public ImageSource LargeImage { get; set; }

        public ImageSource Image { get; set; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }

        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> buttons = new List<PushButton>();

        internal PulldownButton(PulldownButtonData data) : base(data)
        {
        }

        public PushButton AddPushButton(PushButtonData data)
        {
            PushButton button = new PushButton(data);
            buttons.Add(button);
            return button;
        }

        public IList<PushButton> GetItems() => new List<PushButton>(buttons);
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Title { get; set; }

        public bool Enabled { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData data)
        {
            // Any data that is not PulldownButtonData is cast to PushButtonData in this stub, so
            // other kinds throw InvalidCastException, and nothing rejects a second item with a
            // name already used in the panel; Revit's AddItem also takes split buttons, radio
            // groups, combo boxes and text boxes, and throws on a duplicate name.
            RibbonItem item = data is PulldownButtonData pulldown ? new PulldownButton(pulldown) : (RibbonItem)new PushButton((PushButtonData)data);
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => new List<RibbonItem>(items);
    }
}
