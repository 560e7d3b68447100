using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using RevitHost;
using SkyCivAPI.Models;
using Xunit;

namespace ElleTro.Tests
{
    public class MergeTests : IClassFixture<AnalysisServiceFixture>
    {
        private readonly AnalysisServiceFixture fixture;

        public MergeTests(AnalysisServiceFixture fixture)
        {
            this.fixture = fixture;
            Environment.SetEnvironmentVariable("S3D_API_URL", fixture.Server.Url + "v3");
        }

        /// <summary>Copies the bundle into a new temporary folder.</summary>
        private static string CopyBundle(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string zip = Path.Combine(folder, name + ".zip");
            File.Copy(Path.Combine(TestHost.BinFolder, "Data", name + ".zip"), zip);
            return zip;
        }

        /// <summary>Clicks Merge Into Revit and picks the bundle in its file dialog.</summary>
        private static Result Merge(Host host, string zip, List<string> texts = null)
        {
            // Mono's file dialog is a form whose owner is the dialog: type the path and press Open.
            using (DialogCloser dialogs = new DialogCloser(form =>
            {
                if (form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) is FileDialog dialog)
                {
                    Control Part(string name) => (Control)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    Part("fileNameComboBox").Text = zip;
                    ((Button)Part("openSaveButton")).PerformClick();
                }
            }))
            {
                Result result = host.Click("Merge Into Revit");
                texts?.AddRange(dialogs.Texts);
                return result;
            }
        }

        /// <summary>The model the service keeps for the last session.</summary>
        private JObject PostedModel()
        {
            var client = new SkyCivLocalClient(fixture.Server.Url + "v3");
            var input = new APIInputData { UserName = "tester", Key = "key", SessionId = SessionContext.lastSessionId };
            var functions = new List<Function> { new Function("S3D.session.start", new Dictionary<string, string>()), new Function("S3D.model.get", new Dictionary<string, string>()) };
            return (JObject)client.PostRequest(client.GenerateRequestObject(input, functions), 1).Result.RespJsonObject["functions"][1]["data"];
        }

        /// <summary>Each member as its two end points, scaled to feet.</summary>
        private static IEnumerable<string> MemberEnds(JObject model, double toFeet)
        {
            string Point(JToken id)
            {
                JToken node = model["nodes"][(string)id];
                return string.Join(" ", new[] { "x", "y", "z" }.Select(a => Math.Round((double)node[a] * toFeet, 3)));
            }
            return model["members"].Values().Select(m => Point(m["node_A"]) + " - " + Point(m["node_B"])).OrderBy(e => e);
        }

        [Theory]
        [InlineData("frame_imperial", 1.0)]
        [InlineData("frame_metric", 1 / 0.3048)]
        public void MergeBuildsTheBundlesModelAndExportPostsItBack(string name, double toFeet)
        {
            Host host = TestHost.Start();
            RevitApp.box_settings = new DialogSettings { username = "tester", token_ID = "key", launch_seldeza = false };
            SessionContext.lastSessionId = null;
            string zip = CopyBundle(name);
            JObject bundle = JObject.Parse(new StreamReader(System.IO.Compression.ZipFile.OpenRead(zip).Entries[0].Open()).ReadToEnd());

            Assert.Equal(Result.Succeeded, Merge(host, zip));

            Document doc = host.Application.OpenDocumentFile(Path.Combine(Path.GetDirectoryName(zip), name, name + ".rvt"));
            Dictionary<string, int> counts = new FilteredElementCollector(doc).GroupBy(e => e.GetType().Name).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(5, counts["AnalyticalMember"]);
            Assert.Equal(5, counts["FamilyInstance"]);
            Assert.Equal(new[] { "W8x31_Column", "R10x10_Column", "P8_Column", "W8x31_Beam" }, new FilteredElementCollector(doc).OfClass(typeof(Family)).Select(f => f.Name));
            Assert.Equal(3, counts["BoundaryConditions"]);
            Assert.Equal(1, counts["Floor"]);
            Assert.Equal(1, counts["AnalyticalPanel"]);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { counts["PointLoad"], counts["LineLoad"], counts["AreaLoad"] });
            Assert.Equal(Math.Round((double)bundle["gridlines_and_elevations"][1]["elevation"] * toFeet, 3), Math.Round(new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().Single(l => l.Name == "Roof_SC").Elevation, 3));

            Assert.Equal(Result.Succeeded, host.Click("Export"));
            JObject posted = PostedModel();
            Assert.Equal(MemberEnds(bundle, toFeet), MemberEnds(posted, 1));
            Assert.Equal(bundle["nodes"].Count(), posted["nodes"].Count());
        }
    }
}
