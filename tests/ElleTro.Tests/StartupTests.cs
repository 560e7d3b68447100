/*
 * Drives the add-in through the test host to check startup and the ribbon commands. Each test
 * starts a fresh host from the manifest, and most then open a blank saved project. The checks read
 * ribbon entries, RevitApp statics, dialog texts and the opened link.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElleTro.Graphics;
using RevitHost;
using Xunit;

namespace ElleTro.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupBuildsTheRibbonFromConfig()
        {
            Host host = TestHost.Start();

            // Each entry becomes its path plus " (disabled)" when it is off, so order and state
            // are compared in one array.
            string[] ribbon = host.Ribbon().Select(e => e.Path + (e.Enabled ? "" : " (disabled)")).ToArray();
            Assert.Equal(new[]
            {
                "SeldeZa", "Export",
                "Analysis/Linear Static", "Analysis/Linear Static + Buckling", "Analysis/Non-Linear Static",
                "Analysis Results/Tabular (disabled)", "Analysis Results/Visual (disabled)", "Analysis Results/Visibility of Elements(3D View) (disabled)",
                "Design/Start Member Design",
                "Design Results/Tabular", "Design Results/Visual",
                "Push to S3D", "Merge Into Revit", "Settings"
            }, ribbon);
            Assert.Equal(TestHost.BinFolder + "\\SeldeZa_settings\\icons\\export.png", RevitApp.export_logo_path);
            Assert.Equal(new[] { "NorteTec.Commands.ChangeOrientationCommand", "NorteTec.Commands.SkeletonAnalysisVisualizationCommand" }, host.UnplacedCommands);
        }

        [Fact]
        public void OpeningAnAnalysedDocumentEnablesAnalysisResults()
        {
            Host host = TestHost.Start();
            string model = TestHost.SaveBlankDocument(host, "frame");

            host.Open(model);
            Assert.False(host.Ribbon().First(e => e.Path == "Analysis Results/Tabular").Enabled);

            // The reopen looks for a file named after the model with _analysis.json in place of
            // .rvt. Its contents here are only an empty object.
            File.WriteAllText(model.Replace(".rvt", "_analysis.json"), "{}");
            host.Open(model);
            Assert.True(host.Ribbon().First(e => e.Path == "Analysis Results/Tabular").Enabled);
        }

        [Fact]
        public void StartupWithoutConfigShowsItsMessage()
        {
            string config = Path.Combine(TestHost.BinFolder, "SeldeZa_settings", "config.json");
            // Moving config.json aside makes startup miss it. The finally block puts it back so
            // that later tests, which run one at a time, start normally.
            File.Move(config, config + ".away");
            try
            {
                using (DialogCloser dialogs = new DialogCloser())
                {
                    TestHost.Start();
                    Assert.Contains("Could not find config file", dialogs.Texts);
                }
            }
            finally
            {
                File.Move(config + ".away", config);
            }
        }

        [Fact]
        public void SettingsAreKeptForTheNextCommand()
        {
            Host host = TestHost.Start();
            host.Open(TestHost.SaveBlankDocument(host, "frame"));

            host.Click("Settings");
            // Controls are found by name and filled in. Save must copy them into
            // RevitApp.box_settings and close the form.
            SettingsForm form = Application.OpenForms.OfType<SettingsForm>().Single();
            form.Controls.Find("username", true)[0].Text = "engineer";
            form.Controls.Find("token_ID", true)[0].Text = "key-123";
            ((CheckBox)form.Controls.Find("inc_wl", true)[0]).Checked = false;
            ((NumericUpDown)form.Controls.Find("timeOut", true)[0]).Value = 3;
            ((Button)form.Controls.Find("save", true)[0]).PerformClick();

            Assert.Equal("engineer", RevitApp.box_settings.username);
            Assert.Equal("key-123", RevitApp.box_settings.token_ID);
            Assert.False(RevitApp.box_settings.inc_wl);
            Assert.Equal(3, RevitApp.box_settings.timeOut);
            Assert.Empty(Application.OpenForms.OfType<SettingsForm>());
        }

        [Fact]
        public void LogoButtonOpensTheSupportPage()
        {
            Host host = TestHost.Start();
            host.Open(TestHost.SaveBlankDocument(host, "frame"));

            // OpenedLink records the link that the click hands to xdg-open.
            Assert.Equal(RevitApp.SUPPORT_URL, TestHost.OpenedLink(() => host.Click("SeldeZa")));
        }
    }
}
