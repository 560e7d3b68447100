/*
 * Tests a Revit add-in's import of zipped structural model bundles, together with the helpers
 * behind it. Most tests copy a bundle from the Data folder into a fresh temporary folder. They
 * then run "Merge Into Revit" by answering Mono's file dialog through reflection, and open the
 * project the merge saves in a folder named after the bundle, beside the zip. The rest call
 * LevelUtil, GroupingUtil, the family creators and MaterialUtil directly. Export is checked by
 * reading back, through the local client, the model the fixture's service holds for
 * SessionContext.lastSessionId. Static fields on SkyCivToRevitService, RevitApp and SessionContext
 * are process-wide, so tests set the ones they depend on before merging.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;
using CreateRevitFamilies.RvtFamily;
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
    /// <summary>
    /// One AnalysisServiceFixture is shared by every test of the class, so all of them talk to the
    /// same local server.
    /// </summary>
    public class MergeTests : IClassFixture<AnalysisServiceFixture>
    {
        private readonly AnalysisServiceFixture fixture;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and receives
        /// the shared fixture.
        /// </summary>
        public MergeTests(AnalysisServiceFixture fixture)
        {
            this.fixture = fixture;
            // The variable is process-wide; setting it here makes any command run by a test call
            // the fixture's server under its "v3" path.
            Environment.SetEnvironmentVariable("S3D_API_URL", fixture.Server.Url + "v3");
        }

        /// <summary>Copies the bundle into a new temporary folder.</summary>
        private static string CopyBundle(string name)
        {
            // A new GUID-named folder for each call keeps the merge's output folder, written
            // beside the zip, apart from other tests and earlier runs.
            string folder = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string zip = Path.Combine(folder, name + ".zip");
            // File.Copy throws if the Data bundle is missing, failing the test before any merge.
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
                // Each form the closer sees is checked; only one whose private "owner" field holds
                // a FileDialog is answered, and any other form is left as it is.
                if (form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) is FileDialog dialog)
                {
                    // Reads a private control of the dialog by field name; if Mono's field is
                    // absent, GetField returns null and the call throws.
                    Control Part(string name) => (Control)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    // The full path goes into the name box, so the dialog's current folder does
                    // not matter once it has opened.
                    Part("fileNameComboBox").Text = zip;
                    ((Button)Part("openSaveButton")).PerformClick();
                }
            }))
            {
                // The command runs while the closer answers its dialogs; the closer is disposed
                // only after the result is taken.
                Result result = host.Click("Merge Into Revit");
                // Dialog texts are copied only when the caller passes a list, as the parse-failure
                // test does to find its message.
                texts?.AddRange(dialogs.Texts);
                return result;
            }
        }

        /// <summary>The model the service keeps for the last session.</summary>
        private JObject PostedModel()
        {
            // A fresh client points at the same fixture URL that the constructor put into
            // S3D_API_URL.
            var client = new SkyCivLocalClient(fixture.Server.Url + "v3");
            // The session id comes from SessionContext.lastSessionId, so this reads the session
            // recorded there, not a new one.
            var input = new APIInputData { UserName = "tester", Key = "key", SessionId = SessionContext.lastSessionId };
            // The order matters: the model is read from functions[1], the result of S3D.model.get,
            // which comes after session.start.
            var functions = new List<Function> { new Function("S3D.session.start", new Dictionary<string, string>()), new Function("S3D.model.get", new Dictionary<string, string>()) };
            // Result blocks on the request's task; a missing "functions" entry or index 1 throws
            // here instead of returning null.
            return (JObject)client.PostRequest(client.GenerateRequestObject(input, functions), 1).Result.RespJsonObject["functions"][1]["data"];
        }

        /// <summary>Each member as its two end points, scaled to feet.</summary>
        private static IEnumerable<string> MemberEnds(JObject model, double toFeet)
        {
            // Node ids are looked up as string keys; for example, x = 6 m with toFeet = 1/0.3048
            // gives 19.685 after rounding to three places.
            string Point(JToken id)
            {
                JToken node = model["nodes"][(string)id];
                return string.Join(" ", new[] { "x", "y", "z" }.Select(a => Math.Round((double)node[a] * toFeet, 3)));
            }
            // Ends are kept in node_A to node_B order but the list is sorted, so the comparison
            // ignores member ids and their order, while a reversed member still differs.
            return model["members"].Values().Select(m => Point(m["node_A"]) + " - " + Point(m["node_B"])).OrderBy(e => e);
        }

        /// <summary>The bundle's model JSON.</summary>
        private static JObject ReadBundle(string zip)
        {
            // Entry.Name drops the folder part, so a JSON entry at any depth is found; First
            // throws if the zip has none.
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            using (StreamReader reader = new StreamReader(archive.Entries.First(e => e.Name.EndsWith(".json")).Open()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>Sets the import's factors as a merge in other units would have left them.</summary>
        private static void LeaveFactorsOfAnEarlierMerge()
        {
            // Tests that call this then compare levels and loads with the bundle, which only holds
            // if the merge recomputes these static factors rather than reusing them.
            SkyCivToRevitService.level_conversion_factor = SkyCivToRevitService.section_length_conv_factor = 7;
            SkyCivToRevitService.line_load_conv_factor = SkyCivToRevitService.area_load_conv_factor = 7;
        }

        /// <summary>The loads in SI units (N, N/m, Pa): Revit's internal force unit is 0.3048 N.</summary>
        private static double[] LoadsInSI(Document doc)
        {
            // Last picks the final load of each type; with one of each in the bundle, that is the
            // bundle's load.
            PointLoad point = new FilteredElementCollector(doc).OfClass(typeof(PointLoad)).Cast<PointLoad>().Last();
            LineLoad line = new FilteredElementCollector(doc).OfClass(typeof(LineLoad)).Cast<LineLoad>().Last();
            AreaLoad area = new FilteredElementCollector(doc).OfClass(typeof(AreaLoad)).Cast<AreaLoad>().Last();
            // Revit's internal force unit of 0.3048 N makes a line load 0.3048 N / 0.3048 m = 1
            // N/m, needing no factor, and an area load 0.3048 N / 0.3048² m², so it is divided by
            // 0.3048.
            return new[] { point.ForceVector.Z * 0.3048, line.ForceVector1.Z, area.ForceVector1.Z / 0.3048 };
        }

        /// <summary>
        /// A saved column family: its units, its centre planes midway between their sides and its
        /// solid between Front and Back.
        /// </summary>
        private static Element AssertColumnFamily(Host host, string path, UnitSystem units)
        {
            // The family file is opened as its own document, separate from the project.
            Document family = host.Application.OpenDocumentFile(path);
            Assert.Equal(units, family.DisplayUnitSystem);
            List<ReferencePlane> planes = new FilteredElementCollector(family).OfClass(typeof(ReferencePlane)).Cast<ReferencePlane>().ToList();
            // Single throws if a plane is missing or duplicated, so each named plane must exist
            // once.
            double X(string name) => planes.Single(p => p.Name == name).BubbleEnd.X;
            double Y(string name) => planes.Single(p => p.Name == name).BubbleEnd.Y;
            // Equal to six decimal places, in feet, as Revit reports coordinates.
            Assert.Equal((X("Left") + X("Right")) / 2, X("Center (Left/Right)"), 6);
            Assert.Equal((Y("Front") + Y("Back")) / 2, Y("Center (Front/Back)"), 6);
            // Single also requires the family to hold exactly one extrusion.
            Element solid = new FilteredElementCollector(family).OfClass(typeof(Extrusion)).Single();
            BoundingBoxXYZ box = solid.get_BoundingBox(null);
            // A 1e-3 ft tolerance lets the solid's Y extent match Front to Back despite geometry
            // rounding.
            Assert.Equal(new[] { Y("Front"), Y("Back") }, new[] { box.Min.Y, box.Max.Y }, (a, b) => Math.Abs(a - b) < 1e-3);
            return solid;
        }

        /// <summary>The column family S_Column of a section in inches beside the project; sizes as "name=value", points as "x,y".</summary>
        private static FamilyCreationModel ColumnFamily(Host host, Document project, string shape, string dimensions, string points)
        {
            // "TFw=4 TFt=0.5" becomes { TFw: { value: 4 }, TFt: { value: 0.5 } }; the invariant
            // culture keeps "0.5" parsing under a decimal-comma culture.
            JObject sizes = new JObject(dimensions.Split(' ').Select(d => new JProperty(d.Split('=')[0], new JObject(new JProperty("value", double.Parse(d.Split('=')[1], CultureInfo.InvariantCulture))))));
            // Each "x,y" becomes [x, y, "regular"], so "-1,-5" gives [-1, -5, "regular"].
            JArray outline = new JArray(points.Split(' ').Select(p => new JArray(p.Split(',').Select(c => (object)double.Parse(c, CultureInfo.InvariantCulture)).Concat(new object[] { "regular" }))));
            // The section is centred on (0, 0) and holds one polygon of the given shape.
            JObject section = new JObject(new JProperty("name", "S"), new JProperty("aux", new JObject(new JProperty("centroid_point", new JArray(0, 0)), new JProperty("polygons", new JArray(new JObject(new JProperty("shape", shape), new JProperty("dimensions", sizes), new JProperty("points_centroid_shifted", outline)))))));
            // The unit system is always "imperial" and the family name always "S_Column", so the
            // saved file is S_Column.rfa.
            return new FamilyCreationModel { RevitApp = host.Application, RevitDoc = project, StructuralType = StructuralType.Column, Section = section, UnitSystem = "imperial", FamilyName = "S_Column" };
        }

        /// <summary>
        /// toFeet scales node and elevation lengths, sectionToFeet the plate thickness, and the
        /// last three turn the bundle's load magnitudes into N, N/m and Pa.
        /// </summary>
        [Theory]
        [InlineData("frame_metric", 1 / 0.3048, 1 / 304.8, 1000, 1000, 1000)]
        [InlineData("frame_imperial", 1.0, 1 / 12.0, 4448.2216, 14593.903, 47880.259)]
        public void MergeBuildsTheBundlesModelAndExportPostsItBack(string name, double toFeet, double sectionToFeet, double forceToN, double lineToNm, double pressureToPa)
        {
            // These statics may still hold an earlier test's values, so they are reset before the
            // merge.
            Host host = TestHost.Start();
            RevitApp.box_settings = new DialogSettings { username = "tester", token_ID = "key", launch_seldeza = false };
            SessionContext.lastSessionId = null;
            LeaveFactorsOfAnEarlierMerge();
            string zip = CopyBundle(name);
            JObject bundle = ReadBundle(zip);

            // The merge is expected to succeed with the dialog answered by Merge.
            Assert.Equal(Result.Succeeded, Merge(host, zip));

            // The merge saves its project as name/name.rvt beside the zip.
            Document doc = host.Application.OpenDocumentFile(Path.Combine(Path.GetDirectoryName(zip), name, name + ".rvt"));
            // Counting by runtime type name makes a missing type throw KeyNotFoundException, which
            // fails the test.
            Dictionary<string, int> counts = new FilteredElementCollector(doc).GroupBy(e => e.GetType().Name).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(5, counts["AnalyticalMember"]);
            Assert.Equal(5, counts["FamilyInstance"]);
            // The family names are compared in collector order, so both the set and the order are
            // checked.
            Assert.Equal(new[] { "W8x31_Column", "R10x10_Column", "P8_Column", "W8x31_Beam" }, new FilteredElementCollector(doc).OfClass(typeof(Family)).Select(f => f.Name));
            Assert.Equal(3, counts["BoundaryConditions"]);
            Assert.Equal(1, counts["Floor"]);
            Assert.Equal(1, counts["AnalyticalPanel"]);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { counts["PointLoad"], counts["LineLoad"], counts["AreaLoad"] });
            // Entry 1 of gridlines_and_elevations is the roof, whose level gets the "_SC" suffix.
            Assert.Equal(Math.Round((double)bundle["gridlines_and_elevations"][1]["elevation"] * toFeet, 3), Math.Round(new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().Single(l => l.Name == "Roof_SC").Elevation, 3));
            Floor floor = new FilteredElementCollector(doc).OfClass(typeof(Floor)).Cast<Floor>().Single();
            // The floor type's layer widths must add up to the plate's thickness, compared in feet
            // to four places.
            Assert.Equal(Math.Round((double)bundle["plates"]["1"]["thickness"] * sectionToFeet, 4), Math.Round(floor.FloorType.GetCompoundStructure().GetLayers().Sum(l => l.Width), 4));
            double[] loads = { (double)bundle["point_loads"]["1"]["z_mag"] * forceToN, (double)bundle["distributed_loads"]["1"]["z_mag_A"] * lineToNm, (double)bundle["pressures"]["1"]["z_mag"] * pressureToPa };
            // Each ratio is rounded to four places, so a value within about 0.005% of the expected
            // SI figure rounds to 1.0.
            Assert.Equal(new[] { 1.0, 1.0, 1.0 }, LoadsInSI(doc).Zip(loads, (value, expected) => Math.Round(value / expected, 4)));

            // Export must post the model built by the merge to the fixture's server.
            Assert.Equal(Result.Succeeded, host.Click("Export"));
            JObject posted = PostedModel();
            // The posted ends need no scaling to match the bundle's ends in feet.
            Assert.Equal(MemberEnds(bundle, toFeet), MemberEnds(posted, 1));
            // Node counts must match as well, so export neither adds nor drops nodes.
            Assert.Equal(bundle["nodes"].Count(), posted["nodes"].Count());
            foreach (string family in new[] { "W8x31_Column", "R10x10_Column", "P8_Column" })
            {
                // Each column family file saved beside the project must use the bundle's unit
                // system.
                AssertColumnFamily(host, Path.Combine(Path.GetDirectoryName(zip), name, family + ".rfa"), name == "frame_metric" ? UnitSystem.Metric : UnitSystem.Imperial);
            }
            // The same bundle merges again over the first merge, with all its members.
            Assert.Equal(Result.Succeeded, Merge(host, zip));
            // After the second merge, five instances rather than ten show that the first merge's
            // members were replaced.
            doc = host.Application.OpenDocumentFile(Path.Combine(Path.GetDirectoryName(zip), name, name + ".rvt"));
            Assert.Equal(5, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Count());
        }

        /// <summary>
        /// The third case adds the model under the bundle's own name instead of model.rvt.
        /// </summary>
        [Theory]
        [InlineData("frame_metric", 1 / 0.3048, 1000, 1000, 1000)]
        [InlineData("frame_imperial", 1.0, 4448.2216, 14593.903, 47880.259)]
        [InlineData("frame_metric", 1 / 0.3048, 1000, 1000, 1000, "frame_metric.rvt")]
        public void BundleCarryingItsModelReusesItAfterClearingIt(string name, double toFeet, double forceToN, double lineToNm, double pressureToPa, string modelEntry = "model.rvt")
        {
            Host host = TestHost.Start();
            LeaveFactorsOfAnEarlierMerge();
            string zip = CopyBundle(name);
            JObject bundle = ReadBundle(zip);
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
            {
                // The Data project is added to the copied zip under modelEntry, so the bundle
                // carries a model with its own elements.
                archive.CreateEntryFromFile(Path.Combine(TestHost.BinFolder, "Data", name + ".rvt"), modelEntry);
            }

            Assert.Equal(Result.Succeeded, Merge(host, zip));

            Document doc = host.Application.OpenDocumentFile(Path.Combine(Path.GetDirectoryName(zip), name, name + ".rvt"));
            Dictionary<string, int> counts = new FilteredElementCollector(doc).GroupBy(e => e.GetType().Name).ToDictionary(g => g.Key, g => g.Count());
            // The model's wall and floor stay; its three members and panel make way for the bundle's.
            Assert.Equal(new[] { 1, 2, 5, 5, 1 }, new[] { counts["Wall"], counts["Floor"], counts["FamilyInstance"], counts["AnalyticalMember"], counts["AnalyticalPanel"] });
            Assert.Equal(Math.Round((double)bundle["gridlines_and_elevations"][1]["elevation"] * toFeet, 3), Math.Round(new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().Single(l => l.Name == "Roof_SC").Elevation, 3));
            double[] loads = { (double)bundle["point_loads"]["1"]["z_mag"] * forceToN, (double)bundle["distributed_loads"]["1"]["z_mag_A"] * lineToNm, (double)bundle["pressures"]["1"]["z_mag"] * pressureToPa };
            Assert.Equal(new[] { 1.0, 1.0, 1.0 }, LoadsInSI(doc).Zip(loads, (value, expected) => Math.Round(value / expected, 4)));
            // A second merge of the same bundle over its model must also succeed.
            Assert.Equal(Result.Succeeded, Merge(host, zip));
        }

        [Fact]
        public void BundleInAFolderGetsItsAslantWallAndAPostEndingBelowTheLevels()
        {
            Host host = TestHost.Start();
            string zip = CopyBundle("frame_metric");
            JObject bundle = ReadBundle(zip);
            // Nodes 8 and 9 add a 1.5 m post from z = 0; plate 2 spans nodes 1, 8, 5 and 2.
            bundle["nodes"]["8"] = JObject.Parse("{ x: 6, y: 4, z: 0 }");
            bundle["nodes"]["9"] = JObject.Parse("{ x: 6, y: 4, z: 1.5 }");
            bundle["members"]["6"] = JObject.Parse("{ node_A: 8, node_B: 9, section_id: 1, rotation_angle: 0 }");
            bundle["plates"]["2"] = JObject.Parse("{ nodes: '1,8,5,2', thickness: 150, offset: 0, material_id: 1 }");
            // The zip is rebuilt from scratch so the only JSON sits inside a "model/" folder.
            File.Delete(zip);
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // An explicit directory entry is created, as zip tools write for folders.
                archive.CreateEntry("model/");
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry("model/frame_metric.json").Open()))
                {
                    // StreamWriter.Write(object) writes the JObject's ToString output, its
                    // indented JSON.
                    writer.Write(bundle);
                }
            }

            Assert.Equal(Result.Succeeded, Merge(host, zip));

            Document doc = host.Application.OpenDocumentFile(Path.Combine(Path.GetDirectoryName(zip), "frame_metric", "frame_metric.rvt"));
            Dictionary<string, int> counts = new FilteredElementCollector(doc).GroupBy(e => e.GetType().Name).ToDictionary(g => g.Key, g => g.Count());
            // Wall is read through ContainsKey so a missing wall reports a count of 0 instead of
            // throwing; six instances are the five frame members plus the post.
            Assert.Equal(new[] { 1, 1, 6 }, new[] { counts.ContainsKey("Wall") ? counts["Wall"] : 0, counts["Floor"], counts["FamilyInstance"] });
        }

        [Fact]
        public void LoadsAndASlabBelowZeroLandWhereTheBundlePutsThem()
        {
            Host host = TestHost.Start();
            LeaveFactorsOfAnEarlierMerge();
            string zip = CopyBundle("frame_metric");
            JObject bundle = ReadBundle(zip);
            // A point load a quarter along member 4 (node 2 to node 3), and a slab sloping down from zero.
            bundle["point_loads"]["2"] = JObject.Parse("{ type: 'm', member: 4, pos: 25, x_mag: 0, y_mag: 0, z_mag: -1 }");
            // Nodes 8 and 9 at z = -1 m put plate 2's far edge below zero.
            bundle["nodes"]["8"] = JObject.Parse("{ x: 6, y: 4, z: -1 }");
            bundle["nodes"]["9"] = JObject.Parse("{ x: 0, y: 4, z: -1 }");
            bundle["plates"]["2"] = JObject.Parse("{ nodes: '1,4,8,9', thickness: 150, offset: 0 }");
            // The line load on member 4 from a quarter to three quarters, doubling along it.
            bundle["distributed_loads"]["1"]["position_A"] = 25;
            bundle["distributed_loads"]["1"]["position_B"] = 75;
            bundle["distributed_loads"]["1"]["z_mag_B"] = -6;
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
            {
                // The old JSON entry is deleted first, so ReadBundle-style lookups find only the
                // new one.
                archive.Entries.First(e => e.Name.EndsWith(".json")).Delete();
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry("frame_metric.json").Open()))
                {
                    writer.Write(bundle.ToString());
                }
            }

            Assert.Equal(Result.Succeeded, Merge(host, zip));

            Document doc = host.Application.OpenDocumentFile(Path.Combine(Path.GetDirectoryName(zip), "frame_metric", "frame_metric.rvt"));
            // The list is in collector order, and the assertions take index 0 for the bundle's
            // original load and 1 for the added one.
            List<PointLoad> points = new FilteredElementCollector(doc).OfClass(typeof(PointLoad)).Cast<PointLoad>().ToList();
            // The load on node 3 is hosted by a member that ends there.
            ElementId hostMember = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc).GetAssociatedElementId(points[0].HostElementId);
            // The load's host is the physical element; the association manager maps it to the
            // analytical member whose curve is checked.
            Curve hostCurve = ((AnalyticalMember)doc.GetElement(hostMember)).GetCurve();
            Assert.Contains(new[] { hostCurve.GetEndPoint(0), hostCurve.GetEndPoint(1) }, p => p.IsAlmostEqualTo(points[0].Point));
            // A quarter along the 6 m member at height 3 m is (1.5, 0, 3) m, divided by 0.3048 for
            // feet.
            Assert.True(new XYZ(1.5, 0, 3).Multiply(1 / 0.3048).IsAlmostEqualTo(points[1].Point));
            // The line load's end magnitudes are forces, not moments, between its positions.
            LineLoad line = new FilteredElementCollector(doc).OfClass(typeof(LineLoad)).Cast<LineLoad>().Single();
            // A zero Z moment shows the end magnitudes were not applied as moments.
            Assert.Equal(0, line.get_Parameter(BuiltInParameter.STRUCTURAL_LOAD_MOMENT_Z).AsDouble());
            // The end-to-start ratio must be 2 to six places, matching the doubling from A to B.
            Assert.Equal(2, line.ForceVector2.Z / line.ForceVector1.Z, 6);
            // The start and end sit at 25% and 75% of the member: 1.5 m and 4.5 m along X at z = 3
            // m.
            Assert.True(new XYZ(1.5, 0, 3).Multiply(1 / 0.3048).IsAlmostEqualTo(line.StartPoint) && new XYZ(4.5, 0, 3).Multiply(1 / 0.3048).IsAlmostEqualTo(line.EndPoint));
            // Both slabs exist, including the one that dips to z = -1 m.
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(Floor)).Count());
        }

        [Fact]
        public void BundleWhoseModelDoesNotParseIsReported()
        {
            Host host = TestHost.Start();
            // CopyBundle is used only for a fresh folder; the broken zip is written beside its
            // copy.
            string zip = Path.Combine(Path.GetDirectoryName(CopyBundle("frame_metric")), "broken.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("broken.json").Open()))
            {
                // The JSON stops after "nodes": so parsing fails.
                writer.Write("{ \"nodes\": ");
            }
            List<string> texts = new List<string>();

            // The command still returns Succeeded; the failure shows up only in a dialog text.
            Assert.Equal(Result.Succeeded, Merge(host, zip, texts));

            // The message must name the zip's path and say the model could not be read.
            Assert.Contains(texts, t => t.Contains(zip) && t.Contains("could not be read"));
            // No project is saved for a bundle that does not parse.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(zip), "broken", "broken.rvt")));
        }

        [Theory]
        [InlineData("Z", "3.281 0 0 - 3.281 19.685 0")]
        [InlineData("Y", "0 3.281 0 - 19.685 3.281 0")]
        public void LevelsComeFromElevationsScaledAndAnExistingLevelIsReused(string verticalAxis, string gridEnds)
        {
            Host host = TestHost.Start();
            // A level at elevation 0 is created beforehand so the import has one to reuse.
            Document doc = host.Application.NewProjectDocument("levels");
            Level ground;
            using (Transaction t = new Transaction(doc, "Level"))
            {
                t.Start();
                ground = Level.Create(doc, 0);
                t.Commit();
            }
            // Elevations are in metres: 0 matches the existing level and 3 needs a new one
            // carrying gridline A.
            JObject model = JObject.Parse("{ gridlines_and_elevations: [ { name: 'Base', elevation: 0, gridlines: [] }, { name: 'Roof', elevation: 3, gridlines: [ { grid_id: 'A', start_x: 0, start_z: 1, end_x: 6, end_z: 1 } ] } ] }");

            // The factor 1/0.3048 turns metres into feet.
            Dictionary<double, ElementId> byElevation = LevelUtil.CreateLevels(doc, model, 1 / 0.3048, verticalAxis, out List<Level> levels);

            // The map's values are the existing level for 0 and the new level for 3, in that
            // order.
            Assert.Equal(new[] { ground.Id, levels[1].Id }, byElevation.Values);
            Assert.Equal(new[] { ground.Name, "Roof_SC" }, levels.Select(l => l.Name));
            // 3 m / 0.3048 = 9.843 ft.
            Assert.Equal(9.843, levels[1].Elevation, 3);
            // With Z up, a gridline's x runs along the model's Y axis and its z along X; with Y up, x along X and z along Y.
            Line grid = (Line)new FilteredElementCollector(doc).OfClass(typeof(Grid)).Cast<Grid>().Single(g => g.Name == "A_SC").Curve;
            // With Z up, start (x 0, z 1) maps to (3.281, 0, 0) and end (x 6, z 1) to (3.281,
            // 19.685, 0).
            Assert.Equal(gridEnds, string.Join(" - ", new[] { grid.GetEndPoint(0), grid.GetEndPoint(1) }.Select(p => string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(c => Math.Round(c, 3))))));
        }

        [Fact]
        public void MembersAlongTheVerticalAxisAreColumnsAndTheRestBeams()
        {
            // Member 2 points down, member 4 leans half a degree, member 3 is level and member 5 a diagonal.
            string structure = "{ settings: { units: { length: 'm' }, vertical_axis: 'Z' }, "
                + "nodes: { '1': { x: 0, y: 0, z: 0 }, '2': { x: 0, y: 0, z: 3 }, '3': { x: 6, y: 0, z: 3 }, '4': { x: 6, y: 0, z: 0 }, '5': { x: 6.026, y: 0, z: 6 } }, "
                + "members: { '1': { node_A: 1, node_B: 2 }, '2': { node_A: 3, node_B: 4 }, '3': { node_A: 2, node_B: 3 }, '4': { node_A: 3, node_B: 5 }, '5': { node_A: 1, node_B: 3 } } }";

            // The vector [0, 0, 1] selects column members; member 4 leans atan(0.026 / 3), about
            // half a degree, and still counts.
            List<int> columns = GroupingUtil.GroupByVector(JObject.Parse("{ structure: " + structure + ", unfiltered_ids: null, vector: [ 0, 0, 1 ] }"));

            // Member 2 runs from z = 3 down to 0 and is still a column, so the direction's sign
            // does not matter.
            Assert.Equal(new[] { "column", "column", "beam", "column", "beam" }, Enumerable.Range(1, 5).Select(id => BaseUtil.GetStructuralRole(id, columns)));
        }

        /// <summary>
        /// Each case gives a shape, its sizes and an outline drawn about the section's centroid.
        /// </summary>
        [Theory]
        [InlineData("channel", "TFw=4 TFt=0.5 BFw=4 BFt=0.5 h=10 Wt=0.3", "-1,-5 3,-5 3,-4.5 -0.7,-4.5 -0.7,4.5 3,4.5 3,5 -1,5")]
        [InlineData("tbeam", "TFw=6 TFt=0.5 h=8 Wt=0.4", "-3,2 3,2 3,1.5 0.2,1.5 0.2,-6 -0.2,-6 -0.2,1.5 -3,1.5")]
        [InlineData("lbeam", "BFw=4 BFt=0.5 h=6 LFt=0.5", "-1,-2 3,-2 3,-1.5 -0.5,-1.5 -0.5,4 -1,4")]
        [InlineData("hollow rectangle", "b=6 h=10", "-3,-5 3,-5 3,5 -3,5")]
        public void ColumnFamilyOfEachShapeIsCentredOnItsSection(string shape, string dimensions, string points)
        {
            Host host = TestHost.Start();
            // The project is saved first so the family can be saved in the same folder.
            string project = TestHost.SaveBlankDocument(host, "shapes");

            // CreateFamily reports success with the string "Success", not a bool or an exception.
            Assert.Equal("Success", new CreateFamilyService().CreateFamily(ColumnFamily(host, host.Application.OpenDocumentFile(project), shape, dimensions, points)));

            // A hollow rectangle without its thickness t is drawn solid, with its outer loop alone.
            Assert.Single(AssertColumnFamily(host, Path.Combine(Path.GetDirectoryName(project), "S_Column.rfa"), UnitSystem.Imperial).get_Geometry(new Options()));
        }

        [Fact]
        public void IBeamFamilyThatCannotBeSavedIsAFailure()
        {
            Host host = TestHost.Start();
            // The project is new and never saved, so it has no folder for the family file.
            FamilyCreationModel model = ColumnFamily(host, host.Application.NewProjectDocument("unsaved"), "ibeam", "TFw=4 TFt=0.5 h=10 Wt=0.3", "-2,-5 2,-5 2,5 -2,5");

            // Assert.Throws needs exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => new CreateFamilyService().CreateFamily(model));
        }

        [Fact]
        public void EachColumnShapeHasItsOwnFamilyCreator()
        {
            string[] shapes = { "ibeam", "lbeam", "tbeam", "channel", "hollow circle", "hollow rectangle", "rectangle" };

            // Seven distinct creator types for seven shapes mean no two shapes share a creator
            // class.
            Assert.Equal(shapes.Length, shapes.Select(s => ShapeCreatorFactory.Instance.GetShapeCreatorInstance(s, "metric", s + "_Column").GetType()).Distinct().Count());
            // "circle" has no creator and must throw exactly Exception.
            Assert.Throws<Exception>(() => ShapeCreatorFactory.Instance.GetShapeCreatorInstance("circle", "metric", "circle_Column"));
        }

        [Fact]
        public void SteelMaterialImportedAgainTakesTheCopyOfTheFirstImport()
        {
            Host host = TestHost.Start();
            Document doc = host.Application.NewProjectDocument("materials");
            // A material with the same name exists before either import.
            JObject steel = JObject.Parse("{ name: 'Structural Steel', class: 'steel' }");
            using (Transaction t = new Transaction(doc, "Materials"))
            {
                t.Start();
                Autodesk.Revit.DB.Material.Create(doc, "Structural Steel");

                // Both calls run inside one open transaction, and the second must return the same
                // material id as the first.
                Assert.Equal(MaterialUtil.CreateSteelMaterial(doc, steel).Id, MaterialUtil.CreateSteelMaterial(doc, steel).Id);
                t.Commit();
            }
        }

        [Fact]
        public void HollowCircleBeamFamilyIsAVoidedTubeSavedInTheBundleFolder()
        {
            Host host = TestHost.Start();
            string path = TestHost.SaveBlankDocument(host, "families");
            // Families are saved under extractPathInst, which needs its trailing separator because
            // a file name is appended to it.
            SkyCivToRevitService.extractPathInst = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
            SkyCivToRevitService.unit_system = "METRIC";
            JObject section = JObject.Parse("{ name: 'CHS 100/5', aux: { polygons: [ { shape: 'hollow circle', dimensions: { D: { value: 100 }, t: { value: 5 } } } ] } }");

            Document doc = host.Open(path);
            Transaction t = new Transaction(doc, "Family");
            t.Start();
            // MakeFamily runs inside an open project transaction and returns the saved file path
            // and the loaded family.
            var (file, family) = SectionToFamilyUtil.MakeFamily(new FamilyCreationModel { RevitDoc = doc, Section = section, StructuralType = StructuralType.Beam });
            t.Commit();

            // The "/" in "CHS 100/5" becomes "_" in the file and family name.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "CHS 100_5_Beam.rfa"), file);
            Assert.Equal("CHS 100_5_Beam", family?.Name);
            // The outer circle is swept solid, the inner one, 5 mm in, as a void; widths in mm.
            var sweeps = new FilteredElementCollector(host.Application.OpenDocumentFile(file)).OfClass(typeof(Sweep)).Cast<Sweep>();
            // Widths in mm are the sweeps' Y extents in feet times 304.8: 100 for the solid and
            // 100 - 2 × 5 = 90 for the void.
            Assert.Equal(new[] { "True 100", "False 90" }, sweeps.Select(s => s.IsSolid + " " + Math.Round((s.get_BoundingBox(null).Max.Y - s.get_BoundingBox(null).Min.Y) * 304.8, 3)));
        }
    }
}
