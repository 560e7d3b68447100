/*
 * Runs ChangeOrientationCommand directly on a copy of a sample document, without the test host,
 * and checks both of its outputs. The first is one Generic Models direct shape per solid element,
 * each holding a single line along the element's centre and marked with the category, the level
 * and a number. The second is a text file named after the document that lists the two end points
 * of each line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NorteTec.Commands;
using Xunit;

namespace ElleTro.Tests
{
    public class ChangeOrientationCommandTests
    {
        [Fact]
        public void ConvertIFC_AddsOneCentreLinePerSolidElementAndLogsItsBoundsBesideTheDocument()
        {
            // The text file's coordinates are read with double.Parse under the current culture and
            // split on commas, so the invariant culture keeps '.' as the decimal point.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Data/Frame.rvt holds Level 1, a 1x1x10 column (a family instance placed at (10,5,0))
            // and a 20-long 0.5x1 beam (an imported direct shape) at the column's top.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Frame.rvt");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Frame.rvt"), path);
            // A bare UIApplication over a new Application is enough here, and
            // OpenAndActivateDocument makes the copied file the active document.
            UIApplication uiApp = new UIApplication(new Application());
            Document doc = uiApp.OpenAndActivateDocument(path).Document;

            string message = "";
            Result result = new ChangeOrientationCommand().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());

            Assert.Equal(Result.Succeeded, result);
            var lines = new FilteredElementCollector(doc).OfClass(typeof(DirectShape))
                .Where(e => e.Category.Name == "Generic Models")
                .ToDictionary(e => e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString(), e => (Line)e.get_Geometry(new Options()).Single());
            // The keys are sorted so that the collector's order does not matter.
            Assert.Equal(new[] { "Structural Columns,Level 1,2", "Structural Framing,Level 1,3" }, lines.Keys.OrderBy(k => k));
            AssertLine(lines["Structural Columns,Level 1,2"], new XYZ(10, 5, 0), new XYZ(10, 5, 10));
            // The beam's centre line lies at half its 0.5 width, y = 0.25, and half its depth of 1
            // below the column top at 10, z = 9.5.
            AssertLine(lines["Structural Framing,Level 1,3"], new XYZ(0, 0.25, 9.5), new XYZ(20, 0.25, 9.5));

            // In each line, the second space-separated token is a comma-separated x,y,z point.
            double[][] bounds = File.ReadAllLines(Path.Combine(folder, "Frame.txt"))
                .Select(l => l.Split(' ')[1].Split(',').Select(double.Parse).ToArray()).ToArray();
            // Two points per element, column before beam, each compared within IsAlmostEqualTo's
            // default tolerance of 1e-9.
            double[][] expected = { new double[] { 10, 5, 0 }, new double[] { 10, 5, 10 }, new double[] { 0, 0.25, 9.5 }, new double[] { 20, 0.25, 9.5 } };
            Assert.Equal(expected.Length, bounds.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.True(new XYZ(bounds[i][0], bounds[i][1], bounds[i][2]).IsAlmostEqualTo(new XYZ(expected[i][0], expected[i][1], expected[i][2])), "bounds line " + i);
            Directory.Delete(folder, true);
        }

        private static void AssertLine(Line line, XYZ a, XYZ b)
        {
            XYZ p = line.GetEndPoint(0), q = line.GetEndPoint(1);
            // Either end may come first, since only the position of the line is checked.
            Assert.True((p.IsAlmostEqualTo(a) && q.IsAlmostEqualTo(b)) || (p.IsAlmostEqualTo(b) && q.IsAlmostEqualTo(a)), "line " + p + " " + q);
        }
    }
}
