/*
 * Checks member design end to end. Design/Start Member Design sends the portal frame to the
 * service at the fixture's address and writes the design results beside the document. Design
 * Results/Tabular shows, filters, exports and links those results, and Design Results/Visual
 * places coloured ratio labels. Each test works on its own copy of Data/Portal.rvt in a new
 * temporary folder, optionally with Data/Design.json already saved as its design results. Dialogs
 * are answered and closed through DialogCloser callbacks, and the remaining tests call
 * DesignDisplayUtil on the JSON directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using Document = Autodesk.Revit.DB.Document;
using FilteredElementCollector = Autodesk.Revit.DB.FilteredElementCollector;
using TextNote = Autodesk.Revit.DB.TextNote;
using XYZ = Autodesk.Revit.DB.XYZ;
using BuiltInParameter = Autodesk.Revit.DB.BuiltInParameter;
using ElleTro;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using RevitHost;
using Xunit;

namespace ElleTro.Tests
{
    public class DesignTests : IClassFixture<AnalysisServiceFixture>
    {
        /// <summary>
        /// Shares the analysis server fixture and points the process-wide S3D_API_URL at its v3
        /// address before every test.
        /// </summary>
        public DesignTests(AnalysisServiceFixture fixture)
        {
            Environment.SetEnvironmentVariable("S3D_API_URL", fixture.Server.Url + "v3");
        }

        private static string DataFile(string name)
        {
            return Path.Combine(TestHost.BinFolder, "Data", name);
        }

        /// <summary>
        /// Copies Data/Portal.rvt (analytical members 1 and 3 as columns, 2 as the beam between
        /// their tops) into a new folder, with Data/Design.json as its design results when asked.
        /// </summary>
        private static string SavedPortal(bool designed = false, string extension = ".rvt")
        {
            // A GUID folder per call keeps each test's results and exported workbooks apart, which
            // the Directory.GetFiles(...).Single() lookups depend on.
            string folder = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string model = Path.Combine(folder, "portal" + extension);
            File.Copy(DataFile("Portal.rvt"), model);
            if (designed)
            {
                // Saving Design.json at DesignResultsFile.GetPath(model) makes a test start as if
                // the design had already run.
                File.Copy(DataFile("Design.json"), DesignResultsFile.GetPath(model));
            }
            return model;
        }

        /// <summary>Picks the design code in the design input form before the closer closes it.</summary>
        private static void PickCode(Form form)
        {
            // SingleOrDefault leaves forms with no combo box untouched.
            ComboBox codes = form.Controls.OfType<ComboBox>().SingleOrDefault();
            if (codes != null)
            {
                codes.SelectedItem = "EN_1993-1-1-2005";
            }
        }

        [Fact]
        public void StartMemberDesignWritesTheDesignResultsBesideTheModel()
        {
            Host host = TestHost.Start();
            string model = SavedPortal();
            host.Open(model);
            RevitApp.box_settings.username = "u";
            RevitApp.box_settings.token_ID = "k";

            // PickCode chooses EN_1993-1-1-2005 in the input form before it closes, and the saved
            // design_code then echoes that choice.
            using (new DialogCloser(PickCode))
            {
                Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, host.Click("Design/Start Member Design"));
            }

            JObject design = DesignResultsFile.Read(model);
            Assert.Equal("EN_1993-1-1-2005", (string)design["design_code"]);
            // member_checks holds one object per check, each keyed by member id, and all three
            // portal members appear under axial.
            Assert.Equal(new[] { "1", "2", "3" }, ((JObject)design["member_checks"]["axial"]).Properties().Select(p => p.Name));
            Assert.NotNull(SessionContext.lastSessionId);
        }

        [Fact]
        public void StartMemberDesignSendsNothingWithoutACodeAndShowsTheErrorFormWhenRefused()
        {
            Host host = TestHost.Start();
            string model = SavedPortal();
            host.Open(model);
            var forms = new List<string>();

            // The callback only records form names and picks no code, so the command stops at the
            // input form with Cancelled.
            using (new DialogCloser(form => forms.Add(form.GetType().Name)))
            {
                Assert.Equal(Autodesk.Revit.UI.Result.Cancelled, host.Click("Design/Start Member Design"));
            }
            Assert.Equal(new[] { "S3DDesignInputForm" }, forms);

            // The settings of config.json hold no username or key, which the service refuses.
            var errors = new List<string>();
            using (new DialogCloser(form =>
            {
                PickCode(form);
                errors.AddRange(form.Controls.OfType<LinkLabel>().Select(l => l.Text));
            }))
            {
                Assert.Equal(Autodesk.Revit.UI.Result.Failed, host.Click("Design/Start Member Design"));
            }
            Assert.StartsWith("Authentication failed: a username and an API key are required. Need help? Visit Here", errors.Single());
            // A refused design must not create the design results file.
            Assert.False(File.Exists(DesignResultsFile.GetPath(model)));
        }

        [Theory]
        [InlineData(".rvt")]
        [InlineData(".RVT")]
        public void TabularShowsARowPerMemberFiltersByStatusDownloadsTheWorkbookAndOpensAReport(string extension)
        {
            Host host = TestHost.Start();
            string model = SavedPortal(designed: true, extension);
            host.Open(model);

            host.Click("Design Results/Tabular");

            Form form = Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "S3DDesignResultsForm");
            DataGridView grid = (DataGridView)form.Controls.Find("mesDesRatDataGrid", true).Single();
            DataView rows = ((DataTable)grid.DataSource).DefaultView;
            Assert.Equal(new[] { "1", "2", "3" }, rows.Cast<DataRowView>().Select(r => (string)r["Member ID(s)"]));
            // Row index 2 is member 3, whose combined ratio 1.2 is shown as text.
            Assert.Equal("1.2", rows[2]["Combined Axial & Moment"]);
            Assert.Equal(new[] { "Pass", "Pass", "Fail" }, rows.Cast<DataRowView>().Select(r => (string)r["Status"]));

            var colours = new List<Color>();
            // Reading FormattedValue raises CellFormatting, so the handler records the back colour
            // each read cell would get.
            grid.CellFormatting += (sender, e) => colours.Add(e.CellStyle.BackColor);
            Assert.Equal("Download Report", grid.Rows[0].Cells[10].FormattedValue);
            // The colour recorded for the report cell is dropped, so only the Status cell's colour
            // is checked.
            colours.Clear();
            Assert.Equal("Fail", grid.Rows[2].Cells[9].FormattedValue);
            Assert.Equal(Color.Red, colours.Single());

            // Typing in the Status filter box narrows the view to member 3.
            form.Controls.Find("Status", true).OfType<TextBox>().Single().Text = "Fail";
            Assert.Equal(new[] { "3" }, rows.Cast<DataRowView>().Select(r => (string)r["Member ID(s)"]));

            using (var dialogs = new DialogCloser())
            {
                // The export button is the only button beside the grid; the export follows the
                // filtered view, so sheet row 2, the first row under the header, holds member 3's
                // Fail.
                grid.Parent.Controls.OfType<Button>().Single().PerformClick();
                string workbook = Directory.GetFiles(Path.GetDirectoryName(model), "portal_SeldeZa_MemberDesignReport_*.xlsx").Single();
                Assert.Equal("Data Exported Successfully At " + workbook, dialogs.Texts.Single());
                using (var book = new XLWorkbook(workbook))
                {
                    // Column 10 in Excel's 1-based numbering is Status, which is index 9 in the
                    // grid.
                    Assert.Equal("Status", book.Worksheet("Member Design Ratios").Cell(1, 10).GetString());
                    Assert.Equal("Fail", book.Worksheet("Member Design Ratios").Cell(2, 10).GetString());
                }
            }

            // A click on the header text, which Windows reports with row -1, opens nothing.
            form.GetType().GetMethod("dataGridView1_CellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(10, -1) });
            // OnCellContentClick is protected, so reflection raises CellContentClick for row 0,
            // which under the Fail filter is member 3, and that member's report link is opened.
            Assert.Equal("http://127.0.0.1/reports/member_3.pdf", TestHost.OpenedLink(() =>
                typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(10, 0) })));
            form.Close();
        }

        [Fact]
        public void TabularTellsTheUserWhenTheModelHasNoDesignResults()
        {
            Host host = TestHost.Start();
            host.Open(SavedPortal());
            using (var dialogs = new DialogCloser())
            {
                // With no design file, the command cancels and only tells the user why.
                Assert.Equal(Autodesk.Revit.UI.Result.Cancelled, host.Click("Design Results/Tabular"));
                Assert.Equal(DesignResultsFile.NoResultsMessage, dialogs.Texts.Single());
            }
        }

        [Fact]
        public void RatioRowsAndStatusComeFromTheDesignJson()
        {
            JObject design = JObject.Parse(File.ReadAllText(DataFile("Design.json")));

            // GetRatioList gives the header, one string row per member, the report links by member
            // id and the largest ratio of each member.
            DesignDisplayUtil.GetRatioList(design, out List<string> columns, out List<string[]> rows, out Dictionary<string, string> reports, out Dictionary<string, double> max);

            Assert.Equal(new[] { "Member ID(s)", "Axial", "Moment Z", "Moment Y", "Shear Z", "Shear Y", "Combined Axial & Moment", "Slenderness", "Displacement", "Status", "Report" }, columns);
            // rows[1] is member 2: its Slenderness reads 'Not Required' and its Report cell
            // 'Download-2', which carries the member id.
            Assert.Equal(new[] { "2", "0", "0.25", "0.3", "0.35", "0.4", "0.45", "Not Required", "1", "Pass", "Download-2" }, rows[1]);
            // A ratio of exactly 1 passes; only a ratio above 1 fails.
            Assert.Equal(new[] { "Pass", "Pass", "Fail" }, rows.Select(r => r[9]));
            // Member 2's largest ratio, 1.0, comes from Displacement.
            Assert.Equal(new Dictionary<string, double> { { "1", 0.45 }, { "2", 1.0 }, { "3", 1.2 } }, max);
            Assert.Equal("http://127.0.0.1/reports/member_3.pdf", reports["3"]);

            // Checks listed in another order, under a culture with a decimal comma.
            JObject checks = (JObject)design["member_checks"];
            JProperty axial = checks.Property("axial");
            axial.Remove();
            // Moving axial to the end changes the JSON order; the columns must stay the same, so
            // the column order does not follow the JSON.
            checks.Add(axial);
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            DesignDisplayUtil.GetRatioList(design, out List<string> sameColumns, out rows, out reports, out max);
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(columns, sameColumns);
            // Ratios are formatted with the current culture, so 0.25 becomes '0,25', while the
            // statuses and the numeric maxima do not change.
            Assert.Equal(new[] { "2", "0", "0,25", "0,3", "0,35", "0,4", "0,45", "Not Required", "1", "Pass", "Download-2" }, rows[1]);
            Assert.Equal(new[] { "Pass", "Pass", "Fail" }, rows.Select(r => r[9]));
            Assert.Equal(1.2, max["3"]);
        }

        [Fact]
        public void VisualLabelsEachMemberWithItsRatioAndReplacesEarlierLabels()
        {
            Host host = TestHost.Start();
            string model = SavedPortal(designed: true);
            Document doc = host.Open(model);
            RevitApp.box_settings.username = "u";
            RevitApp.box_settings.token_ID = "k";
            // The analysis runs first so that an analysis results file exists beside the model;
            // GetVisualResults below also reads its model.
            host.Click("Analysis/Linear Static");

            // The callback chooses which ratio the labels show.
            using (new DialogCloser(form => form.Controls.OfType<ComboBox>().Single().SelectedItem = "Combined Axial & Moment"))
            {
                Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, host.Click("Design Results/Visual"));
                // One bold label per member, two at height 5 and one at height 10; here 1 and 1.2
                // show red and 0.45 shows blue.
                Assert.Equal(new[] { "(0, 0, 5) 0.45 blue", "(10, 0, 10) 1 red", "(20, 0, 5) 1.2 red" }, Labels(doc));
                // A node label of the default note type, which the design labels leave alone.
                new ModelTaggerService().TagPoints(doc, host.UIApplication.ActiveUIDocument, new Dictionary<string, XYZ> { { "9", XYZ.Zero } }, 0);

                JObject design = DesignResultsFile.Read(model);
                // Member 3's combined check is lowered to 0.5 and saved, so the second run must
                // show a changed label for it.
                design["member_checks"]["combined"]["3"] = 0.5;
                File.WriteAllText(DesignResultsFile.GetPath(model), design.ToString());
                Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, host.Click("Design Results/Visual"));
            }
            // There are still three labels, because the second run replaced the earlier ones
            // rather than adding to them, and member 3's label is now blue.
            Assert.Equal(new[] { "(0, 0, 5) 0.45 blue", "(10, 0, 10) 1 red", "(20, 0, 5) 0.65 blue" }, Labels(doc));
            TextNote node = new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>().Single(t => t.Text == "9");
            // The node label '9' keeps its own note type, 2.5mm Arial.
            Assert.Equal("2.5mm Arial", node.TextNoteType.Name);

            // A member missing from the analysed model gets no node values.
            JObject analysed = AnalysisResultsFile.Read(model).model;
            ((JObject)analysed["members"]).Remove("1");
            // OrderBy sorts the remaining values, so the order of the dictionary does not matter.
            Assert.Equal(new[] { 0.65, 1, 1 }, DesignDisplayUtil.GetVisualResults(DesignResultsFile.Read(model), analysed).DisplayDict.Values.OrderBy(v => v));
        }

        /// <summary>The bold design labels in the document: position in feet, rounded, text and colour.</summary>
        private static IEnumerable<string> Labels(Document doc)
        {
            // Only bold note types named SeldeZaDesignNote… count; coordinates are rounded to six
            // places so that floating error cannot break the string match; LINE_COLOR 255 is pure
            // red in Revit's packed colour integer, with red in the low byte; and the strings are
            // sorted so that creation order does not matter.
            return new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>()
                .Where(t => t.TextNoteType.Name.StartsWith("SeldeZaDesignNote") && t.TextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD).AsInteger() == 1)
                .Select(t => $"({Math.Round(t.Coord.X, 6)}, {Math.Round(t.Coord.Y, 6)}, {Math.Round(t.Coord.Z, 6)}) {t.Text} {(t.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).AsInteger() == 255 ? "red" : "blue")}")
                .OrderBy(l => l);
        }
    }
}
