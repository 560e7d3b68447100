using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using ElleTro.Extensions;
using ElleTro.Models;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using RevitHost;
using Xunit;

namespace ElleTro.Tests
{
    /// <summary>
    /// Data/Slab.rvt holds a 3D view, a text note type and a 4 m square floor whose top face is at
    /// 0. Data/Slab_analysis.json holds its analysed model: the plate 1,2,3,4 on that face meshed
    /// into four plates around the middle node 9, and two 3 m columns 10-1 and 11-2 under it; load
    /// case LC2 holds ten times the values of LC1.
    /// </summary>
    public class ResultsOnModelTests
    {
        private const double Foot = 0.3048;

        [Fact]
        public void Visual_PutsThePickedPlateResultOnTheFloorFaceInTheView()
        {
            Host host = OpenSlab(out Document doc);
            // A result entry without a name is no load case to pick.
            JObject file = JObject.Parse(File.ReadAllText(AnalysisResultsFile.GetPath(doc.PathName)));
            file["results"]["extra"] = new JObject();
            File.WriteAllText(AnalysisResultsFile.GetPath(doc.PathName), file.ToString());

            using (new DialogCloser(form => Pick(form, "Displacement Z", "LC2")))
                Assert.Equal(Result.Succeeded, host.Click("Analysis Results/Visual"));

            // One value at each of the nine nodes of the meshed top face; node 3 (4,4,0) is a
            // corner of plate 13 alone, whose LC2 displacement_z there is -10.
            var shown = SpatialFieldManager.GetSpatialFieldManager(doc.ActiveView).ShownValues().ToList();
            Assert.Equal(9, shown.Count);
            Assert.All(shown, s => Assert.Equal("Displacement Z - LC2", s.Result));
            Assert.All(shown, s => Assert.True(Math.Abs(s.Point.Z) < 1e-9 && s.Point.X > -1e-9 && s.Point.X < 4 / Foot + 1e-9 && s.Point.Y > -1e-9 && s.Point.Y < 4 / Foot + 1e-9, "off the face: " + s.Point));
            Assert.Equal(new[] { -10.0 }, shown.Single(s => s.Point.IsAlmostEqualTo(new XYZ(4, 4, 0) / Foot, 1e-6)).Values);
            Assert.Contains("view {3D}: Displacement Z - LC2 -10 at", host.Listing());
        }

        [Fact]
        public void Visibility_AddsAndRemovesNodeAndMemberLabels_AndSwapsThePlateOutlineForItsMesh()
        {
            Host host = OpenSlab(out Document doc);

            using (new DialogCloser(form => Tick(form, "Nodes", "Members", "Meshed Plates")))
                Assert.Equal(Result.Succeeded, host.Click("Analysis Results/Visibility of Elements(3D View)"));

            // Eleven nodes and two members; the mesh is one shape of the four meshed plates.
            List<TextNote> notes = new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>().ToList();
            Assert.Equal(Enumerable.Range(1, 11).Select(i => i.ToString()).Concat(new[] { "1", "2" }).OrderBy(t => t), notes.Select(n => n.Text).OrderBy(t => t));
            Assert.Contains(notes, n => n.Text == "9" && n.Coord.IsAlmostEqualTo(new XYZ(2, 2, 0) / Foot, 1e-9));
            Assert.All(notes, n => Assert.Equal(1, n.TextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD).AsInteger()));
            Assert.Equal(new[] { 4 }, Shapes(doc));

            // Applying the filters again while the mesh is shown keeps one mesh.
            for (int i = 0; i < 2; i++)
                using (new DialogCloser(form => Tick(form, "Nodes")))
                    Assert.Equal(Result.Succeeded, host.Click("Analysis Results/Visibility of Elements(3D View)"));
            Assert.Equal(new[] { 4 }, Shapes(doc));

            // The form opens with the stored choices ticked; unticking them all undoes them.
            using (new DialogCloser(form => Tick(form, "Nodes", "Members", "Meshed Plates")))
                Assert.Equal(Result.Succeeded, host.Click("Analysis Results/Visibility of Elements(3D View)"));

            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(TextNote)));
            Assert.Equal(new[] { 1 }, Shapes(doc));
        }

        [Fact]
        public void Skeleton_ShowsThePickedMemberResultAtTheMemberEndNodes()
        {
            Host host = OpenSlab(out Document doc);

            using (new DialogCloser(form => Pick(form, "Displacement Z", "LC2")))
                Assert.Equal(Result.Succeeded, host.Run(host.AssemblyPath, "NorteTec.Commands.SkeletonAnalysisVisualizationCommand"));

            var shown = SpatialFieldManager.GetSpatialFieldManager(doc.ActiveView).ShownValues().ToList();
            Assert.All(shown, s => Assert.Equal("Displacement Z - LC2", s.Result));
            AssertValues(shown.ToDictionary(s => s.Point, s => s.Values.Single()),
                (new XYZ(0, 0, -3), 0), (new XYZ(0, 0, 0), -10), (new XYZ(4, 0, -3), 0), (new XYZ(4, 0, 0), -20));

            // A member missing from the model gets no values.
            AnalysisResultsFile analysis = AnalysisResultsFile.Read(doc.PathName);
            ((JObject)analysis.model["members"]).Remove("1");
            Assert.Equal(new[] { 0.0, -20 }, S3DResultDisplayUtil.GetVisualResults(new VisualizationContext("Displacement Z", "LC2"), analysis.results, analysis.model).Values.OrderByDescending(v => v));
        }

        [Fact]
        public void ClosingAFormWithoutAPick_ChangesNothing()
        {
            Host host = OpenSlab(out Document doc);
            string before = host.Listing();

            using (new DialogCloser())
            {
                Assert.Equal(Result.Cancelled, host.Click("Analysis Results/Visual"));
                Assert.Equal(Result.Cancelled, host.Click("Analysis Results/Visibility of Elements(3D View)"));
                Assert.Equal(Result.Cancelled, host.Run(host.AssemblyPath, "NorteTec.Commands.SkeletonAnalysisVisualizationCommand"));
            }
            using (new DialogCloser(form => Pick(form, "Displacement Z", null)))
                Assert.Equal(Result.Cancelled, host.Click("Analysis Results/Visual"));

            Assert.Equal(before, host.Listing());
        }

        [Fact]
        public void PlateValues_GoToEachCornerByPosition_KeepTheMaximumAtSharedNodes_AndOnlyOnTheFaceOfThePlate()
        {
            OpenSlab(out Document doc);
            AnalysisResultsFile analysis = AnalysisResultsFile.Read(doc.PathName);
            analysis.results["LC1"]["plate_displacements"]["displacement_z"]["13"][2] = -1.5;
            VisualizationContext context = new VisualizationContext("Displacement Z", "LC1");
            List<PlanarFace> faces = ((Floor)new FilteredElementCollector(doc).OfClass(typeof(Floor)).First()).GetPlanarFaces();
            PlanarFace top = faces.Single(f => f.FaceNormal.Z > 0.5);

            // PlateDisplayUtil is internal to the add-in.
            MethodInfo getVisualResults = typeof(S3DResultDisplayUtil).Assembly.GetType("NorteTec.Util.PlateDisplayUtil").GetMethod("GetVisualResults");
            Func<PlanarFace, Dictionary<XYZ, List<double>>> valuesOn = face => (Dictionary<XYZ, List<double>>)getVisualResults.Invoke(null, new object[] { context, analysis.results, analysis.model, face });

            // Under a culture with a decimal comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var values = valuesOn(top);
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            // Node 9 is corner C, D, A and B of plates 11 to 14 (-9, -5, -7, -8); nodes 5, 6, 7
            // and 8 are each shared by two plates with equal values.
            AssertValues(values.ToDictionary(v => v.Key + top.Origin, v => v.Value.Single()),
                (new XYZ(0, 0, 0), -1.0), (new XYZ(2, 0, 0), -2), (new XYZ(4, 0, 0), -1), (new XYZ(4, 2, 0), -3), (new XYZ(4, 4, 0), -1.5),
                (new XYZ(2, 4, 0), -3), (new XYZ(0, 4, 0), -1), (new XYZ(0, 2, 0), -4), (new XYZ(2, 2, 0), -5));
            // A side face shares only the edge 1-2 with the plate, the bottom face no node.
            Assert.All(faces.Where(f => f != top), f => Assert.Empty(valuesOn(f)));
        }

        [Fact]
        public void Unlabelling_RemovesOnlyTheLabelsAtTheGivenPoints()
        {
            Host host = OpenSlab(out Document doc);
            UIDocument uiDoc = host.UIApplication.ActiveUIDocument;
            var nodes = new Dictionary<string, XYZ> { { "1", new XYZ(0, 0, 0) }, { "2", new XYZ(1, 0, 0) } };
            var members = new Dictionary<string, XYZ> { { "1", new XYZ(0.5, 0, 0) } };
            ModelTaggerService tagger = new ModelTaggerService();
            tagger.TagPoints(doc, uiDoc, nodes, 0);
            tagger.TagPoints(doc, uiDoc, members, 0);

            tagger.UnTagPoints(doc, uiDoc, nodes, 0);

            TextNote left = new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>().Single();
            Assert.Equal("1", left.Text);
            Assert.True(left.Coord.IsAlmostEqualTo(new XYZ(0.5, 0, 0)));
        }

        private static Host OpenSlab(out Document doc)
        {
            VisibilitySettings.VisiblityDict.Clear();
            VisibilitySettings.MeshElementIdList.Clear();
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string folder = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "Slab.rvt", "Slab_analysis.json" })
                File.Copy(Path.Combine(TestHost.BinFolder, "Data", file), Path.Combine(folder, file));
            Host host = TestHost.Start();
            doc = host.Open(Path.Combine(folder, "Slab.rvt"));
            return host;
        }

        private static void Pick(Form form, string quantity, string loadCase)
        {
            ComboBox[] combos = form.Controls.OfType<ComboBox>().ToArray();
            combos[0].SelectedItem = quantity;
            combos[1].SelectedItem = loadCase;
        }

        private static void Tick(Form form, params string[] boxes)
        {
            foreach (CheckBox box in form.Controls.OfType<CheckBox>().Where(b => boxes.Contains(b.Text)))
                box.Checked = !box.Checked;
        }

        /// <summary>The number of faces of each direct shape.</summary>
        private static IEnumerable<int> Shapes(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(DirectShape)).Select(e => e.get_Geometry(new Options()).Count());
        }

        /// <summary>Points are given in metres.</summary>
        private static void AssertValues(IDictionary<XYZ, double> actual, params (XYZ Point, double Value)[] expected)
        {
            Assert.Equal(expected.Length, actual.Count);
            foreach (var e in expected)
            {
                XYZ point = e.Point / Foot;
                var match = actual.Where(a => a.Key.IsAlmostEqualTo(point, 1e-6)).ToList();
                Assert.True(match.Count == 1, "no value at " + e.Point);
                Assert.Equal(e.Value, match[0].Value);
            }
        }
    }
}
