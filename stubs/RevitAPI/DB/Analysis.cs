// Plain stand-in for Revit's API: the analysis display of a view. A view's spatial field manager is
// an element that keeps, for each primitive, the points and the values at each point under the
// result it was last updated with; nothing is drawn, and the host lists the values instead.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB.Analysis
{
    public partial class SpatialFieldManager : Element
    {
        /// <summary>
        /// The manager for a view is the document's manager whose ViewId matches, and creating a
        /// second one for the same view throws. Results are referred to by their position in
        /// ResultNames, and primitives by indexes counted up from NextPrimitive, which Clear leaves
        /// as it is. An update needs an existing primitive and result, and one value list per
        /// point, each NumberOfMeasurements long.
        /// </summary>
        [JsonProperty]
        internal ElementId ViewId { get; set; }

        [JsonProperty]
        internal int NumberOfMeasurements { get; set; }

        [JsonProperty]
        internal List<string> ResultNames { get; set; } = new List<string>();

        [JsonProperty]
        internal Dictionary<int, FieldPrimitive> Primitives { get; set; } = new Dictionary<int, FieldPrimitive>();

        [JsonProperty]
        internal int NextPrimitive { get; set; }

        public static SpatialFieldManager GetSpatialFieldManager(View view)
        {
            return new FilteredElementCollector(view.Document).OfClass(typeof(SpatialFieldManager)).Cast<SpatialFieldManager>().FirstOrDefault(m => m.ViewId == view.Id);
        }

        public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
        {
            if (GetSpatialFieldManager(view) != null)
                throw new ArgumentException("The view already has a spatial field manager.");
            return view.Document.AddElement(new SpatialFieldManager { ViewId = view.Id, NumberOfMeasurements = numberOfMeasurements });
        }

        public int RegisterResult(AnalysisResultSchema resultSchema)
        {
            Document.AssertModifiable();
            ResultNames.Add(resultSchema.Name);
            return ResultNames.Count - 1;
        }

        public int AddSpatialFieldPrimitive()
        {
            Document.AssertModifiable();
            Primitives[NextPrimitive] = new FieldPrimitive();
            return NextPrimitive++;
        }

        public void UpdateSpatialFieldPrimitive(int idx, FieldDomainPoints fieldDomainPoints, FieldValues fieldValues, int resultIndex)
        {
            Document.AssertModifiable();
            if (!Primitives.TryGetValue(idx, out FieldPrimitive primitive))
                throw new ArgumentException("There is no primitive " + idx + ".");
            if (resultIndex < 0 || resultIndex >= ResultNames.Count)
                throw new ArgumentException("There is no result " + resultIndex + ".");
            if (fieldDomainPoints.Points.Count != fieldValues.Values.Count || fieldValues.Values.Any(v => v.Count != NumberOfMeasurements))
                throw new ArgumentException("The values do not match the points and the number of measurements.");
            primitive.ResultIndex = resultIndex;
            primitive.Points = fieldDomainPoints.Points.ToList();
            primitive.Values = fieldValues.Values.ToList();
        }

        public void Clear()
        {
            Document.AssertModifiable();
            Primitives.Clear();
        }

        /// <summary>Stand-in only: every point shown, with its result's name and its values.</summary>
        public IEnumerable<(string Result, XYZ Point, IList<double> Values)> ShownValues()
        {
            // A primitive that was added but never updated has no points, so it is left out.
            return Primitives.Values.Where(p => p.Points != null)
                .SelectMany(p => p.Points.Select((point, i) => (ResultNames[p.ResultIndex], point, p.Values[i])));
        }

        internal class FieldPrimitive
        {
            public int ResultIndex;
            public List<XYZ> Points;
            public List<IList<double>> Values;
        }
    }

    public class AnalysisResultSchema
    {
        public AnalysisResultSchema(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }
    }

    public abstract class FieldDomainPoints
    {
        internal abstract IList<XYZ> Points { get; }
    }

    public class FieldDomainPointsByXYZ : FieldDomainPoints
    {
        private readonly List<XYZ> points;

        public FieldDomainPointsByXYZ(IList<XYZ> points)
        {
            this.points = points.ToList();
        }

        internal override IList<XYZ> Points => points;
    }

    public class ValueAtPoint
    {
        public ValueAtPoint(IList<double> values)
        {
            Values = values.ToList();
        }

        internal IList<double> Values { get; }
    }

    public class FieldValues
    {
        public FieldValues(IList<ValueAtPoint> valuesAtPoints)
        {
            Values = valuesAtPoints.Select(v => v.Values).ToList();
        }

        internal IList<IList<double>> Values { get; }
    }
}
