/*
 * Tests exporting structural documents to an analysis service. A class fixture runs a local
 * server, and the constructor points S3D_API_URL at it. End-to-end tests copy a data file into a
 * fresh temp folder and can edit its JSON element list first. They then open the file in a test
 * host, click a command, and read back, through PostedModel, the model the server stored for the
 * last session. The other tests call the conversion helpers directly with hand-built nodes and
 * members. Static state such as RevitApp.box_settings, SessionContext.lastSessionId and
 * RevitCommandExport.unit_system is set by each test before it is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ElleTro.Extensions;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using RevitHost;
using SkyCivAPI.Models;
using Xunit;

namespace ElleTro.Tests
{
    /// <summary>
    /// xUnit builds one AnalysisServiceFixture for the whole class and passes it into a new
    /// instance of this class for every test.
    /// </summary>
    public class ExportTests : IClassFixture<AnalysisServiceFixture>
    {
        /// <summary>
        /// Gives each test the server URL, both for the environment variable and for the client in
        /// PostedModel.
        /// </summary>
        private readonly AnalysisServiceFixture fixture;

        public ExportTests(AnalysisServiceFixture fixture)
        {
            this.fixture = fixture;
            // Set in the constructor so the URL is in place before any command in the test reads
            // it; the export commands and PostedModel both use the same v3 path.
            Environment.SetEnvironmentVariable("S3D_API_URL", fixture.Server.Url + "v3");
        }

        /// <summary>
        /// Each call gets its own folder, so an edit never touches the shared data file and
        /// parallel runs cannot collide. The edit callback receives the file's Elements array. The
        /// changed JSON is written back before host.Open, so the host only ever sees the edited
        /// document.
        /// </summary>
        private Host StartWithDocument(string name, string username = "tester", Action<JArray> edit = null)
        {
            Host host = TestHost.Start();
            // The default username "tester" and token "key" match the credentials PostedModel
            // sends, so both reach the same stored session; RefusedExportShowsTheServiceMessage
            // passes an empty username instead.
            RevitApp.box_settings = new DialogSettings { username = username, token_ID = "key", launch_seldeza = false };
            // Cleared so that a session id found after a command must have come from that command
            // and not from an earlier test.
            SessionContext.lastSessionId = null;
            string folder = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name + ".rvt");
            // The copy keeps the data file's name, and the export test checks that name against
            // projectName.
            File.Copy(Path.Combine(TestHost.BinFolder, "Data", name + ".rvt"), path);
            if (edit != null)
            {
                JObject document = JObject.Parse(File.ReadAllText(path));
                edit((JArray)document["Elements"]);
                File.WriteAllText(path, document.ToString());
            }
            host.Open(path);
            return host;
        }

        /// <summary>
        /// Single throws when no element or more than one element carries that Id, so an edit
        /// cannot land on the wrong element unnoticed.
        /// </summary>
        private static JObject Element(JArray elements, int id) => (JObject)elements.Single(e => (int)e["Id"] == id);

        /// <summary>Runs action under a culture whose digit grouping is a dot.</summary>
        private static void UnderDotGroupingCulture(Action action)
        {
            // de-DE groups digits with a dot and uses a comma as the decimal separator, so a
            // culture-sensitive parse of "0.5" would yield 5.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so a failing assertion inside the action cannot leave the
                // culture changed for later tests on this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>The model the service keeps for the last session.</summary>
        private JObject PostedModel()
        {
            // Same credentials and session id as the export, so the server hands back the model
            // that export stored.
            var client = new SkyCivLocalClient(fixture.Server.Url + "v3");
            var input = new APIInputData { UserName = "tester", Key = "key", SessionId = SessionContext.lastSessionId };
            var functions = new List<Function> { new Function("S3D.session.start", new Dictionary<string, string>()), new Function("S3D.model.get", new Dictionary<string, string>()) };
            // Calls session.start and then model.get, reads the second function's result (index
            // 1), and blocks on .Result.
            return (JObject)client.PostRequest(client.GenerateRequestObject(input, functions), 1).Result.RespJsonObject["functions"][1]["data"];
        }

        /// <summary>
        /// Rounds to three decimals so floating noise from unit conversion does not break equality;
        /// for example 6.6666… from 2·10/3 becomes 6.667.
        /// </summary>
        private static double D(JToken token) => Math.Round((double)token, 3);

        /// <summary>
        /// One row per data file, with each expected value written in that document's own units, so
        /// the same assertions hold for both.
        /// </summary>
        [Theory]
        [InlineData("frame_metric", "m", 3.0, 5381.0, 300.0, 200000.0, 7850.0, 200.0, 250.0)]
        [InlineData("frame_imperial", "ft", 10.0, 8.5, 12.0, 29000.0, 490.0, 6.0, 9.0)]
        public void ExportPostsTheDocumentInItsUnits(string name, string length, double height, double area, double depth, double modulus, double density, double floorThickness, double wallThickness)
        {
            Host host = StartWithDocument(name);

            Assert.Equal(Result.Succeeded, host.Click("Export"));

            JObject model = PostedModel();
            Assert.Equal(name, (string)model["projectName"]);
            Assert.Equal(length, (string)model["settings"]["units"]["length"]);
            Assert.Equal(height, D(model["nodes"]["2"]["z"]));
            // Values() walks the members in the order their keys appear, so this checks the export
            // order as well as the end nodes.
            Assert.Equal(new[] { "1-2", "3-4", "2-4" }, model["members"].Values().Select(m => m["node_A"] + "-" + m["node_B"]));
            // Member 3 runs from node 2 to node 4 and carries its differing code at end A;
            // ReversedMemberGetsTheCurveStartReleasesAtEndB checks the mirrored case.
            Assert.Equal("FFFFRR", (string)model["members"]["3"]["fixity_A"]);
            Assert.Equal("FFFFFF", (string)model["members"]["3"]["fixity_B"]);
            var section = model["sections"]["1"];
            Assert.Equal(area, D(section["area"]));
            Assert.Equal(depth, D(section["section_sub_item"]["dimensions"]["h"]));
            Assert.Equal("ibeam", (string)section["section_sub_item"]["shape"]);
            var steel = model["materials"][(string)section["material_id"]];
            Assert.Equal("steel", (string)steel["class"]);
            Assert.Equal(modulus, D(steel["elasticity_modulus"]));
            Assert.Equal(density, D(steel["density"]));
            Assert.Equal(new[] { "1:FFFFFF", "3:FFFRRR" }, model["supports"].Values().Select(s => s["node"] + ":" + s["restraint_code"]));

            var floor = model["plates"]["1"];
            Assert.Equal("2,4,5,6", (string)floor["nodes"]);
            Assert.Equal(floorThickness, D(floor["thickness"]));
            Assert.Equal("concrete", (string)model["materials"][(string)floor["material_id"]]["class"]);
            // The floor's single hole has four corner nodes, and each must sit at the floor
            // height, so the opening lies in the floor plane.
            Assert.Equal(new[] { height, height, height, height }, ((string)floor["holes"].Single()).Split(',').Select(id => D(model["nodes"][id]["z"])));
            var wall = model["plates"]["2"];
            Assert.Equal(wallThickness, D(wall["thickness"]));
            Assert.Equal(4, ((string)wall["nodes"]).Split(',').Length);
            // The highest hole node is at two thirds of the height: 2·3/3 = 2 for metric and
            // 2·10/3 = 6.667 for imperial.
            Assert.Equal(Math.Round(2 * height / 3, 3), ((string)wall["holes"].Single()).Split(',').Max(id => D(model["nodes"][id]["z"])));

            var pointLoad = model["point_loads"]["1"];
            Assert.Equal("4:10:-20", pointLoad["node"] + ":" + D(pointLoad["x_mag"]) + ":" + D(pointLoad["z_mag"]));
            Assert.Equal("4:5:LC1", model["moments"]["1"]["node"] + ":" + D(model["moments"]["1"]["z_mag"]) + ":" + model["moments"]["1"]["load_group"]);
            var lineLoad = model["distributed_loads"]["1"];
            // Positions are percentages of member length from end A: 16.67 and 83.33 are 1/6 and
            // 5/6. The magnitude changes from -5 at A to -3 at B.
            Assert.Equal("3:16.67:83.33:-5:-3:LC1", lineLoad["member"] + ":" + D(lineLoad["position_A"]) + ":" + D(lineLoad["position_B"]) + ":" + D(lineLoad["z_mag_A"]) + ":" + D(lineLoad["z_mag_B"]) + ":" + lineLoad["load_group"]);
            Assert.Equal("1:-0.002", model["pressures"]["1"]["plate_id"] + ":" + D(model["pressures"]["1"]["z_mag"]));
            Assert.Equal("LW1", (string)model["self_weight"]["1"]["load_group"]);
        }

        [Fact]
        public void PushPostsTheModelAndKeepsTheSession()
        {
            Host host = StartWithDocument("frame_metric");

            Assert.Equal(Result.Succeeded, host.Click("Push to S3D"));

            // Push must leave the session id set, since PostedModel depends on it to find the
            // model.
            Assert.NotNull(SessionContext.lastSessionId);
            JObject model = PostedModel();
            Assert.Equal(3, model["members"].Count());
            Assert.Equal(2, model["plates"].Count());
            // Checks only counts and the force unit; the detailed values are covered by the export
            // test.
            Assert.Equal("kN", (string)model["settings"]["units"]["force"]);
        }

        [Fact]
        public void RefusedExportShowsTheServiceMessage()
        {
            // An empty username makes the service refuse the request, so the test expects a failed
            // result and a message dialog.
            Host host = StartWithDocument("frame_metric", username: "");
            var texts = new List<string>();

            // The callback collects every text of each form it receives while the export runs.
            using (new DialogCloser(form => texts.AddRange(Texts(form))))
            {
                Assert.Equal(Result.Failed, host.Click("Export"));
            }

            // Both the command's own failure heading and the service's reason must reach the user.
            Assert.Contains(texts, t => t.Contains("Export has failed"));
            Assert.Contains(texts, t => t.Contains("a username and an API key are required"));
        }

        /// <summary>
        /// Depth-first: a control's own text comes first, then the texts of all its children,
        /// recursively.
        /// </summary>
        private static IEnumerable<string> Texts(Control control)
        {
            return new[] { control.Text }.Concat(control.Controls.Cast<Control>().SelectMany(Texts));
        }

        /// <summary>
        /// The third argument of each assertion is the number of decimal places compared.
        /// </summary>
        [Fact]
        public void UnitFactorsConvertFromAndToInternalUnits()
        {
            // One foot is 0.3048 m, so "from" the internal foot to metres multiplies by 0.3048,
            // and "to" from millimetres multiplies by 1/304.8.
            Assert.Equal(0.3048, BaseUtil.GetConversionUnit("Meters", "from"), 9);
            Assert.Equal(1 / 304.8, BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to"), 12);
            Assert.Equal(0.00006852176585679177, BaseUtil.GetConversionUnit("Kips", "from"), 15);
            // The internal force unit kg·ft/s² equals 0.3048 N, which is 0.0003048 kN. Dividing
            // that by 4.44822 kN per kip gives the kip factor above.
            Assert.Equal(0.0003048, BaseUtil.GetConversionUnit("Kilonewtons", "from"), 12);
            // One ft⁴ is 304.8⁴ mm⁴, which is 8630974841.24.
            Assert.Equal(8630974841.24, BaseUtil.GetConversionUnit("MillimetersToTheFourthPower", "from"), 1);
        }

        [Fact]
        public void LineLoadOnAReversedMemberPutsTheSmallerPositionAtEndA()
        {
            Host host = TestHost.Start();
            Document doc = host.Application.OpenDocumentFile(Path.Combine(TestHost.BinFolder, "Data", "frame_metric.rvt"));
            RevitCommandExport.unit_system = "METRIC";
            // Node 1 is at x = 6 and node 2 at x = 0, so this member runs opposite to member 2-4
            // of the document.
            var nodes = new List<Node> { new Node(1, 6, 0, 3), new Node(2, 0, 0, 3) };
            var members = new List<Member> { new Member { Index = 1, NodeA = 1, NodeB = 2 } };
            var load = new FilteredElementCollector(doc).OfClass(typeof(LineLoad)).Cast<LineLoad>().Single();

            DL dl = load.ToDL(nodes, members, doc, 1, new Dictionary<ElementId, SkyCivAPI.Models.Material>()).Single().Value;

            // Against the document-order member the magnitudes swap, giving -3 at end A. The
            // positions stay at 16.67 and 83.33 because the span 1/6 to 5/6 is symmetric.
            Assert.Equal("16.67:83.33:-3:-5", Math.Round(dl.Position_A, 2) + ":" + Math.Round(dl.Position_B, 2) + ":" + Math.Round(dl.Z_mag_A, 3) + ":" + Math.Round(dl.Z_mag_B, 3));
        }

        [Fact]
        public void LineLoadAlongYOnAReversedMemberPutsTheSmallerPositionAtEndA()
        {
            Host host = TestHost.Start();
            Document doc = host.Application.OpenDocumentFile(Path.Combine(TestHost.BinFolder, "Data", "frame_imperial.rvt"));
            RevitCommandExport.unit_system = "IMPERIAL";
            LineLoad load;
            using (var t = new Transaction(doc, "load"))
            {
                t.Start();
                // The beam runs from y = 8 to y = 2 at z = 10, and the load created on it below is
                // uniform and downward.
                var beam = AnalyticalMember.Create(doc, Line.CreateBound(new XYZ(0, 8, 10), new XYZ(0, 2, 10)));
                load = LineLoad.Create(doc, beam.Id, new XYZ(0, 0, -1000), null, null);
                t.Commit();
            }
            var nodes = new List<Node> { new Node(1, 0, 10, 10), new Node(2, 0, 0, 10) };
            var members = new List<Member> { new Member { Index = 1, NodeA = 1, NodeB = 2 } };

            DL dl = load.ToDL(nodes, members, doc, 1, new Dictionary<ElementId, SkyCivAPI.Models.Material>()).Single().Value;

            // The member runs from node 1 at y = 10 to node 2 at y = 0, a length of 10. The load
            // spans 2 to 8 from node 1, so it sits at 20% to 80%.
            Assert.Equal("20:80", Math.Round(dl.Position_A, 2) + ":" + Math.Round(dl.Position_B, 2));
        }

        [Theory]
        [InlineData("frame_imperial", "IMPERIAL", 10 / 3.0, 10)]
        [InlineData("frame_metric", "METRIC", 1, 3)]
        public void LineLoadSplitByANodeGivesEachMemberItsOwnLoad(string name, string units, double step, double z)
        {
            Host host = TestHost.Start();
            Document doc = host.Application.OpenDocumentFile(Path.Combine(TestHost.BinFolder, "Data", name + ".rvt"));
            RevitCommandExport.unit_system = units;
            // The nodes sit at step, 3·step and 5·step on one line, so node 2 splits the span in
            // two; for metric that is x = 1, 3 and 5 at z = 3.
            var nodes = new List<Node> { new Node(1, step, 0, z), new Node(2, 3 * step, 0, z), new Node(3, 5 * step, 0, z) };
            var members = new List<Member> { new Member { Index = 1, NodeA = 1, NodeB = 2 }, new Member { Index = 2, NodeA = 2, NodeB = 3 } };
            var load = new FilteredElementCollector(doc).OfClass(typeof(LineLoad)).Cast<LineLoad>().Single();

            var dls = load.ToDL(nodes, members, doc, 1, new Dictionary<ElementId, SkyCivAPI.Models.Material>());

            // The result key and the member index must match one to one, giving one load for each
            // member.
            Assert.Equal(new[] { "1:1", "2:2" }, dls.Select(d => d.Key + ":" + d.Value.Member));
        }

        [Fact]
        public void ReversedMemberGetsTheCurveStartReleasesAtEndB()
        {
            Host host = TestHost.Start();
            Document doc = host.Application.OpenDocumentFile(Path.Combine(TestHost.BinFolder, "Data", "frame_metric.rvt"));
            RevitCommandExport.unit_system = "METRIC";
            // Member 3 is given from node 4 to node 2, the reverse of its order in the exported
            // document.
            var nodes = new List<Node> { new Node(2, 0, 0, 3), new Node(4, 6, 0, 3) };
            var beam = new Member { Index = 3, NodeA = 4, NodeB = 2 };

            // ToMemberReleases writes the fixity strings into the Member objects passed in, so the
            // beam is read afterwards.
            BaseUtil.GetAnalyticalMembers(doc).ToMemberReleases(nodes, new List<Member> { beam });

            // The releases the export puts at end A of 2-4 must appear at end B once the member is
            // reversed.
            Assert.Equal("FFFFFF:FFFFRR", beam.FixityA + ":" + beam.FixityB);
        }

        [Fact]
        public void AreaLoadOfArcsIsExportedOnNoPlate()
        {
            Host host = StartWithDocument("frame_metric");
            Document doc = host.UIApplication.ActiveUIDocument.Document;
            var loop = new CurveLoop();
            // Two half-circle arcs of radius 2 around (2, 0, 10) close the loop, so the loop has
            // no straight edge.
            loop.Append(Arc.Create(new XYZ(0, 0, 10), new XYZ(4, 0, 10), new XYZ(2, 2, 10)));
            loop.Append(Arc.Create(new XYZ(4, 0, 10), new XYZ(0, 0, 10), new XYZ(2, -2, 10)));
            using (var t = new Transaction(doc, "load"))
            {
                t.Start();
                AreaLoad.Create(doc, new FilteredElementCollector(doc).OfClass(typeof(Floor)).First().Id, new List<CurveLoop> { loop }, new XYZ(0, 0, -100), null);
                t.Commit();
            }

            // BuildModel assembles the model in memory without posting it, so the pressures can be
            // read straight from it.
            var model = RevitCommandExport.BuildModel(doc);

            // The document's own pressure keeps plate 1, and the arc-bounded load gets plate id 0.
            Assert.Equal("1:0", model.Pressures["1"].PlateId + ":" + model.Pressures["2"].PlateId);
        }

        [Fact]
        public void DoorAtTheWallEndLeavesTheOtherOutlineIds()
        {
            Host host = TestHost.Start();
            JObject file = JObject.Parse(File.ReadAllText(Path.Combine(TestHost.BinFolder, "Data", "frame_metric.rvt")));
            var door = file["Elements"].Single(e => (int)e["Id"] == 20)["BoundaryRect"];
            // Metres divided by 0.3048 give internal feet, so the door now spans x = 5 to 6 m and
            // meets the wall end where node 1 sits at x = 6.
            door[0]["X"] = 5 / 0.3048;
            door[1]["X"] = 6 / 0.3048;
            // The file is written directly and opened with OpenDocumentFile, so
            // StartWithDocument's settings and session reset do not apply here.
            string path = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N") + ".rvt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
            Document doc = host.Application.OpenDocumentFile(path);
            RevitCommandExport.unit_system = "METRIC";
            var nodes = new List<Node> { new Node(1, 6, 4, 0), new Node(21, 0, 4, 0) };

            var plate = new FilteredElementCollector(doc).OfClass(typeof(Wall)).First().ToPlate(nodes, new Dictionary<ElementId, SkyCivAPI.Models.Material>(), doc, 1);

            // The outline keeps node 21 at the untouched end, and node 1 is not in it.
            Assert.Equal("21,6,7", plate.Value.Value.nodesStr);
        }

        [Fact]
        public void ReferencePointMarkGivesTheNodeIndex()
        {
            Host host = TestHost.Start();
            string path = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N") + ".rvt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A minimal document with one reference point whose mark parameter holds the text "7".
            File.WriteAllText(path, @"{""Elements"":[{""$type"":""Autodesk.Revit.DB.ReferencePoint, RevitAPI"",""Id"":1,""Position"":{""X"":0,""Y"":0,""Z"":0},
                ""Parameters"":{""ALL_MODEL_MARK"":{""StorageType"":""String"",""text"":""7""}}}]}");
            Document doc = host.Application.OpenDocumentFile(path);

            // ToNode takes the node index from that mark.
            Assert.Equal(7, ((ReferencePoint)doc.GetElement(new ElementId(1))).ToNode().Index);
        }

        [Fact]
        public void ColumnOffsetsAppliedByTheMergeComeBackOnExport()
        {
            string[] offsets = { "COLUMN_LOCATION_MARK", "COLUMN_TOP_LEVEL_MARK", "COLUMN_TOP_OFFSET_FROM_TAG", "COLUMN_BASE_OFFSET_FROM_TAG", "STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_X", "STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_Y" };
            Host host = StartWithDocument("frame_metric", edit: elements =>
            {
                // Empty offset parameters are added to column 8 so that ApplyOffsets has
                // parameters to write into.
                JObject parameters = new JObject(offsets.Select(p => new JProperty(p, new JObject { ["StorageType"] = "Double" })));
                parameters["COLUMN_ATTACHMENT_JUSTIFICATION"] = new JObject { ["StorageType"] = "String" };
                Element(elements, 8)["Parameters"] = parameters;
            });
            Document doc = host.UIApplication.ActiveUIDocument.Document;
            // The column's flange width, 150 mm, as the merge gives it.
            JObject section = JObject.Parse("{ aux: { polygons: [ { dimensions: { TFw: { value: 150 } } } ] } }");
            using (Transaction t = new Transaction(doc, "Offsets"))
            {
                t.Start();
                // The offsets are applied under de-DE, where a culture-sensitive parse of "0.5"
                // would give 5. The export must still report 0.5.
                UnderDotGroupingCulture(() => OffsetUtil.ApplyOffsets(doc, null, 1 / 0.3048, doc.GetElement(new ElementId(8)), section, StructuralType.Column,
                    new MemberOffsets { Offset_Ax = "0.5", Offset_Bx = "0.25", Offset_Az = "0.2", Offset_Bz = "0.1" }));
                t.Commit();
            }

            Assert.Equal(Result.Succeeded, host.Click("Export"));

            JToken member = PostedModel()["members"]["1"];
            // Each offset must come back through export as exactly the value the merge applied.
            Assert.Equal(new[] { 0.5, 0.25, 0.2, 0.1 }, new[] { "Ax", "Bx", "Az", "Bz" }.Select(k => D(member["offset_" + k])));
        }

        [Fact]
        public void ConcreteColumnWithoutSectionIsSizedFromItsName()
        {
            Host host = StartWithDocument("frame_imperial", edit: elements =>
            {
                // With element 6's section removed, the column has no section data, so its size
                // has to come from the name "11 1/2x12".
                Element(elements, 6).Remove("StructuralSection");
                Element(elements, 8)["Name"] = "11 1/2x12";
                Element(elements, 8)["StructuralMaterialId"] = 4;
            });

            // Export runs inside a DialogCloser with no callback, so the texts of any forms shown
            // are not checked.
            using (new DialogCloser())
            {
                Assert.Equal(Result.Succeeded, host.Click("Export"));
            }

            JToken section = PostedModel()["sections"].Values().Single(s => (string)s["name"] == "11 1/2x12");
            // 11.5 × 12 = 138 for the area, and 11.5 × 12³ / 12 = 1656 for Iy.
            Assert.Equal(new[] { 138, 1656.0 }, new[] { D(section["area"]), D(section["Iy"]) });
        }

        [Fact]
        public void DensityIsReadAsShownUnderADotGroupingCulture()
        {
            Host host = StartWithDocument("frame_metric");
            Document doc = host.UIApplication.ActiveUIDocument.Document;
            RevitCommandExport.unit_system = "METRIC";
            var steel = (Autodesk.Revit.DB.Material)doc.GetElement(new ElementId(2));
            ((PropertySetElement)doc.GetElement(steel.StructuralAssetId)).GetStructuralAsset().Density = UnitUtils.ConvertToInternalUnits(7850.5, UnitTypeId.KilogramsPerCubicMeter);
            double density = 0;

            // Read under de-DE, where a culture-sensitive parse of a shown "7850.5" would give
            // 78505.
            UnderDotGroupingCulture(() => density = MaterialUtil.GetMaterial(doc, 1, steel.Id).Density);

            Assert.Equal(7850.5, density);
        }

        [Fact]
        public void PlatePointsInOnePlaneAreTold()
        {
            // In mm: node 6 is off the plane by a rounding error, node 7 by 10 mm; there is no node 9.
            var nodes = new List<Node> { new Node(1, 0, 0, 0), new Node(2, 6000, 0, 0), new Node(3, 6000, 3000, 0), new Node(4, 0, 3000, 0), new Node(5, 3000, 0, 0), new Node(6, 0, 3000, 0.0001), new Node(7, 0, 3000, 10) };

            // Ids may be separated by ", ", and id 9 has no node, yet the check must still
            // succeed.
            Assert.True(PlateUtil.IsPlatePointsInSamePlane("1, 2, 3, 4, 9", nodes));
            Assert.False(PlateUtil.IsPlatePointsInSamePlane("1, 2, 3, 7", nodes));
            // Node 5 lies on edge 1-2, and an extra point on an edge still counts as in-plane.
            Assert.True(PlateUtil.IsPlatePointsInSamePlane("1,5,2,3,4", nodes));
            // Node 6 being off by 0.0001 counts as in-plane, while node 7 at 10 mm makes the
            // previous set fail.
            Assert.True(PlateUtil.IsPlatePointsInSamePlane("1,2,3,6", nodes));
        }

        [Fact]
        public void OpeningCornersAreTakenOntoTheWallPlaneOnce()
        {
            // Opening and wall on y = 2 up to rounding errors; a wall line along x shares y and z.
            var opening = new List<XYZ> { new XYZ(1, 2, 1), new XYZ(2, 2 + 1e-12, 1), new XYZ(2, 2, 2), new XYZ(1, 2 - 1e-12, 2) };
            var wall = new List<XYZ> { new XYZ(0, 2, 0), new XYZ(6, 2 + 1e-12, 0), new XYZ(6, 2, 3), new XYZ(0, 2 - 1e-12, 3) };
            var line = new List<XYZ> { new XYZ(0, 2, 0), new XYZ(6, 2, 0) };

            foreach (var outline in new[] { wall, line })
            {
                // Y is rounded to six places to drop the 1e-12 noise; X and Z are printed
                // unrounded, so they must come out exact. Each corner must appear once, in order,
                // for both the wall and the line.
                Assert.Equal("1 2 1;2 2 1;2 2 2;1 2 2", string.Join(";", OpeningUtil.GetCenterlinesPoints(outline, opening).Select(p => p.X + " " + Math.Round(p.Y, 6) + " " + p.Z)));
            }
        }

        [Fact]
        public void PointWhosePartsSumWithRoundingErrorIsOnTheMember()
        {
            // The 0.1 point splits the 0.3 segment into 0.1 and 0.2. In doubles 0.1 + 0.2 gives
            // 0.30000000000000004, so an exact comparison of the parts with the whole would fail.
            Assert.True(MemberUtil.IsPointOnLine(XYZ.Zero, new XYZ(0.3, 0, 0), new XYZ(0.1, 0, 0)));
        }
    }
}
