using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.RvtFamily;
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
            // Mono's file dialog opens in the folder it was last closed in, kept in ~/.mono/mwf_config,
            // and hangs when that folder is gone (an earlier run's temporary folder): start it here.
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig")?.GetMethod("SetValue")?.Invoke(null, new object[] { "FileDialog", "LastFolder", Path.GetDirectoryName(zip) });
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

        /// <summary>The bundle's model JSON.</summary>
        private static JObject ReadBundle(string zip)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            using (StreamReader reader = new StreamReader(archive.Entries.First(e => e.Name.EndsWith(".json")).Open()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>Sets the import's factors as a merge in other units would have left them.</summary>
        private static void LeaveFactorsOfAnEarlierMerge()
        {
            SkyCivToRevitService.level_conversion_factor = SkyCivToRevitService.section_length_conv_factor = 7;
            SkyCivToRevitService.line_load_conv_factor = SkyCivToRevitService.area_load_conv_factor = 7;
        }

        /// <summary>The loads in SI units (N, N/m, Pa): Revit's internal force unit is 0.3048 N.</summary>
        private static double[] LoadsInSI(Document doc)
        {
            PointLoad point = new FilteredElementCollector(doc).OfClass(typeof(PointLoad)).Cast<PointLoad>().Last();
            LineLoad line = new FilteredElementCollector(doc).OfClass(typeof(LineLoad)).Cast<LineLoad>().Last();
            AreaLoad area = new FilteredElementCollector(doc).OfClass(typeof(AreaLoad)).Cast<AreaLoad>().Last();
            return new[] { point.ForceVector.Z * 0.3048, line.ForceVector1.Z, area.ForceVector1.Z / 0.3048 };
        }

        [Theory]
        [InlineData("frame_metric", 1 / 0.3048, 1 / 304.8, 1000, 1000, 1000)]
        [InlineData("frame_imperial", 1.0, 1 / 12.0, 4448.2216, 14593.903, 47880.259)]
        public void MergeBuildsTheBundlesModelAndExportPostsItBack(string name, double toFeet, double sectionToFeet, double forceToN, double lineToNm, double pressureToPa)
        {
            Host host = TestHost.Start();
            RevitApp.box_settings = new DialogSettings { username = "tester", token_ID = "key", launch_seldeza = false };
            SessionContext.lastSessionId = null;
            LeaveFactorsOfAnEarlierMerge();
            string zip = CopyBundle(name);
            JObject bundle = ReadBundle(zip);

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
            Floor floor = new FilteredElementCollector(doc).OfClass(typeof(Floor)).Cast<Floor>().Single();
            Assert.Equal(Math.Round((double)bundle["plates"]["1"]["thickness"] * sectionToFeet, 4), Math.Round(floor.FloorType.GetCompoundStructure().GetLayers().Sum(l => l.Width), 4));
            double[] loads = { (double)bundle["point_loads"]["1"]["z_mag"] * forceToN, (double)bundle["distributed_loads"]["1"]["z_mag_A"] * lineToNm, (double)bundle["pressures"]["1"]["z_mag"] * pressureToPa };
            Assert.Equal(new[] { 1.0, 1.0, 1.0 }, LoadsInSI(doc).Zip(loads, (value, expected) => Math.Round(value / expected, 4)));

            Assert.Equal(Result.Succeeded, host.Click("Export"));
            JObject posted = PostedModel();
            Assert.Equal(MemberEnds(bundle, toFeet), MemberEnds(posted, 1));
            Assert.Equal(bundle["nodes"].Count(), posted["nodes"].Count());
        }

        [Theory]
        [InlineData("frame_metric", 1 / 0.3048, 1000, 1000, 1000)]
        [InlineData("frame_imperial", 1.0, 4448.2216, 14593.903, 47880.259)]
        public void BundleCarryingItsModelReusesItAfterClearingIt(string name, double toFeet, double forceToN, double lineToNm, double pressureToPa)
        {
            Host host = TestHost.Start();
            LeaveFactorsOfAnEarlierMerge();
            string zip = CopyBundle(name);
            JObject bundle = ReadBundle(zip);
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
            {
                archive.CreateEntryFromFile(Path.Combine(TestHost.BinFolder, "Data", name + ".rvt"), "model.rvt");
            }

            Assert.Equal(Result.Succeeded, Merge(host, zip));

            Document doc = host.Application.OpenDocumentFile(Path.Combine(Path.GetDirectoryName(zip), name, name + ".rvt"));
            Dictionary<string, int> counts = new FilteredElementCollector(doc).GroupBy(e => e.GetType().Name).ToDictionary(g => g.Key, g => g.Count());
            // The model's wall and floor stay; its three members and panel make way for the bundle's.
            Assert.Equal(new[] { 1, 2, 5, 5, 1 }, new[] { counts["Wall"], counts["Floor"], counts["FamilyInstance"], counts["AnalyticalMember"], counts["AnalyticalPanel"] });
            Assert.Equal(Math.Round((double)bundle["gridlines_and_elevations"][1]["elevation"] * toFeet, 3), Math.Round(new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().Single(l => l.Name == "Roof_SC").Elevation, 3));
            double[] loads = { (double)bundle["point_loads"]["1"]["z_mag"] * forceToN, (double)bundle["distributed_loads"]["1"]["z_mag_A"] * lineToNm, (double)bundle["pressures"]["1"]["z_mag"] * pressureToPa };
            Assert.Equal(new[] { 1.0, 1.0, 1.0 }, LoadsInSI(doc).Zip(loads, (value, expected) => Math.Round(value / expected, 4)));
        }

        [Fact]
        public void BundleWhoseModelDoesNotParseIsReported()
        {
            Host host = TestHost.Start();
            string zip = Path.Combine(Path.GetDirectoryName(CopyBundle("frame_metric")), "broken.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("broken.json").Open()))
            {
                writer.Write("{ \"nodes\": ");
            }
            List<string> texts = new List<string>();

            Assert.Equal(Result.Succeeded, Merge(host, zip, texts));

            Assert.Contains(texts, t => t.Contains(zip) && t.Contains("could not be read"));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(zip), "broken", "broken.rvt")));
        }

        [Theory]
        [InlineData("Z", "3.281 0 0 - 3.281 19.685 0")]
        [InlineData("Y", "0 3.281 0 - 19.685 3.281 0")]
        public void LevelsComeFromElevationsScaledAndAnExistingLevelIsReused(string verticalAxis, string gridEnds)
        {
            Host host = TestHost.Start();
            Document doc = host.Application.NewProjectDocument("levels");
            Level ground;
            using (Transaction t = new Transaction(doc, "Level"))
            {
                t.Start();
                ground = Level.Create(doc, 0);
                t.Commit();
            }
            JObject model = JObject.Parse("{ gridlines_and_elevations: [ { name: 'Base', elevation: 0, gridlines: [] }, { name: 'Roof', elevation: 3, gridlines: [ { grid_id: 'A', start_x: 0, start_z: 1, end_x: 6, end_z: 1 } ] } ] }");

            Dictionary<double, ElementId> byElevation = LevelUtil.CreateLevels(doc, model, 1 / 0.3048, verticalAxis, out List<Level> levels);

            Assert.Equal(new[] { ground.Id, levels[1].Id }, byElevation.Values);
            Assert.Equal(new[] { ground.Name, "Roof_SC" }, levels.Select(l => l.Name));
            Assert.Equal(9.843, levels[1].Elevation, 3);
            // With Z up, a gridline's x runs along the model's Y axis and its z along X; with Y up, x along X and z along Y.
            Line grid = (Line)new FilteredElementCollector(doc).OfClass(typeof(Grid)).Cast<Grid>().Single(g => g.Name == "A_SC").Curve;
            Assert.Equal(gridEnds, string.Join(" - ", new[] { grid.GetEndPoint(0), grid.GetEndPoint(1) }.Select(p => string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(c => Math.Round(c, 3))))));
        }

        [Fact]
        public void MembersAlongTheVerticalAxisAreColumnsAndTheRestBeams()
        {
            // Member 2 points down, member 4 leans half a degree, member 3 is level and member 5 a diagonal.
            string structure = "{ settings: { units: { length: 'm' }, vertical_axis: 'Z' }, "
                + "nodes: { '1': { x: 0, y: 0, z: 0 }, '2': { x: 0, y: 0, z: 3 }, '3': { x: 6, y: 0, z: 3 }, '4': { x: 6, y: 0, z: 0 }, '5': { x: 6.026, y: 0, z: 6 } }, "
                + "members: { '1': { node_A: 1, node_B: 2 }, '2': { node_A: 3, node_B: 4 }, '3': { node_A: 2, node_B: 3 }, '4': { node_A: 3, node_B: 5 }, '5': { node_A: 1, node_B: 3 } } }";

            List<int> columns = GroupingUtil.GroupByVector(JObject.Parse("{ structure: " + structure + ", unfiltered_ids: null, vector: [ 0, 0, 1 ] }"));

            Assert.Equal(new[] { "column", "column", "beam", "column", "beam" }, Enumerable.Range(1, 5).Select(id => BaseUtil.GetStructuralRole(id, columns)));
        }

        [Fact]
        public void EachColumnShapeHasItsOwnFamilyCreator()
        {
            string[] shapes = { "ibeam", "lbeam", "tbeam", "channel", "hollow circle", "hollow rectangle", "rectangle" };

            Assert.Equal(shapes.Length, shapes.Select(s => ShapeCreatorFactory.Instance.GetShapeCreatorInstance(s, "metric", s + "_Column").GetType()).Distinct().Count());
            Assert.Throws<Exception>(() => ShapeCreatorFactory.Instance.GetShapeCreatorInstance("circle", "metric", "circle_Column"));
        }

        [Fact]
        public void SteelMaterialImportedAgainTakesTheCopyOfTheFirstImport()
        {
            Host host = TestHost.Start();
            Document doc = host.Application.NewProjectDocument("materials");
            JObject steel = JObject.Parse("{ name: 'Structural Steel', class: 'steel' }");
            using (Transaction t = new Transaction(doc, "Materials"))
            {
                t.Start();
                Autodesk.Revit.DB.Material.Create(doc, "Structural Steel");

                Assert.Equal(MaterialUtil.CreateSteelMaterial(doc, steel).Id, MaterialUtil.CreateSteelMaterial(doc, steel).Id);
                t.Commit();
            }
        }

        [Fact]
        public void HollowCircleBeamFamilyIsAVoidedTubeSavedInTheBundleFolder()
        {
            Host host = TestHost.Start();
            string path = TestHost.SaveBlankDocument(host, "families");
            SkyCivToRevitService.extractPathInst = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
            SkyCivToRevitService.unit_system = "METRIC";
            JObject section = JObject.Parse("{ name: 'CHS 100/5', aux: { polygons: [ { shape: 'hollow circle', dimensions: { D: { value: 100 }, t: { value: 5 } } } ] } }");

            Document doc = host.Open(path);
            Transaction t = new Transaction(doc, "Family");
            t.Start();
            var (file, family) = SectionToFamilyUtil.MakeFamily(new FamilyCreationModel { RevitDoc = doc, Section = section, StructuralType = StructuralType.Beam });
            t.Commit();

            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "CHS 100_5_Beam.rfa"), file);
            Assert.Equal("CHS 100_5_Beam", family?.Name);
            // The outer circle is swept solid, the inner one, 5 mm in, as a void; widths in mm.
            var sweeps = new FilteredElementCollector(host.Application.OpenDocumentFile(file)).OfClass(typeof(Sweep)).Cast<Sweep>();
            Assert.Equal(new[] { "True 100", "False 90" }, sweeps.Select(s => s.IsSolid + " " + Math.Round((s.get_BoundingBox(null).Max.Y - s.get_BoundingBox(null).Min.Y) * 304.8, 3)));
        }
    }
}
