/*
 * Sets up the add-in when Revit starts. It reads a JSON settings file from a folder beside the
 * assembly into static fields, then builds one ribbon tab and panel whose buttons and pulldowns
 * each point at a command class in this assembly. The static paths must be filled before the
 * ribbon-building helpers run, because each helper loads its icon from one of them. Once the
 * ribbon is built, a document-open handler turns on every panel item when an analysis results file
 * sits beside the opened model. On shutdown it closes any Windows Forms windows still open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NorteTec.Commands.design;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using NorteTec.Commands;
using NorteTec.Commands.double_link;
using ElleTro;

namespace ElleTro
{
    /// <summary>
    /// This is the add-in entry point. It reads config.json from the settings folder next to the
    /// assembly, builds the SeldeZa ribbon tab and panel, and listens for opened documents so the
    /// ribbon items can be enabled.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class RevitApp : IExternalApplication
    {
        public static string logo_path = "";
        /// <summary>
        /// Set in OnStartup to the settings folder, with its trailing backslash, so other code can
        /// append file names to it directly.
        /// </summary>
        public static string settings_path;

        /// <summary>
        /// Icon paths start empty and are replaced by absolute paths when config.json is read. The
        /// ribbon helpers build a Uri from each, so they need these values to be filled first.
        /// </summary>
        public static string settings_logo_path = "";
        public static string run_analysis_logo_path = "";
        public static string analysis_results_logo_path = "";
        public static string export_logo_path = "";
        public static string run_design_logo_path = "";
        public static string push_to_S3d_logo_path = "";
        public static string merge_to_revit_logo_path = "";
        /// <summary>
        /// Filled from the filename, filepath, username and token_ID entries of config.json; it
        /// keeps its default contents when no config file exists.
        /// </summary>
        public static DialogSettings box_settings = new DialogSettings();
        public static string seldeza_main_logo_path = "";
        /// <summary>
        /// Until config.json is read, these hold plain labels. Afterwards they hold full paths to
        /// the support files named under the Fixed, Pinned, Roller and Variable keys of the
        /// support_files object.
        /// </summary>
        public static string BC_FIXED = "Boundary Condition-Fixed";
        public static string BC_PINNED = "Boundary Condition-Pinned";
        public static string BC_ROLLER = "Boundary Condition-Roller";
        public static string BC_VARIABLE = "Boundary Condition-Variable";

        /// <summary>
        /// The defaults are only the config key names; OnStartup replaces each with the settings
        /// folder plus the value found under that key.
        /// </summary>
        public static string FAMILY_TEMPLATE = "family_template";
        public static string FAMILY_COLUMN_TEMPLATE = "family_column_template";
        public static string FAMILY_BEAM_TEMPLATE = "family_beam_template";
        public static string REVIT_FILE_TEMPLATE = "revit_file_template";

        /// <summary>
        /// Every contextual help object created below points at this address.
        /// </summary>
        public const string SUPPORT_URL = "https://support.example/docs/plugins/revit/";

        /// <summary>
        /// These four have no default and stay null until config.json has been read.
        /// </summary>
        public static string FAMILY_METRIC_COLUMN_TEMPLATE;
        public static string FAMILY_METRIC_BEAM_TEMPLATE;
        public static string FAMILY_IMPERIAL_COLUMN_TEMPLATE;
        public static string FAMILY_IMPERIAL_BEAM_TEMPLATE;

        /// <summary>
        /// Revit calls this once when it loads the add-in. Any exception inside the try is shown to
        /// the user, and the method still returns Succeeded, so the add-in stays loaded even if the
        /// ribbon is only partly built.
        /// </summary>
        public Result OnStartup(UIControlledApplication uiApp)
        {

            try
            {
                // The location of this assembly is passed to every PushButtonData, so Revit loads
                // each command class from this DLL when its button is pressed.
                var currentAssemly = Assembly.GetExecutingAssembly();

                string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // The path segments below are joined by plain string concatenation, so the folder
                // must end in a backslash. For example "C:\addins" becomes
                // "C:\addins\SeldeZa_settings\config.json".
                if(!(folderPath.EndsWith(@"\")))
                    folderPath+="\\";

                // All icon, support and template paths from config.json are taken relative to this
                // folder. A config value of "icons\run.png" resolves to "<addin
                // folder>\SeldeZa_settings\icons\run.png".
                string settings_directory_path = folderPath + "SeldeZa_settings" + @"\";
                settings_path = settings_directory_path;

                string configFile = settings_directory_path + "config.json";

                // Without the file, the user sees a message and startup carries on with the
                // default field values.
                if (File.Exists(configFile))
                {
                    // The parsed JSON is read through dynamic indexing. Asking for a key the file
                    // lacks yields null, and reading .Value from it then throws, which sends
                    // control to the catch below before the ribbon is created.
                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(configFile));
        
                    box_settings.filename = (string)data["filename"].Value;
                    box_settings.filepath = (string)data["filepath"].Value;
                    box_settings.username = (string)data["username"].Value;
                    box_settings.token_ID = (string)data["token_ID"].Value;

                    // Each config value is a path relative to the settings folder. For example, a
                    // value of "run.png" becomes "<settings folder>\run.png".
                    logo_path = settings_directory_path + data["logo_path"].Value;
                    settings_logo_path = settings_directory_path + data["settings_logo_path"].Value;
                    run_analysis_logo_path = settings_directory_path + data["run_analysis_logo_path"].Value;
                    analysis_results_logo_path = settings_directory_path + data["analysis_results_logo_path"].Value;
                    export_logo_path = settings_directory_path + data["export_logo_path"].Value;
                    run_design_logo_path = settings_directory_path + data["run_design_logo_path"].Value;
                    // The config key here is push_s3d_logo_path, which differs from the field
                    // name, so the JSON must use this exact spelling.
                    push_to_S3d_logo_path = settings_directory_path + data["push_s3d_logo_path"].Value;
                    merge_to_revit_logo_path = settings_directory_path + data["merge_to_revit_logo_path"].Value;
                    seldeza_main_logo_path = settings_directory_path + data["seldeza_logo_path"].Value;
                    // The four support file names come from a nested object rather than from
                    // top-level keys.
                    BC_FIXED = settings_directory_path + data["support_files"]["Fixed"].Value;
                    BC_PINNED = settings_directory_path + data["support_files"]["Pinned"].Value;
                    BC_ROLLER = settings_directory_path + data["support_files"]["Roller"].Value;
                    BC_VARIABLE = settings_directory_path + data["support_files"]["Variable"].Value;

                    FAMILY_TEMPLATE = settings_directory_path + data["family_template"].Value;
                    FAMILY_COLUMN_TEMPLATE = settings_directory_path + data["family_column_template"].Value;
                    FAMILY_BEAM_TEMPLATE = settings_directory_path + data["family_beam_template"].Value;
                    REVIT_FILE_TEMPLATE = settings_directory_path + data["revit_file_template"].Value;

                    //Metric and Imperial
                    FAMILY_METRIC_COLUMN_TEMPLATE = settings_directory_path + data["family_metric_column_template"].Value;
                    // The metric and imperial column and beam templates are read separately from
                    // the general templates above, and each needs its own key in the file.
                    FAMILY_METRIC_BEAM_TEMPLATE = settings_directory_path + data["family_metric_beam_template"].Value;
                    FAMILY_IMPERIAL_COLUMN_TEMPLATE = settings_directory_path + data["family_imperial_column_template"].Value;
                    FAMILY_IMPERIAL_BEAM_TEMPLATE = settings_directory_path + data["family_imperial_beam_template"].Value;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Could not find config file");

                }


                //CODE FOR TAB
                const string tabName = "SeldeZa";
                uiApp.CreateRibbonTab(tabName);
                // The panel takes the same name as the tab. EnableRibbonItems later finds the
                // panels by that tab name, so the two strings must stay in step.
                var ribbonPanel = uiApp.CreateRibbonPanel(tabName, "SeldeZa");



                //CODE FOR LOGO
                BitmapImage logo = new BitmapImage(new Uri(seldeza_main_logo_path));

                string descLogoButton = "For more help contact SeldeZa Support at https://support.example/docs/plugins/revit/";
                // A single help object is shared by the logo, Export and Settings buttons; each
                // pulldown helper makes its own.
                var contextHelpLogoButton = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, SUPPORT_URL);

                // The first argument is the internal button name, which must be unique on the
                // panel. The last argument names the command class that Revit runs on a click.
                var startUpLogoButton = new PushButtonData("SeldeZa", "SeldeZa", currentAssemly.Location, typeof(HelpCommand).FullName);
                startUpLogoButton.ToolTip = "Visit SeldeZa-Cloud Structural Software ";


                startUpLogoButton.LongDescription = descLogoButton;
                startUpLogoButton.SetContextualHelp(contextHelpLogoButton);


                // Set the large image shown on button.
                startUpLogoButton.LargeImage = logo;
                // Items appear in the order they are added: logo, Export, Analysis, Analysis
                // Results, Design, Design Results, Push to S3D, Merge Into Revit, then Settings.
                ribbonPanel.AddItem(startUpLogoButton);

                var exportButton = new PushButtonData("Export", "Export", currentAssemly.Location, typeof(RevitCommandExport).FullName);
                exportButton.ToolTip = "Exports Revit Model to SeldeZa Structural 3D analytical model";

                exportButton.LongDescription = descLogoButton;
                exportButton.SetContextualHelp(contextHelpLogoButton);


                // Set the large image shown on button.
                exportButton.LargeImage = new BitmapImage(new Uri(export_logo_path));
                ribbonPanel.AddItem(exportButton);

                // Each helper adds its own pulldown and loads its own icon, so the icon path
                // fields must already be set.
                AddAnalysisButtons(ribbonPanel);
                AddAnalysisResultButtons(ribbonPanel);

                // Design
                AddDesignButtons(ribbonPanel);

                AddDesignResultButtons(ribbonPanel);

                //Double Linking
                AddDoubleLinkButtons(ribbonPanel);

                var settingsButton = new PushButtonData("Settings", "Settings", currentAssemly.Location, typeof(DialogBoxCommand).FullName);
                settingsButton.ToolTip = "Controls the model export settings";

                settingsButton.LongDescription = descLogoButton;
                settingsButton.SetContextualHelp(contextHelpLogoButton);


                // Set the large image shown on button.
                settingsButton.LargeImage = new BitmapImage(new Uri(settings_logo_path));
                ribbonPanel.AddItem(settingsButton);

                // The handler is attached only after the whole ribbon is built. If anything above
                // throws, documents opened later never trigger the enable step.
                uiApp.ControlledApplication.DocumentOpened += Application_DocumentOpened;

            }
            catch (Exception ex)
            {
                ElleTro.Services.PromptService.ShowErrorToUser("Problem in startup",ex);
            }



            return Result.Succeeded;
        }

        /// <summary>
        /// All open windows are closed before Revit exits.
        /// </summary>
        public Result OnShutdown(UIControlledApplication app)
        {
            System.Windows.Forms.Form activeForm = System.Windows.Forms.Form.ActiveForm;
            if (activeForm != null)
            {
                activeForm.Close();
            }
            if (System.Windows.Forms.Application.OpenForms != null)
            {
                // Closing a form removes it from OpenForms, which shifts the positions of later
                // entries. Counting down from the last index keeps every remaining index valid
                // while the loop runs.
                for (int index = System.Windows.Forms.Application.OpenForms.Count - 1; index >= 0; index--)
                {
                    System.Windows.Forms.Application.OpenForms[index].Close();
                }
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Runs each time Revit finishes opening a document. All work happens inside a transaction,
        /// and nothing is done if the transaction fails to start.
        /// </summary>
        private void Application_DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
            Autodesk.Revit.DB.Document doc = args.Document;
            Transaction transaction = new Transaction(doc);
            transaction.SetName("EnableDisableButtons");
            if (transaction.Start() == TransactionStatus.Started)
            {
                string file_path = doc.PathName;
                // A document with no saved path gives an empty PathName, so no analysis file is
                // found for it.
                string text_path = NorteTec.Models.AnalysisResultsFile.GetPath(file_path);
                // The sibling "<model>_analysis.json" file marks a model that has already been
                // analysed. In that case every item on the SeldeZa panels is enabled, which
                // includes the Analysis Results pulldown that starts disabled.
                if (File.Exists(text_path))
                {
                    // A UIApplication is built around the document's application so that the
                    // ribbon panels can be reached from this database-level event.
                    UIApplication appLocal = new UIApplication(doc.Application);
                    EnableRibbonItems(appLocal);
                }

                // Collects the ids of all text notes and text note types in the document and
                // copies the note ids into updated_ids.
                FilteredElementCollector collector_textnote = new FilteredElementCollector(doc);
                FilteredElementCollector collector_texttype = new FilteredElementCollector(doc);
                ICollection<ElementId> textnote_ids = collector_textnote.OfClass(typeof(TextNote)).ToElementIds();
                List<ElementId> texttype_ids = collector_texttype.OfClass(typeof(TextNoteType)).ToElementIds().ToList();
                ICollection<ElementId> updated_ids = new Collection<ElementId>();
                foreach (ElementId id in textnote_ids)
                {
                    TextNote note = doc.GetElement(id) as TextNote;
                    updated_ids.Add(note.Id);
                }
                // Committing closes the transaction started above, whether or not the ribbon was
                // enabled.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Enables every item on the SeldeZa panels, the Analysis Results pulldown among them; the
        /// analysis commands call it after a successful run.
        /// </summary>
        public static void EnableRibbonItems(UIApplication appLocal)
        {
            // Only the top-level items of each panel on the tab are touched. Buttons inside a
            // pulldown follow the pulldown's own state, and no code here disables them.
            appLocal.GetRibbonPanels("SeldeZa").ForEach(panel =>
            {
                panel.GetItems().ToList().ForEach(item =>
                {
                    item.Enabled = true;
                });
            });
        }

        /// <summary>
        /// Adds the Analysis pulldown with three entries: linear static, linear static with
        /// buckling, and non-linear static. Each entry is bound to its own command class.
        /// </summary>
        private void AddAnalysisButtons(RibbonPanel panel)
        {
            var contextHelpAnalyButton = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, SUPPORT_URL);

            var AnalyDropDownData = new PulldownButtonData("Analysis", "Analysis");
            AnalyDropDownData.LargeImage = new BitmapImage(new Uri(run_analysis_logo_path));

            // AddItem given PulldownButtonData returns a PulldownButton, so the cast gives the
            // object that the entries are added to.
            var pullDown = panel.AddItem(AnalyDropDownData) as PulldownButton;

            pullDown.LongDescription = "Run the Analysis with SeldeZa's S3D platform";
            pullDown.SetContextualHelp(contextHelpAnalyButton);

            pullDown.LargeImage = new BitmapImage(new Uri(run_analysis_logo_path));

            // The internal names linear, buckling and nonlinear must stay unique within this
            // pulldown.
            var BasicAnalyDropDownData = new PushButtonData("linear",
                "Linear Static",
                Assembly.GetExecutingAssembly().Location,
                typeof(LinearStaticAnalysisCommand).FullName);

            var BasicAnalyButton = pullDown.AddPushButton(BasicAnalyDropDownData);

            var BuckAnalyDropDownData = new PushButtonData("buckling",
                "Linear Static + Buckling",
                Assembly.GetExecutingAssembly().Location,
                typeof(LinearStatBuckAnalysisCommand).FullName);

            var BuckAnalyButton = pullDown.AddPushButton(BuckAnalyDropDownData);

            var NonLinearAnalyDropDownData = new PushButtonData("nonlinear",
                "Non-Linear Static",
                Assembly.GetExecutingAssembly().Location,
                typeof(NonLinearAnalysisCommand).FullName);

            var NonLinearAnalyButton = pullDown.AddPushButton(NonLinearAnalyDropDownData);
        }

        /// <summary>
        /// Adds the Analysis Results pulldown. It starts disabled and is switched on by
        /// EnableRibbonItems, either when an opened model already has an analysis file or after an
        /// analysis command runs.
        /// </summary>
        private void AddAnalysisResultButtons(RibbonPanel panel)
        {
            var contextHelpResultButton = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, SUPPORT_URL);

            var resultsDropDownDataSpl = new PulldownButtonData("anaResSplButton", "Analysis Results");
            resultsDropDownDataSpl.LargeImage = new BitmapImage(new Uri(analysis_results_logo_path));

            var pullDown = panel.AddItem(resultsDropDownDataSpl) as PulldownButton;

            pullDown.LongDescription = "View Analysis Results";
            pullDown.SetContextualHelp(contextHelpResultButton);

            pullDown.LargeImage = new BitmapImage(new Uri(analysis_results_logo_path));
            // This is the only pulldown disabled at creation, so results cannot be opened before
            // an analysis exists.
            pullDown.Enabled = false;

            var ResultDropDownData = new PushButtonData("AnalResultsButotn",
                "Tabular",
                Assembly.GetExecutingAssembly().Location,
                typeof(AnalyisResultsTabCommand).FullName);

            var ResultButton = pullDown.AddPushButton(ResultDropDownData);

            var VisualDropDownData = new PushButtonData("VisualAnalysis",
                "Visual",
                Assembly.GetExecutingAssembly().Location,
                typeof(AnalysisVisualizationCommand).FullName);

            var VisualButton = pullDown.AddPushButton(VisualDropDownData);

            // Defines a Skeleton entry for SkeletonAnalysisVisualizationCommand. The pulldown
            // lists the entries passed to AddPushButton.
            var SkeleVisualDropDownData = new PushButtonData("SkeleVisualAnalysis",
                "Skeleton",
                Assembly.GetExecutingAssembly().Location,
                typeof(SkeletonAnalysisVisualizationCommand).FullName);

            var ElementVisibilityData = new PushButtonData("ElementVisible",
                "Visibility of Elements(3D View)",
                Assembly.GetExecutingAssembly().Location,
                typeof(ElementsVisibilityCommand).FullName);

            var ElementButton = pullDown.AddPushButton(ElementVisibilityData);
        }

        /// <summary>
        /// Adds the Design pulldown with a single entry that runs DesignCodeCommand.
        /// </summary>
        private void AddDesignButtons(RibbonPanel panel)
        {
            var contextHelpDesignButton = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, SUPPORT_URL);

            var designDropDownDataSpl = new PulldownButtonData("runDesignSplitBu1", "Design");
            designDropDownDataSpl.LargeImage = new BitmapImage(new Uri(run_design_logo_path));

            var pullDown = panel.AddItem(designDropDownDataSpl) as PulldownButton;

            pullDown.LongDescription = "Run the Design with SeldeZa's S3D platform";
            pullDown.SetContextualHelp(contextHelpDesignButton);

            pullDown.LargeImage = new BitmapImage(new Uri(run_design_logo_path));

            var designButtonDropDownData = new PushButtonData("Start Member Design",
                "Start Member Design",
                Assembly.GetExecutingAssembly().Location,
                typeof(DesignCodeCommand).FullName);

            var designButton = pullDown.AddPushButton(designButtonDropDownData);

        }

        /// <summary>
        /// Adds two plain push buttons, Push to S3D and Merge Into Revit, directly to the panel and
        /// not inside a pulldown.
        /// </summary>
        private void AddDoubleLinkButtons(RibbonPanel panel)
        {
            var pushToS3DButton = new PushButtonData("Push To S3D", "Push to S3D", Assembly.GetExecutingAssembly().Location, typeof(PushToS3DCommand).FullName);
            pushToS3DButton.ToolTip = "Push Revit Data to S3D ";
            pushToS3DButton.LargeImage = new BitmapImage(new Uri(push_to_S3d_logo_path));

            panel.AddItem(pushToS3DButton);

            var mergetoRevitButton = new PushButtonData("Merge Into Revit", "Merge Into Revit", Assembly.GetExecutingAssembly().Location, typeof(MergeToRevitCommand).FullName);
            mergetoRevitButton.ToolTip = "Merge Model Data to Revit ";
            mergetoRevitButton.LargeImage = new BitmapImage(new Uri(merge_to_revit_logo_path));
            // Revit asks the named IExternalCommandAvailability class whether this button can be
            // pressed, in place of its default availability rule.
            mergetoRevitButton.AvailabilityClassName = typeof(ZeroDocAvailability).FullName;
            panel.AddItem(mergetoRevitButton);
        }

        /// <summary>
        /// Builds a ConvertIFC button bound to ChangeOrientationCommand that reuses the settings
        /// icon.
        /// </summary>
        private void AddConvertIFC(RibbonPanel panel)
        {
            var convertIFCButton = new PushButtonData("ConvertIFC", "ConvertIFC", Assembly.GetExecutingAssembly().Location, typeof(ChangeOrientationCommand).FullName);

            convertIFCButton.ToolTip = "Controls the IFC to centerline";

            convertIFCButton.LargeImage = new BitmapImage(new Uri(settings_logo_path));
            panel.AddItem(convertIFCButton);
        }


        /// <summary>
        /// Adds the Design Results pulldown with Tabular and Visual entries. It reuses the analysis
        /// results icon but, unlike that pulldown, is enabled from the start.
        /// </summary>
        private void AddDesignResultButtons(RibbonPanel panel)
        {
            var contextHelpResultButton = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, SUPPORT_URL);

            var resultsDropDownDataSpl = new PulldownButtonData("desResSplButton", "Design Results");
            resultsDropDownDataSpl.LargeImage = new BitmapImage(new Uri(analysis_results_logo_path));

            var pullDown = panel.AddItem(resultsDropDownDataSpl) as PulldownButton;

            pullDown.LongDescription = "View Design Results";
            pullDown.SetContextualHelp(contextHelpResultButton);

            pullDown.LargeImage = new BitmapImage(new Uri(analysis_results_logo_path));

            var ResultDropDownData = new PushButtonData("DesignResultsButotn",
                "Tabular",
                Assembly.GetExecutingAssembly().Location,
                typeof(DesignResultsTabCommand).FullName);

            var ResultButton = pullDown.AddPushButton(ResultDropDownData);

            var VisualDropDownData = new PushButtonData("VisualAnalysis",
                "Visual",
                Assembly.GetExecutingAssembly().Location,
                typeof(DesignResultsVisualizationCommand).FullName);

            var VisualButton = pullDown.AddPushButton(VisualDropDownData);
        }
    }
}
