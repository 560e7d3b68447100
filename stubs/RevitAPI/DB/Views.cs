// Plain stand-in for Revit's API: views, graphic overrides and text notes. Nothing is drawn: the
// active view is the document's first view, an override is kept on the view, and a text note is an
// element at its point in its view, with a type from the document whose parameters style it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        public View ActiveView => Elements.OfType<View>().FirstOrDefault();
    }

    public partial class View
    {
        /// <summary>Stand-in only: the projection line colour overridden per element id.</summary>
        [JsonProperty]
        internal Dictionary<int, Color> ProjectionLineColors { get; set; } = new Dictionary<int, Color>();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            Document.AssertModifiable();
            ProjectionLineColors[elementId.IntegerValue] = overrideGraphicSettings.ProjectionLineColor;
        }
    }

    public class OverrideGraphicSettings : IDisposable
    {
        public Color ProjectionLineColor { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }

        public void Dispose()
        {
        }
    }

    public partial class TextNote
    {
        public static TextNote Create(Document document, ElementId viewId, XYZ position, double width, string text, TextNoteOptions options)
        {
            if (!(document.GetElement(viewId) is View))
                throw new ArgumentException("viewId is not a view of the document.");
            if (!(document.GetElement(options.TypeId) is TextNoteType))
                throw new ArgumentException("The options name no text note type of the document.");
            return document.AddElement(new TextNote { Text = text, Coord = position, OwnerViewId = viewId, TypeId = options.TypeId });
        }
    }

    public class TextNoteOptions : IDisposable
    {
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        public DB.View ActiveView => Document.ActiveView;

        /// <summary>Nothing is drawn, so there is nothing to refresh.</summary>
        public void RefreshActiveView()
        {
        }
    }
}
