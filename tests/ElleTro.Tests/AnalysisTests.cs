/*
 * Drives the add-in's structural analysis and its results tables end to end against a local
 * analysis server that the class fixture runs. Some tests start the test host, open a saved
 * document and click ribbon buttons. Others build a results file directly with Analyse and pass
 * its model and results to the table builders or to a results form. Analyse posts a generated JSON
 * model, writes the reply beside a document path and reads it back, so every table is built from
 * what the results file keeps. Forms opened by clicks are found through Application.OpenForms, and
 * dialogs are read and closed through DialogCloser.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using NorteTec.Forms;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using RevitHost;
using SkyCivAPI.Models;
using Xunit;

namespace ElleTro.Tests
{
    public class AnalysisTests : IClassFixture<AnalysisServiceFixture>
    {
        private readonly AnalysisServiceFixture fixture;

        /// <summary>
        /// xUnit builds a new instance for each test, so the variable is pointed at the shared
        /// fixture server's v3 address before every test; an environment variable is process-wide
        /// and outlives the test.
        /// </summary>
        public AnalysisTests(AnalysisServiceFixture fixture)
        {
            this.fixture = fixture;
            Environment.SetEnvironmentVariable("S3D_API_URL", fixture.Server.Url + "v3");
        }

        /// <summary>
        /// A JSON model of three members and a row of plates over nodes 1..8 and 9..16, loaded at
        /// node 4; with its self weight that gives the load cases LC1 and LW1.
        /// </summary>
        private static string Model(int plates)
        {
            // Node n sits at x = (n-1) % 8 and y = (n-1) / 8 in integer division, with z = 3: node
            // 1 is at (0,0), node 8 at (7,0), node 9 at (0,1) and node 16 at (7,1).
            var nodes = Enumerable.Range(1, 16).Select(n => $@"""{n}"":{{""x"":{(n - 1) % 8},""y"":{(n - 1) / 8},""z"":3}}");
            // Plate p spans one cell between the two rows: plate 1 uses nodes 1,2,10,9, and plate
            // 7 uses 7,8,16,15, the last plate the 16 nodes allow.
            var plateList = Enumerable.Range(1, plates).Select(p => $@"""{p}"":{{""nodes"":""{p},{p + 1},{p + 9},{p + 8}"",""thickness"":200}}");
            return @"{""settings"":{""units"":{""length"":""m""},""vertical_axis"":""Z""},""nodes"":{" + string.Join(",", nodes) + @"},
                ""members"":{""1"":{""node_A"":1,""node_B"":2},""2"":{""node_A"":2,""node_B"":3},""3"":{""node_A"":9,""node_B"":10}},
                ""supports"":{""1"":{""node"":1,""restraint_code"":""FFFFFF""},""2"":{""node"":9,""restraint_code"":""FFFRRR""}},
                ""point_loads"":{""1"":{""node"":4,""x_mag"":0,""y_mag"":0,""z_mag"":-20,""load_group"":""LC1""}},
                ""self_weight"":{""1"":{""load_group"":""LW1""}},""plates"":{" + string.Join(",", plateList) + "}}";
        }

        /// <summary>Analyses the model on the stand-in service and keeps the reply beside model.</summary>
        private AnalysisResultsFile Analyse(string model, int plates)
        {
            // The client posts to the fixture server, and .Result blocks until the reply has
            // arrived.
            var client = new SkyCivLocalClient(fixture.Server.Url + "v3");
            // The model argument is only the document path that decides where the results file
            // goes; the JSON sent always comes from Model(plates), and plates are flagged for
            // meshing only when there is at least one.
            var input = new APIInputData { UserName = "u", Key = "k", JsonModel = Model(plates), AnalysisType = "linear", MeshGranularity = "2", PlatesIncluded = plates > 0 };
            SkyCivAPIResponse reply = client.PostForAnalysis(client.GenerateAnalysisRequestObject(input), 1).Result;
            // The reply is written and then read back, so the caller sees the results as the file
            // stores them.
            AnalysisResultsFile.Write(model, reply);
            return AnalysisResultsFile.Read(model);
        }

        /// <summary>Analyses a one-plate model beside a new saved document, opens it and clicks Analysis Results ▸ Tabular.</summary>
        private S3DResultsForm ShowTabular(out string model, string extension = ".rvt")
        {
            Host host = TestHost.Start();
            // The saved blank document's path is reused with the extension swapped, and a new
            // project document is saved under it, so the same test can run with '.RVT' as well as
            // '.rvt'.
            model = Path.ChangeExtension(TestHost.SaveBlankDocument(host, "frame"), extension);
            host.Application.NewProjectDocument("frame").SaveAs(model);
            // The results file is written before the document is opened and the button is clicked,
            // so it is already beside the document when Tabular runs.
            Analyse(model, 1);
            host.Open(model);
            host.Click("Analysis Results/Tabular");
            // Last takes the most recently opened results form if more than one is open.
            return Application.OpenForms.OfType<S3DResultsForm>().Last();
        }

        private static DataView Table(Form form, string name)
        {
            // Find searches nested controls, and Single throws unless exactly one control has this
            // name; DefaultView is returned so that counts reflect any row filter the form
            // applies.
            return ((DataTable)((DataGridView)form.Controls.Find(name, true).Single()).DataSource).DefaultView;
        }

        private static Host StartWithFrame(string username)
        {
            Host host = TestHost.Start();
            // An empty username is what RefusedModelShowsTheAnalysisErrorForm passes to have the
            // service refuse the request.
            RevitApp.box_settings = new DialogSettings { username = username, token_ID = "key" };
            // The sample frame_metric.rvt from the Data folder is copied to a path beside the
            // saved blank document, so the results file written later lands in that folder.
            string model = Path.Combine(Path.GetDirectoryName(TestHost.SaveBlankDocument(host, "frame_metric")), "frame_metric.rvt");
            File.Copy(Path.Combine(TestHost.BinFolder, "Data", "frame_metric.rvt"), model, true);
            host.Open(model);
            return host;
        }

        [Theory]
        [InlineData("Analysis/Linear Static")]
        [InlineData("Analysis/Linear Static + Buckling")]
        [InlineData("Analysis/Non-Linear Static")]
        public void AnalysisButtonWritesTheResultsFileAndEnablesAnalysisResults(string button)
        {
            Host host = StartWithFrame("tester");
            string model = host.UIApplication.ActiveUIDocument.Document.PathName;

            // Each of the three analysis buttons must write the same kind of results file.
            Assert.Equal(Result.Succeeded, host.Click(button));

            AnalysisResultsFile analysis = AnalysisResultsFile.Read(model);
            // The model kept in the file has three members, and a non-empty meshed_plates shows
            // that its plates were meshed for the analysis.
            Assert.Equal(3, analysis.model["members"].Count());
            Assert.NotEmpty(analysis.model["meshed_plates"]);
            Assert.Contains("LC1", analysis.results.Properties().Select(p => (string)p.Value["name"]));
            Assert.EndsWith(".pdf", (string)analysis.report["download_link"]);
            // The view link must end in the session id of this run, as read from SessionContext.
            Assert.EndsWith("/view/" + SessionContext.lastSessionId, (string)analysis.report["view_link"]);
            Assert.True(host.Ribbon().First(e => e.Path == "Analysis Results/Tabular").Enabled);
        }

        [Fact]
        public void RefusedModelShowsTheAnalysisErrorForm()
        {
            Host host = StartWithFrame("");
            var messages = new List<string>();

            // DialogCloser runs the callback on each dialog before closing it; here the callback
            // gathers the link-label texts, which is where the error form shows its message.
            using (new DialogCloser(form => messages.AddRange(form.Controls.OfType<LinkLabel>().Select(l => l.Text))))
            {
                Assert.Equal(Result.Failed, host.Click("Analysis/Linear Static"));
            }

            Assert.StartsWith("Authentication failed", messages.Single());
            // A refused request must leave no results file beside the document.
            Assert.False(File.Exists(AnalysisResultsFile.GetPath(host.UIApplication.ActiveUIDocument.Document.PathName)));
        }

        [Fact]
        public void TabularShowsEachTableWithItsLoadCaseFilter()
        {
            S3DResultsForm form = ShowTabular(out _);
            Assert.Equal(new[] { "Reactions", "Member End Forces", "Nodal Displacements", "Member Displacements", "Member Stresses", "Member Peak Results",
                "Principal Stress & Von Mises", "Bending & Shear Stress", "Membrane  & Shear Forces", "Plate Global Moments", "Downloads" },
                form.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(t => t.Text));
            // Reactions: 2 supports (nodes 1 and 9) × 2 load cases (LC1, LW1) = 4 rows.
            Assert.Equal(4, Table(form, "reactionDataGrid").Count);
            DataView forces = Table(form, "memberForceDataGrid");
            // Member end forces: 3 members × 2 end stations × 2 load cases = 12 rows.
            Assert.Equal(12, forces.Count);
            // Find returns every control named 'Load Case', and the second is taken as the
            // member-forces filter; typing 'LW' narrows the view to LW1's 6 rows, half of the 12.
            form.Controls.Find("Load Case", true)[1].Text = "LW";
            Assert.Equal(new[] { "LW1" }, forces.Cast<DataRowView>().Select(r => (string)r["Load Case"]).Distinct());
            Assert.Equal(6, forces.Count);
            form.Close();
        }

        [Theory]
        [InlineData(".rvt")]
        [InlineData(".RVT")]
        public void ExportToExcelWritesOneSheetPerChosenTableBesideTheModel(string extension)
        {
            S3DResultsForm form = ShowTabular(out string model, extension);
            TabControl tabs = form.Controls.OfType<TabControl>().Single();
            // The last tab, Downloads, holds the table checkboxes and the export button.
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Last();
            ((CheckBox)form.Controls.Find("reactionsCheckBox", true).Single()).Checked = true;
            ((CheckBox)form.Controls.Find("plateMomentCheckBox", true).Single()).Checked = true;

            using (DialogCloser dialogs = new DialogCloser())
            {
                // Trim lets the match ignore any spaces around the caption.
                tabs.SelectedTab.Controls.OfType<Button>().Single(b => b.Text.Trim() == "Export To Excel").PerformClick();
                Assert.StartsWith("Data Exported Successfully", dialogs.Texts.Single());
            }
            form.Close();

            // The workbook sits in the document's folder and takes its name from the document name
            // without the extension, 'frame', whatever case the extension has.
            string workbook = Directory.GetFiles(Path.GetDirectoryName(model), "frame_SeldeZa_Report_*.xlsx").Single();
            using (var excel = new ClosedXML.Excel.XLWorkbook(workbook))
            {
                // Only the two checked tables become sheets.
                Assert.Equal(new[] { "Reactions", "Plate Global Moments" }, excel.Worksheets.Select(w => w.Name));
                var reactions = excel.Worksheet("Reactions");
                Assert.Equal("Load Case", reactions.Cell(1, 1).GetString());
                // Row 1 is the header, so Skip(1) leaves the four reaction rows: the two supports
                // under LC1, then the same two under LW1.
                Assert.Equal(new[] { "LC1", "LC1", "LW1", "LW1" }, reactions.Column(1).CellsUsed().Skip(1).Select(c => c.GetString()));
            }
        }

        [Fact]
        public void ViewResultsLinkOpensTheResultsPage()
        {
            S3DResultsForm form = ShowTabular(out string model);
            LinkLabel view = (LinkLabel)form.Controls.Find("view_link", true).Single();
            // OnLinkClicked is protected, so it is called through reflection to raise LinkClicked
            // as a user click would; OpenedLink returns the address the form asked to open.
            MethodInfo click = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);

            string opened = TestHost.OpenedLink(() => click.Invoke(view, new object[] { new LinkLabelLinkClickedEventArgs(view.Links[0]) }));
            form.Close();

            Assert.Equal((string)AnalysisResultsFile.Read(model).report["view_link"], opened);
        }

        [Fact]
        public void MemberTablesGiveARowPerMemberAndStationInHeaderOrder()
        {
            string model = TestHost.SaveBlankDocument(TestHost.Start(), "frame");
            AnalysisResultsFile analysis = Analyse(model, 0);
            JToken forces = analysis.results.Properties().First().Value["member_forces"];
            // Member 2 runs from node 2 to node 3; its '0.0' and '100.0' stations in the first
            // load case, LC1, are overwritten with known values.
            forces["torsion"]["2"] = new JObject { ["0.0"] = 6.5, ["100.0"] = -6 };
            forces["bending_moment_y"]["2"] = new JObject { ["0.0"] = 7, ["100.0"] = -7 };
            forces["bending_moment_z"]["2"] = new JObject { ["0.0"] = 8, ["100.0"] = -8 };

            // Under a culture with a decimal comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Keys such as '0.0' must still be read correctly under de-DE, which uses a decimal
            // comma; the culture is put back right after the call.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            DataTable table = MemberDisplayUtil.GetMemberForceDataTable(S3DResultDisplayUtil.GetMemberNodeMapping(analysis.model), analysis.results);
            CultureInfo.CurrentCulture = culture;

            Assert.Equal(12, table.Rows.Count);
            DataRow[] member2 = table.Select("[Load Case] = 'LC1' AND [Member Number] = 2");
            // Station 0.0 maps to node_A (2) and station 100.0 to node_B (3), giving one row per
            // station in that order.
            Assert.Equal(new object[] { 2.0, 3.0 }, member2.Select(r => r["Node Number"]));
            Assert.Equal(new object[] { 6.5, -6.0 }, member2.Select(r => r["Torsion (kN-m)"]));
            Assert.Equal(new object[] { 7.0, -7.0 }, member2.Select(r => r["Moment Y (kN-m)"]));
            Assert.Equal(new object[] { 8.0, -8.0 }, member2.Select(r => r["Moment Z (kN-m)"]));
        }

        [Fact]
        public void TablesLeaveTheNodesOfAMemberMissingFromTheModelEmpty()
        {
            string model = TestHost.SaveBlankDocument(TestHost.Start(), "frame");
            AnalysisResultsFile analysis = Analyse(model, 0);
            Dictionary<string, string> memberNodes = S3DResultDisplayUtil.GetMemberNodeMapping(analysis.model);
            // Member 1's node pair is moved to key 4, a member the model does not have, so lookups
            // for member 1 find no nodes.
            memberNodes["4"] = memberNodes["1"];
            memberNodes.Remove("1");

            DataTable nodal = NodeDisplayUtil.GetNodalDisplacementsTable(memberNodes, analysis.results);

            // Both of member 1's rows keep an empty Node Number (DBNull) rather than failing, and
            // the stresses table only has to be built.
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, nodal.Select("[Load Case] = 'LC1' AND [Member Number] = 1").Select(r => r["Node Number"]));
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, MemberDisplayUtil.GetMemberForceDataTable(memberNodes, analysis.results).Select("[Member Number] = 1").Take(2).Select(r => r["Node Number"]));
            Assert.NotNull(MemberDisplayUtil.GetMemberStressesDataTable(memberNodes, analysis.results));
        }

        [Fact]
        public void PeakTableGivesMinAndMaxRowsUnderEachLoadCase()
        {
            string model = TestHost.SaveBlankDocument(TestHost.Start(), "frame");
            AnalysisResultsFile analysis = Analyse(model, 0);
            // The last load case is LW1, so its displacement_x peaks become -1.5 and 2.5.
            analysis.results.Properties().Last().Value["member_peak_results"]["displacement_x"] = new JObject { ["min"] = -1.5, ["max"] = 2.5 };

            DataTable table = MemberDisplayUtil.GetMemberPeakResultsDataTable(S3DResultDisplayUtil.GetMemberNodeMapping(analysis.model), analysis.results);

            // Each load case contributes a row that names it, followed by a Min row and a Max row,
            // so rows 4 and 5 are LW1's Min and Max.
            Assert.Equal(new object[] { "LC1", "Min", "Max", "LW1", "Min", "Max" }, table.Rows.Cast<DataRow>().Take(6).Select(r => r["Load Case"]));
            Assert.Equal(new object[] { -1.5, 2.5 }, new[] { table.Rows[4]["Displacement X (mm)"], table.Rows[5]["Displacement X (mm)"] });
        }

        [Fact]
        public void PlateTablesGiveMinAndMaxPerParentPlate()
        {
            string model = TestHost.SaveBlankDocument(TestHost.Start(), "frame");
            AnalysisResultsFile analysis = Analyse(model, 7);
            // The children of parent plate 7 are picked from the meshed plates, and two of them
            // get a known moment_x minimum and maximum in the first load case.
            string[] children = analysis.model["meshed_plates"].Cast<JProperty>().Where(p => (string)p.Value["parent_plate"] == "7").Select(p => p.Name).ToArray();
            JToken loadCase = analysis.results.Properties().First().Value;
            loadCase["plate_minimums"]["moment_x"][children[0]] = -3;
            loadCase["plate_maximums"]["moment_x"][children[1]] = 5;

            using (var form = new S3DResultsForm(analysis.model, analysis.results, analysis.report, model))
            {
                DataTable moments = Table(form, "plateGlobalMomDataGrid").Table;
                // Two load cases of 15 labelled rows each, and the same count holds in each of the
                // three parent-plate tables.
                Assert.Equal(2 * 15, moments.Select("[Load Case] IS NOT NULL").Length);
                // Plate 7's Min row takes the -3 set on one child and its Max row takes the 5 set
                // on another, so each parent's rows gather the extremes of its meshed children.
                Assert.Equal(new object[] { -3.0, 5.0 }, moments.Select("[Plate ID] = 7").Take(2).Select(r => r["Moment X (kN-m)"]));
                Assert.Equal(2 * 15, Table(form, "plateBenShearStrDataGrid").Table.Select("[Load Case] IS NOT NULL").Length);
                Assert.Equal(2 * 15, Table(form, "plateMemShearStrDataGrid").Table.Select("[Load Case] IS NOT NULL").Length);
            }

            // Four rows per meshed plate and load case in the nodal tables.
            Type plates = typeof(S3DResultDisplayUtil).Assembly.GetType("NorteTec.Util.PlateDisplayUtil");
            // GetMethod(name) finds only public methods, and Invoke with a null target requires
            // them to be static; the null arguments fill the leading parameters.
            Func<string, object[], int> rows = (name, args) => ((DataTable)plates.GetMethod(name).Invoke(null, args)).Rows.Count;
            // Here 28 is the number of meshed plates made from the seven plates at mesh
            // granularity 2, and that count is multiplied by the two load cases.
            Assert.Equal(2 * 28 * 4, rows("GetPlateDisplacementDataTable", new object[] { null, null, analysis.results }));
            Assert.Equal(2 * 28 * 4, rows("GetPlateForcesDataTable", new object[] { null, analysis.results }));
            Assert.Equal(2 * 28 * 4, rows("GetPlateNodalMomentsDataTable", new object[] { null, analysis.results }));
        }
    }
}
