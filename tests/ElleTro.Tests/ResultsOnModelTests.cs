using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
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
        public void Skeleton_ShowsThePickedMemberResultAtTheMemberEndNodes()
        {
            Host host = OpenSlab(out Document doc);

            using (new DialogCloser(form => Pick(form, "Displacement Z", "LC2")))
                Assert.Equal(Result.Succeeded, host.Run(host.AssemblyPath, "NorteTec.Commands.SkeletonAnalysisVisualizationCommand"));

            var shown = SpatialFieldManager.GetSpatialFieldManager(doc.ActiveView).ShownValues().ToList();
            Assert.All(shown, s => Assert.Equal("Displacement Z - LC2", s.Result));
            AssertValues(shown.ToDictionary(s => s.Point, s => s.Values.Single()),
                (new XYZ(0, 0, -3), 0), (new XYZ(0, 0, 0), -10), (new XYZ(4, 0, -3), 0), (new XYZ(4, 0, 0), -20));
        }

        private static Host OpenSlab(out Document doc)
        {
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
