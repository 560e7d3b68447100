/*
 * Shows structural analysis results from JSON as tabbed grids: one tab per result kind, and each
 * tab has a "Load Case" text box that filters its grid's rows as the user types. The constructor
 * stores the JSON, builds the member-node and parent-child plate mappings, and then builds the UI,
 * because every grid's DataTable is made from those mappings during construction. Plate tabs
 * appear only when the plate mapping is non-empty and the matching table builder returns a table.
 * A final Downloads tab lets the user tick grids to export as one Excel workbook. It also shows
 * result links from the result JSON, which open only when they are absolute http or https
 * addresses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Services;
using ClosedXML.Excel;
using NorteTec.Util;
using ElleTro.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;

namespace NorteTec.Forms
{
    /// <summary>
    /// The results form for displaying the S3D analysis output.
    /// </summary>
    public class S3DResultsForm : Form
    {
        private Container components;
        /// <summary>
        /// Analysis output JSON. GetReactionDataTable treats each property value of this object as
        /// one load case with "name" and "reactions" entries. It is also passed to every utility
        /// table builder.
        /// </summary>
        private JObject analysisResuObject;
        /// <summary>
        /// Input model JSON. It is only read in the constructor, to derive memberNodeDict and
        /// parentChildPlateDict.
        /// </summary>
        private JObject inputJsonObject;
        private const string NODAL_DISPLACEMENTS = "Nodal Displacements";
        private const string PLATE_DISPLACEMENTS = "Plate Displacements";
        private const string MEMBER_END_FORCES = "Member End Forces";
        private const string MEMBER_STRESSES = "Member Stresses";
        private const string MEMBER_DISPLACEMENTS = "Member Displacements";
        private const string REACTIONS = "Reactions";
        private const string MEMBER_PEAK_RESULTS = "Member Peak Results";
        private const string PLATE_NODAL_DISPLACEMENTS = "Plate Nodal Displacements";
        private const string PLATE_NODAL_FORCES = "Plate Nodal Forces";
        private const string PLATE_NODAL_MOMENTS = "Plate Nodal Moments";
        private const string DOWNLOADS = "Downloads";
        private const string LOAD_CASE_LABEL = "Load Case :";
        private const string PLATE_PRINC_STR_VON_MIS = "Principal Stress & Von Mises";
        private const string PLATE_BEND_SHEAR_STRS = "Bending & Shear Stress";
        private const string MEMBRANE_SHEAR_FORCE = "Membrane  & Shear Forces";
        private const string PLATE_GLOBAL_MOMENTS = "Plate Global Moments";
        private int rowNumber = 0;
        private TabPage downloadsTabPage;
        private Button memberPeakExportBut = null;
        private CheckBox selectAllDownloads = null;
        private TabPage reactionsTabPage;
        private TabPage memberEndForcesTabPage;
        private TabPage nodelDisplTabPage;
        private TabPage memberDisplTabPage;
        private TabPage memberStressTabPage;
        private TabPage memberPeakResulTabPage;
        private TabPage plateNodalDisplTabPage;
        private TabPage plateNodalForceTabPage;
        private TabPage plateNodalMomentsTabPage;
        private TabPage plateStressesTabPage;
        private TabControl tabControl1;
        /// <summary>
        /// Running TabIndex assigned to each tab page in InitializeComponent, from 0 for Reactions
        /// up to 13 for Downloads. The order in which tabs appear comes from the
        /// tabControl1.Controls.Add calls, not from this value.
        /// </summary>
        private int tabCounter = 0;
        private TabPage platePriStrVoMTabPage;
        private TabPage plateBenShearStrTabPage;
        private TabPage plateMembShearForcTabPage;
        private TabPage plateGlobalMomTabPage;
        /// <summary>
        /// Set to true by the principal stress, bending-shear and membrane-shear plate branches
        /// when their table is non-null. AddDownloadOptions reads it to decide whether the plate
        /// checkboxes exist at all.
        /// </summary>
        private bool IsPlate = false;

        private Label tab1Label1;
        private Button tab1Button1;
        private TabPage downloadTabPage;
        /// <summary>
        /// Mapping derived from the input JSON. It is passed to every member, node and plate table
        /// builder.
        /// </summary>
        private Dictionary<String, String> memberNodeDict;
        /// <summary>
        /// Parent-to-child plate mapping from the input JSON. A count of zero skips every plate
        /// tab.
        /// </summary>
        private Dictionary<String, String> parentChildPlateDict;
        private TextBox lcMDTextBox;
        private Label lcMDLabel;
        private TextBox lcReTextBox;
        private Label lcReLabel;
        private TextBox lcMEFTextBox;
        private Label lcMEFLabel;
        private TextBox lcNDTextBox;
        private Label lcNDLabel;
        private TextBox lcMSTextBox;
        private Label lcMSLabel;
        private TextBox lcMPRTextBox;
        private Label lcMPRLabel;
        private TextBox lcPSVMTextBox;
        private Label lcPSVMLabel;
        private TextBox lcPBSSTextBox;
        private Label lcPBSSLabel;
        private TextBox lcPMSSTextBox;
        private Label lcPMSSLabel;
        private TextBox lcPGMTextBox;
        private Label lcPGMLabel;
        private DataGridView reactionsDataGrid;
        private DataGridView memberDisplDataGrid;
        private DataGridView memberStressDataGrid;
        private DataGridView memberPeakDataGrid;
        private DataGridView nodalDisplDataGrid;
        private DataGridView memberEFDataGrid;
        private DataGridView plateNodDispDataGrid;
        private DataGridView plateNodForceDataGrid;
        private DataGridView plateNodMomentDataGrid;
        private DataGridView platePrnStrVoMisDataGrid;
        private DataGridView plateBenShearStrDataGrid;
        private DataGridView plateMemShearForceDataGrid;
        private DataGridView plateGlobalMomDataGrid;
        private int[] memberPeakColorRows;
        /// <summary>
        /// Path of the model file. The exported Excel report is named after it, without its
        /// extension, and written beside it.
        /// </summary>
        private string fullPath;
        private CheckBox reactionsCheckBox;
        private CheckBox memberDisplCheckBox;
        private CheckBox memberStressCheckBox;
        private CheckBox memberPeakCheckBox;
        private CheckBox nodalDisplCheckBox;
        private CheckBox memberEFCheckBox;
        private CheckBox princStresVonChkBox;
        private CheckBox plateBendSherChkBox;
        private CheckBox plateMembSherChkBox;
        private CheckBox plateGloMomentCheckBox;
        private LinkLabel viewHyperLink;
        private LinkLabel downloadHyperLink;
        private LinkLabel htmlDownloadHyperLink;
        /// <summary>
        /// The three link strings are read from resultObject in AddDownloadOptions and hold an
        /// empty string when the key is absent. The link click handlers pass them to OpenWebLink.
        /// </summary>
        private string viewLink;
        private string downloadLink;
        private string htmlDownloadLink;
        /// <summary>
        /// Result JSON that supplies the view_link, download_link and html_download_link values
        /// shown on the Downloads tab.
        /// </summary>
        private JObject resultObject;



        /// <summary>
        /// Assignment order matters. The mappings and JSON fields must be set before
        /// InitializeComponent, since that method builds every grid's DataSource from them.
        /// </summary>
        public S3DResultsForm(JObject inputJsonObject, JObject analysisResuObject, JObject resultObject, String fullPath)
        {
            this.analysisResuObject = analysisResuObject;
            this.inputJsonObject = inputJsonObject;
            this.resultObject = resultObject;
            this.memberNodeDict = S3DResultDisplayUtil.GetMemberNodeMapping(inputJsonObject);
            this.parentChildPlateDict = PlateDisplayUtil.GetParentChildPlateMapping(inputJsonObject);
            this.fullPath = fullPath;
            // Runs last so that every field it reads is already populated.
            InitializeComponent();
        }

        /// <summary>
        /// Form designer method for initializing the form
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new System.Drawing.Size(900, 700);
            components = new System.ComponentModel.Container();

            reactionsTabPage = new TabPage();
            memberEndForcesTabPage = new TabPage();
            nodelDisplTabPage = new TabPage();
            memberDisplTabPage = new TabPage();
            memberStressTabPage = new TabPage();
            memberPeakResulTabPage = new TabPage();
            plateNodalDisplTabPage = new TabPage();
            plateNodalForceTabPage = new TabPage();
            plateNodalMomentsTabPage = new TabPage();
            downloadsTabPage = new TabPage();
            platePriStrVoMTabPage = new TabPage();
            plateBenShearStrTabPage = new TabPage();
            plateMembShearForcTabPage = new TabPage();
            plateGlobalMomTabPage = new TabPage();
            tabControl1 = new TabControl();
            tab1Label1 = new Label();

            //tabPage Initialization starts
            reactionsTabPage.Text = REACTIONS;
            reactionsTabPage.Size = new Size(900, 600);
            reactionsTabPage.TabIndex = tabCounter;
            memberEndForcesTabPage.Text = MEMBER_END_FORCES;
            memberEndForcesTabPage.Size = new Size(900, 600);
            memberEndForcesTabPage.TabIndex = tabCounter = tabCounter + 1;
            nodelDisplTabPage.Text = NODAL_DISPLACEMENTS;
            nodelDisplTabPage.Size = new Size(900, 600);
            nodelDisplTabPage.TabIndex = tabCounter = tabCounter + 1;
            memberDisplTabPage.Text = MEMBER_DISPLACEMENTS;
            memberDisplTabPage.Size = new Size(900, 600);
            memberDisplTabPage.TabIndex = tabCounter = tabCounter + 1;
            memberStressTabPage.Text = MEMBER_STRESSES;
            memberStressTabPage.Size = new Size(900, 600);
            memberStressTabPage.TabIndex = tabCounter = tabCounter + 1;
            memberPeakResulTabPage.Text = MEMBER_PEAK_RESULTS;
            memberPeakResulTabPage.Size = new Size(900, 600);
            memberPeakResulTabPage.TabIndex = tabCounter = tabCounter + 1;
            platePriStrVoMTabPage.Text = PLATE_PRINC_STR_VON_MIS;
            platePriStrVoMTabPage.Size = new Size(900, 600);
            platePriStrVoMTabPage.TabIndex = tabCounter = tabCounter + 1;
            plateBenShearStrTabPage.Text = PLATE_BEND_SHEAR_STRS;
            plateBenShearStrTabPage.Size = new Size(900, 600);
            plateBenShearStrTabPage.TabIndex = tabCounter = tabCounter + 1;
            plateMembShearForcTabPage.Text = MEMBRANE_SHEAR_FORCE;
            plateMembShearForcTabPage.Size = new Size(900, 600);
            plateMembShearForcTabPage.TabIndex = tabCounter = tabCounter + 1;
            plateGlobalMomTabPage.Text = PLATE_GLOBAL_MOMENTS;
            plateGlobalMomTabPage.Size = new Size(900, 600);
            plateGlobalMomTabPage.TabIndex = tabCounter = tabCounter + 1;
            plateNodalDisplTabPage.Text = PLATE_NODAL_DISPLACEMENTS;
            plateNodalDisplTabPage.Size = new Size(900, 600);
            plateNodalDisplTabPage.TabIndex = tabCounter = tabCounter + 1;
            plateNodalForceTabPage.Text = PLATE_NODAL_FORCES;
            plateNodalForceTabPage.Size = new Size(900, 600);
            plateNodalForceTabPage.TabIndex = tabCounter = tabCounter + 1;
            plateNodalMomentsTabPage.Text = PLATE_NODAL_MOMENTS;
            plateNodalMomentsTabPage.Size = new Size(900, 600);            
            plateNodalMomentsTabPage.TabIndex = tabCounter = tabCounter + 1;
            downloadsTabPage.Text = DOWNLOADS;
            downloadsTabPage.Size = new Size(900, 600);
            downloadsTabPage.TabIndex = tabCounter = tabCounter + 1;
            //tabPage Initialization ENDS

            //
            //tabControl1
            //
            tabControl1.Location = new Point(16, 16);
            tabControl1.Size = new Size(900, 600);
            tabControl1.SelectedIndex = 0;
            tabControl1.TabIndex = 0;

            lcReLabel = new Label();
            lcReLabel.Text = LOAD_CASE_LABEL;
            lcReLabel.Location = new Point(16, 16);
            lcReLabel.AutoSize = false;
            lcReLabel.Width = 100;
            lcReTextBox = new TextBox();
            lcReTextBox.Name = "Load Case";
            lcReTextBox.TextChanged += new EventHandler(lcReTextBox1_TextChanged);
            lcReTextBox.Location = new Point(116, 16);
            reactionsDataGrid = new DataGridView
            {
                Name = "reactionDataGrid",
                Dock = DockStyle.None,
                DataSource = GetReactionDataTable(),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                Location = new Point(16, 50),
                Size = new Size(900, 600),

            };
            reactionsTabPage.Controls.Add(reactionsDataGrid);
            reactionsTabPage.Controls.Add(lcReLabel);
            reactionsTabPage.Controls.Add(lcReTextBox);
            reactionsTabPage.AutoScroll = true;
            tabControl1.Controls.Add(reactionsTabPage);

            lcMEFLabel = new Label();
            lcMEFLabel.Text = LOAD_CASE_LABEL;
            lcMEFLabel.Location = new Point(16, 16);
            lcMEFLabel.AutoSize = false;
            lcMEFLabel.Width = 100;
            lcMEFTextBox = new TextBox();
            lcMEFTextBox.Name = "Load Case";
            lcMEFTextBox.TextChanged += new EventHandler(lcMEFTextBox1_TextChanged);
            lcMEFTextBox.Location = new Point(116, 16);
            memberEFDataGrid = new DataGridView
            {
                Name = "memberForceDataGrid",
                Dock = DockStyle.None,
                DataSource = MemberDisplayUtil.GetMemberForceDataTable(memberNodeDict, analysisResuObject),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                Location = new Point(16, 50),
                Size = new Size(900, 600),
            };
            memberEndForcesTabPage.Controls.Add(memberEFDataGrid);
            memberEndForcesTabPage.Controls.Add(lcMEFLabel);
            memberEndForcesTabPage.Controls.Add(lcMEFTextBox);
            memberEndForcesTabPage.AutoScroll = true;
            tabControl1.Controls.Add(memberEndForcesTabPage);

            lcNDLabel = new Label();
            lcNDLabel.Text = LOAD_CASE_LABEL;
            lcNDLabel.Location = new Point(16, 16);
            lcNDLabel.AutoSize = false;
            lcNDLabel.Width = 100;
            lcNDTextBox = new TextBox();
            lcNDTextBox.Name = "Load Case";
            lcNDTextBox.TextChanged += new EventHandler(lcNDTextBox1_TextChanged);
            lcNDTextBox.Location = new Point(116, 16);
            nodalDisplDataGrid = new DataGridView
            {
                Name = "nodalDispDataGrid",
                Dock = DockStyle.None,
                DataSource = NodeDisplayUtil.GetNodalDisplacementsTable(memberNodeDict, analysisResuObject),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                Location = new Point(16, 50),
                Size = new Size(900, 600),
            };
            nodelDisplTabPage.Controls.Add(lcNDLabel);
            nodelDisplTabPage.Controls.Add(lcNDTextBox);
            nodelDisplTabPage.Controls.Add(nodalDisplDataGrid);
            nodelDisplTabPage.AutoScroll = true;

            lcMDLabel = new Label();
            lcMDLabel.Text = LOAD_CASE_LABEL;
            lcMDLabel.Location = new Point(16, 16);
            lcMDLabel.AutoSize = false;
            lcMDLabel.Width = 100;
            lcMDTextBox = new TextBox();
            lcMDTextBox.Name = "Load Case";
            lcMDTextBox.TextChanged += new EventHandler(lcMDTextBox1_TextChanged);
            lcMDTextBox.Location = new Point(116, 16);
            memberDisplTabPage.Controls.Add(lcMDTextBox);
            memberDisplTabPage.Controls.Add(lcMDLabel);
            memberDisplDataGrid = new DataGridView
            {
                Name = "memberDispDataGrid",
                Dock = DockStyle.None,
                DataSource = MemberDisplayUtil.GetMemberDisplacementDataTable(memberNodeDict, analysisResuObject),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                Location = new Point(16, 50),
                Size = new Size(900, 600),
            };
            memberDisplTabPage.Controls.Add(memberDisplDataGrid);
            memberDisplTabPage.AutoScroll = true;

            lcMSLabel = new Label();
            lcMSLabel.Text = LOAD_CASE_LABEL;
            lcMSLabel.Location = new Point(16, 16);
            lcMSLabel.AutoSize = false;
            lcMSLabel.Width = 100;
            lcMSTextBox = new TextBox();
            lcMSTextBox.Name = "Load Case";
            lcMSTextBox.TextChanged += new EventHandler(lcMSTextBox1_TextChanged);
            lcMSTextBox.Location = new Point(116, 16);
            memberStressTabPage.Controls.Add(lcMSLabel);
            memberStressTabPage.Controls.Add(lcMSTextBox);
            memberStressDataGrid = new DataGridView
            {
                Name = "memberStressDataGrid",
                Dock = DockStyle.None,
                DataSource = MemberDisplayUtil.GetMemberStressesDataTable(memberNodeDict, analysisResuObject),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                Location = new Point(16, 50),
                Size = new Size(900, 600),

            };
            memberStressTabPage.Controls.Add(memberStressDataGrid);
            memberStressTabPage.AutoScroll = true;

            memberPeakDataGrid = new DataGridView
            {
                Name = "memberPeakDataGrid",
                Dock = DockStyle.None,
                DataSource = MemberDisplayUtil.GetMemberPeakResultsDataTable(memberNodeDict, analysisResuObject),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                Location = new Point(16, 50),
                Size = new Size(900, 600),
            };

            lcMPRLabel = new Label();
            lcMPRLabel.Text = LOAD_CASE_LABEL;
            lcMPRLabel.Location = new Point(16, 16);
            lcMPRLabel.AutoSize = false;
            lcMPRLabel.Width = 100;
            lcMPRTextBox = new TextBox();
            lcMPRTextBox.Name = "Load Case";
            lcMPRTextBox.TextChanged += new EventHandler(lcMPRTextBox1_TextChanged);
            lcMPRTextBox.Location = new Point(116, 16);

            memberPeakResulTabPage.Controls.Add(lcMPRLabel);
            memberPeakResulTabPage.Controls.Add(lcMPRTextBox);
            memberPeakResulTabPage.Controls.Add(memberPeakDataGrid);
            memberPeakResulTabPage.AutoScroll = true;

            tabControl1.Controls.Add(nodelDisplTabPage);
            tabControl1.Controls.Add(memberDisplTabPage);
            tabControl1.Controls.Add(memberStressTabPage);
            tabControl1.Controls.Add(memberPeakResulTabPage);

            
            if (parentChildPlateDict.Count > 0)
            {
                DataTable platePrinVonMisDataTable = PlateDisplayUtil.GetPrincStressVonMisesDataTable(memberNodeDict, parentChildPlateDict, analysisResuObject);
                if (platePrinVonMisDataTable != null)
                {
                    IsPlate = true;
                    
                    platePrnStrVoMisDataGrid = new DataGridView
                    {
                        Name = "platePrinVonMisDataGrid",
                        Dock = DockStyle.None,
                        DataSource = platePrinVonMisDataTable,
                        AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                        Location = new Point(16, 50),
                        Size = new Size(900, 600),
                                                                        
                    };
                    platePriStrVoMTabPage.Controls.Add(platePrnStrVoMisDataGrid);
                    platePriStrVoMTabPage.AutoScroll = true;

                    lcPSVMLabel = new Label();
                    lcPSVMLabel.Text = LOAD_CASE_LABEL;
                    lcPSVMLabel.Location = new Point(16, 16);
                    lcPSVMLabel.AutoSize = false;
                    lcPSVMLabel.Width = 100;
                    lcPSVMTextBox = new TextBox();
                    lcPSVMTextBox.Name = "Load Case";
                    lcPSVMTextBox.TextChanged += new EventHandler(lcPSVMTextBox1_TextChanged);
                    lcPSVMTextBox.Location = new Point(116, 16);

                    platePriStrVoMTabPage.Controls.Add(lcPSVMLabel);
                    platePriStrVoMTabPage.Controls.Add(lcPSVMTextBox);

                    platePriStrVoMTabPage.Controls.Add(platePrnStrVoMisDataGrid);
                    platePriStrVoMTabPage.AutoScroll = true;
                    tabControl1.Controls.Add(platePriStrVoMTabPage);
                }


                DataTable plateBenAndShearDataTable = PlateDisplayUtil.GetBendingShearStressDataTable(memberNodeDict, parentChildPlateDict, analysisResuObject);
                if (plateBenAndShearDataTable != null)
                {
                    IsPlate = true;
                    
                    plateBenShearStrDataGrid = new DataGridView
                    {
                        Name = "plateBenShearStrDataGrid",
                        Dock = DockStyle.None,
                        DataSource = plateBenAndShearDataTable,
                        AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                        Location = new Point(16, 50),
                        Size = new Size(900, 600),

                    };

                    lcPBSSLabel = new Label();
                    lcPBSSLabel.Text = LOAD_CASE_LABEL;
                    lcPBSSLabel.Location = new Point(16, 16);
                    lcPBSSLabel.AutoSize = false;
                    lcPBSSLabel.Width = 100;
                    lcPBSSTextBox = new TextBox();
                    lcPBSSTextBox.Name = "Load Case";
                    lcPBSSTextBox.TextChanged += new EventHandler(lcPBSSTextBox1_TextChanged);
                    lcPBSSTextBox.Location = new Point(116, 16);

                    plateBenShearStrTabPage.Controls.Add(lcPBSSLabel);
                    plateBenShearStrTabPage.Controls.Add(lcPBSSTextBox);

                    plateBenShearStrTabPage.Controls.Add(plateBenShearStrDataGrid);
                    plateBenShearStrTabPage.AutoScroll = true;
                    tabControl1.Controls.Add(plateBenShearStrTabPage);
                }


                DataTable plateMembShearDataTable = PlateDisplayUtil.GetMembShearForceDataTable(memberNodeDict, parentChildPlateDict, analysisResuObject);
                if (plateMembShearDataTable != null)
                {
                    IsPlate = true;
                    
                    plateMemShearForceDataGrid = new DataGridView
                    {
                        Name = "plateMemShearStrDataGrid",
                        Dock = DockStyle.None,
                        DataSource = plateMembShearDataTable,
                        AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                        Location = new Point(16, 50),
                        Size = new Size(900, 600),
                    };

                    lcPMSSLabel = new Label();
                    lcPMSSLabel.Text = LOAD_CASE_LABEL;
                    lcPMSSLabel.Location = new Point(16, 16);
                    lcPMSSLabel.AutoSize = false;
                    lcPMSSLabel.Width = 100;
                    lcPMSSTextBox = new TextBox();
                    lcPMSSTextBox.Name = "Load Case";
                    lcPMSSTextBox.TextChanged += new EventHandler(lcPMSSTextBox1_TextChanged);
                    lcPMSSTextBox.Location = new Point(116, 16);

                    plateMembShearForcTabPage.Controls.Add(lcPMSSLabel);
                    plateMembShearForcTabPage.Controls.Add(lcPMSSTextBox);

                    plateMembShearForcTabPage.Controls.Add(plateMemShearForceDataGrid);
                    plateMembShearForcTabPage.AutoScroll = true;
                    tabControl1.Controls.Add(plateMembShearForcTabPage);
                }


                DataTable plateGlobalMomDataTable = PlateDisplayUtil.GetPlateGlobalMomentsDataTable(memberNodeDict, parentChildPlateDict, analysisResuObject);
                if (plateGlobalMomDataTable != null)
                {
                    plateGlobalMomDataGrid = new DataGridView
                    {
                        Name = "plateGlobalMomDataGrid",
                        Dock = DockStyle.None,
                        DataSource = plateGlobalMomDataTable,
                        AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                        Location = new Point(16, 50),
                        Size = new Size(900, 600),
                    };

                    lcPGMLabel = new Label();
                    lcPGMLabel.Text = LOAD_CASE_LABEL;
                    lcPGMLabel.Location = new Point(16, 16);
                    lcPGMLabel.AutoSize = false;
                    lcPGMLabel.Width = 100;
                    lcPGMTextBox = new TextBox();
                    lcPGMTextBox.Name = "Load Case";
                    lcPGMTextBox.TextChanged += new EventHandler(lcPGMTextBox1_TextChanged);
                    lcPGMTextBox.Location = new Point(116, 16);
                    plateGlobalMomTabPage.Controls.Add(plateGlobalMomDataGrid);
                    plateGlobalMomTabPage.AutoScroll = true;

                    plateGlobalMomTabPage.Controls.Add(lcPGMLabel);
                    plateGlobalMomTabPage.Controls.Add(lcPGMTextBox);

                    tabControl1.Controls.Add(plateGlobalMomTabPage);
                }

            }

            AddDownloadOptions(IsPlate);

            //
            // main input form
            //
            this.Controls.Add(tabControl1);
        }

        /// <summary>
        /// Fills the Downloads tab. "Download All" sits at the top left with the export button to
        /// its right, and the per-table checkboxes are stacked below at x 50, stepping 30 pixels
        /// from y 46. The plate checkboxes continue the stack from y 226 when IsPlate is true. The
        /// result links sit under the export button at y 56, 86 and 116.
        /// </summary>
        private void AddDownloadOptions(bool IsPlate)
        {
            int buttonWidth = 200;
            // Master checkbox. Toggling it pushes its state to every CheckBox on this tab through
            // selectAllClicked.
            selectAllDownloads = new CheckBox();
            selectAllDownloads.Location = new Point(16, 16);
            selectAllDownloads.Width = buttonWidth;
            selectAllDownloads.Text = "Download All";
            selectAllDownloads.Name = "selectAllDownloads";
            selectAllDownloads.CheckedChanged += new EventHandler(selectAllClicked);
            downloadsTabPage.Controls.Add(selectAllDownloads);


            // Each per-table checkbox shares selectOthersClicked, so unticking any of them also
            // clears "Download All".
            reactionsCheckBox = new CheckBox();
            reactionsCheckBox.Location = new Point(50, 46);
            reactionsCheckBox.Text = REACTIONS;
            reactionsCheckBox.Name = "reactionsCheckBox";
            reactionsCheckBox.CheckedChanged += new EventHandler(selectOthersClicked);
            downloadsTabPage.Controls.Add(reactionsCheckBox);

            memberEFCheckBox = new CheckBox();
            memberEFCheckBox.Location = new Point(50, 76);
            memberEFCheckBox.Width = buttonWidth;
            memberEFCheckBox.Text = "Member End Force";
            memberEFCheckBox.Name = "memberEFCheckBox";
            memberEFCheckBox.CheckedChanged += new EventHandler(selectOthersClicked);
            downloadsTabPage.Controls.Add(memberEFCheckBox);

            nodalDisplCheckBox = new CheckBox();
            nodalDisplCheckBox.Location = new Point(50, 106);
            nodalDisplCheckBox.Width = buttonWidth;
            nodalDisplCheckBox.Text = NODAL_DISPLACEMENTS;
            nodalDisplCheckBox.Name = "nodalDisplCheckBox";
            nodalDisplCheckBox.CheckedChanged += new EventHandler(selectOthersClicked);
            downloadsTabPage.Controls.Add(nodalDisplCheckBox);

            memberDisplCheckBox = new CheckBox();
            memberDisplCheckBox.Location = new Point(50, 136);
            memberDisplCheckBox.Width = buttonWidth;
            memberDisplCheckBox.Text = MEMBER_DISPLACEMENTS;
            memberDisplCheckBox.Name = "memberDisplCheckBox";
            memberDisplCheckBox.CheckedChanged += new EventHandler(selectOthersClicked);
            downloadsTabPage.Controls.Add(memberDisplCheckBox);

            memberStressCheckBox = new CheckBox();
            memberStressCheckBox.Location = new Point(50, 166);
            memberStressCheckBox.Width = buttonWidth;
            memberStressCheckBox.Text = MEMBER_STRESSES;
            memberStressCheckBox.Name = "memberStressCheckBox";
            memberStressCheckBox.CheckedChanged += new EventHandler(selectOthersClicked);
            downloadsTabPage.Controls.Add(memberStressCheckBox);

            memberPeakCheckBox = new CheckBox();
            memberPeakCheckBox.Location = new Point(50, 196);
            memberPeakCheckBox.Width = buttonWidth;
            memberPeakCheckBox.Text = MEMBER_PEAK_RESULTS;
            memberPeakCheckBox.Name = "memberPeakCheckBox";
            memberPeakCheckBox.CheckedChanged += new EventHandler(selectOthersClicked);
            downloadsTabPage.Controls.Add(memberPeakCheckBox);

            // When IsPlate is false, the four plate checkbox fields stay null. That is why
            // memberDispExportClicked null-checks them before reading Checked.
            if (IsPlate)
            {
                princStresVonChkBox = new CheckBox();
                princStresVonChkBox.Location = new Point(50, 226);
                princStresVonChkBox.Width = buttonWidth;
                princStresVonChkBox.Text = PLATE_PRINC_STR_VON_MIS;
                princStresVonChkBox.Name = "princStresVonChkBox";
                princStresVonChkBox.CheckedChanged += new EventHandler(selectOthersClicked);
                downloadsTabPage.Controls.Add(princStresVonChkBox);

                plateBendSherChkBox = new CheckBox();
                plateBendSherChkBox.Location = new Point(50, 256);
                plateBendSherChkBox.Width = buttonWidth;
                plateBendSherChkBox.Text = PLATE_BEND_SHEAR_STRS;
                plateBendSherChkBox.Name = "plateBendSherChkBox";
                plateBendSherChkBox.CheckedChanged += new EventHandler(selectOthersClicked);
                downloadsTabPage.Controls.Add(plateBendSherChkBox);

                plateMembSherChkBox = new CheckBox();
                plateMembSherChkBox.Location = new Point(50, 286);
                plateMembSherChkBox.Width = buttonWidth;
                plateMembSherChkBox.Text = MEMBRANE_SHEAR_FORCE;
                plateMembSherChkBox.Name = "plateBendSherChkBox";
                plateMembSherChkBox.CheckedChanged += new EventHandler(selectOthersClicked);
                downloadsTabPage.Controls.Add(plateMembSherChkBox);

                plateGloMomentCheckBox = new CheckBox();
                plateGloMomentCheckBox.Location = new Point(50, 316);
                plateGloMomentCheckBox.Width = buttonWidth;
                plateGloMomentCheckBox.Text = PLATE_GLOBAL_MOMENTS;
                plateGloMomentCheckBox.Name = "plateMomentCheckBox";
                plateGloMomentCheckBox.CheckedChanged += new EventHandler(selectOthersClicked);
                downloadsTabPage.Controls.Add(plateGloMomentCheckBox);

            }

            // The export button collects whichever grids are ticked when it is clicked. It does
            // not require "Download All".
            memberPeakExportBut = new Button();

            memberPeakExportBut.Text = " Export To Excel";
            memberPeakExportBut.Location = new Point(250, 16);
            memberPeakExportBut.Width = buttonWidth;
            memberPeakExportBut.Click += new EventHandler(memberDispExportClicked);
            downloadsTabPage.Controls.Add(memberPeakExportBut);

            // The Downloads tab is added after all result tabs, so it is always the last tab.
            tabControl1.Controls.Add(downloadsTabPage);

            // The LinkLabel is always created, but it is added to the tab only when the link text
            // is non-empty. The same pattern repeats for the download and HTML links below.
            viewHyperLink = new LinkLabel();
            viewLink = resultObject["view_link"] != null ? resultObject["view_link"].ToString() : "";
            if (viewLink != null && viewLink != "")
            {
                viewHyperLink.AutoSize = true;
                viewHyperLink.Location = new System.Drawing.Point(250, 56);
                viewHyperLink.Name = "view_link";
                viewHyperLink.Size = new System.Drawing.Size(162, 15);
                viewHyperLink.TabStop = true;
                viewHyperLink.Text = "View Results";
                viewHyperLink.LinkClicked += new LinkLabelLinkClickedEventHandler(view_LinkClicked);
                downloadsTabPage.Controls.Add(viewHyperLink);
            }

            downloadHyperLink = new LinkLabel();
            downloadLink = resultObject["download_link"] != null ? resultObject["download_link"].ToString() : "";
            if (downloadLink != null && downloadLink != "")
            {
                downloadHyperLink.AutoSize = true;
                downloadHyperLink.Location = new System.Drawing.Point(250, 86);
                downloadHyperLink.Name = "dowload_link";
                downloadHyperLink.Size = new System.Drawing.Size(162, 15);
                downloadHyperLink.TabStop = true;
                downloadHyperLink.Text = "Download Results";
                downloadHyperLink.LinkClicked += new LinkLabelLinkClickedEventHandler(download_LinkClicked);
                downloadsTabPage.Controls.Add(downloadHyperLink);
            }

            htmlDownloadHyperLink = new LinkLabel();
            htmlDownloadLink = resultObject["html_download_link"] != null ? resultObject["html_download_link"].ToString() : "";
            if (htmlDownloadLink != null && htmlDownloadLink != "")
            {
                htmlDownloadHyperLink.AutoSize = true;
                htmlDownloadHyperLink.Location = new System.Drawing.Point(250, 116);
                htmlDownloadHyperLink.Name = "html_dowload_link";
                htmlDownloadHyperLink.Size = new System.Drawing.Size(162, 15);
                htmlDownloadHyperLink.TabStop = true;
                htmlDownloadHyperLink.Text = "Download HTML Results";
                htmlDownloadHyperLink.LinkClicked += new LinkLabelLinkClickedEventHandler(htmlDownload_LinkClicked);
                downloadsTabPage.Controls.Add(htmlDownloadHyperLink);
            }

        }

        /// <summary>
        /// All three link handlers send their stored string to OpenWebLink, which decides whether
        /// it may be opened.
        /// </summary>
        private void view_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenWebLink(viewLink);
        }

        private void download_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenWebLink(downloadLink);
        }

        private void htmlDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenWebLink(htmlDownloadLink);
        }

        /// <summary>
        /// Opens an http or https link in the default browser
        /// </summary>
        private static void OpenWebLink(string link)
        {
            // TryCreate with UriKind.Absolute rejects relative text such as "results/1", and the
            // scheme test then rejects absolute non-web schemes such as file or mailto. Rejected
            // links do nothing and show no message. AbsoluteUri passes on the normalized form of
            // the address.
            Uri uri;
            if (Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                PromptService.OpenTheLink(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Copies the master state to every control whose exact type is CheckBox, including the
        /// master itself; setting it to its current value raises no further event. Each child
        /// change fires selectOthersClicked. When checking, the children become true, so nothing
        /// more happens. When unchecking, the master is already false, so the handler's condition
        /// fails.
        /// </summary>
        private void selectAllClicked(object sender, EventArgs e)
        {
            bool value = selectAllDownloads.Checked;

            foreach (Control control in downloadsTabPage.Controls)
            {
                if (control.GetType() == typeof(CheckBox))
                {
                    ((CheckBox)control).Checked = value;
                }
            }
        }

        /// <summary>
        /// Only reacts when a child becomes unchecked while "Download All" is ticked. Setting the
        /// master to false raises its CheckedChanged, so selectAllClicked then runs with false.
        /// </summary>
        private void selectOthersClicked(object sender, EventArgs e)
        {
            if (!((CheckBox)sender).Checked && selectAllDownloads.Checked)
            {
                selectAllDownloads.Checked = false;
            }

        }

        /// <summary>
        /// Builds the export request. If "Download All" is ticked, every checkbox is re-ticked
        /// first. Each ticked checkbox then adds its grid under the section title constant, and
        /// those titles become the keys handed to the Excel exporter. With nothing ticked, the user
        /// gets a message and no file is written.
        /// </summary>
        private void memberDispExportClicked(object sender, EventArgs e)
        {
            DownloadOptions downloadOptions = new DownloadOptions();
            Dictionary<string, DataGridView> dataGridViewDictionary = new Dictionary<string, DataGridView>();
            // Ends equal to the number of entries added to dataGridViewDictionary. It is used only
            // to detect the empty selection.
            int noOptionsSelected = 0;
            bool dwnloadAll = selectAllDownloads.Checked;
            // Re-syncs the children with the master before they are read below.
            if (dwnloadAll)
            {
                foreach (Control control in downloadsTabPage.Controls)
                {
                    if (control.GetType() == typeof(CheckBox))
                    {
                        ((CheckBox)control).Checked = dwnloadAll;
                    }
                }
            }

            // Each title constant is added at most once per click, because a fresh dictionary is
            // built on every click.
            if (reactionsCheckBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(REACTIONS, reactionsDataGrid);
            }

            if (memberEFCheckBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(MEMBER_END_FORCES, memberEFDataGrid);
            }

            if (nodalDisplCheckBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(NODAL_DISPLACEMENTS, nodalDisplDataGrid);
            }

            if (memberDisplCheckBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(MEMBER_DISPLACEMENTS, memberDisplDataGrid);
            }
            if (memberStressCheckBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(MEMBER_STRESSES, memberStressDataGrid);
            }

            if (memberPeakCheckBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(MEMBER_PEAK_RESULTS, memberPeakDataGrid);
            }

            // Plate checkboxes exist only for plate models, so a null field counts as not
            // selected.
            if (princStresVonChkBox != null && princStresVonChkBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(PLATE_PRINC_STR_VON_MIS, platePrnStrVoMisDataGrid);
            }

            if (plateBendSherChkBox != null && plateBendSherChkBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(PLATE_BEND_SHEAR_STRS, plateBenShearStrDataGrid);
            }

            if (plateMembSherChkBox != null && plateMembSherChkBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(MEMBRANE_SHEAR_FORCE, plateMemShearForceDataGrid);
            }

            if (plateGloMomentCheckBox != null && plateGloMomentCheckBox.Checked)
            {
                noOptionsSelected++;
                dataGridViewDictionary.Add(PLATE_GLOBAL_MOMENTS, plateGlobalMomDataGrid);
            }

            // Returning here leaves downloadOptions unused and no exporter is created.
            if (noOptionsSelected == 0)
            {
                PromptService.ShowInformationToUser("Please Select At least one option to Download ");
                return;
            }

            downloadOptions.dataGridViewDict = dataGridViewDictionary;
            // ToShortDateString follows the current culture. Slashes are replaced with underscores
            // because "/" cannot appear in a Windows file name.
            String dt = DateTime.Now.ToShortDateString();
            dt = dt.Replace("/", "_");
            // The report goes next to the model file and takes its name without the extension.
            downloadOptions.downloadFileName = System.IO.Path.ChangeExtension(fullPath, null) + "_SeldeZa_Report_" + dt + ".xlsx";
            // Both dataGridViewDict and downloadFileName are set before this call hands the
            // options to the exporter.
            ExcelExporterService excelExporter = new ExcelExporterService();
            excelExporter.GenerateAndExportExcel(downloadOptions);
        }

        private void S3DResultsForm_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Every load case filter handler works the same way. It casts the grid's DataSource back
        /// to the DataTable it was built with and sets RowFilter on that table's DefaultView, which
        /// the grid shows. The column name is bracketed because it contains a space, and the %
        /// wildcards on both sides make it a substring match. For example, typing "DL" keeps
        /// "DL+LL", and an empty box gives '%%', which keeps every row.
        /// </summary>
        private void lcReTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)reactionsDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcReTextBox.Text));
        }

        /// <summary>
        /// Filters the nodal displacements grid. Its table comes from NodeDisplayUtil and must have
        /// a "Load Case" column for the expression to evaluate.
        /// </summary>
        private void lcNDTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)nodalDisplDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcNDTextBox.Text));
        }

        /// <summary>
        /// Filters the member displacements grid.
        /// </summary>
        private void lcMDTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)memberDisplDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcMDTextBox.Text));
        }


        /// <summary>
        /// Filters the member end forces grid.
        /// </summary>
        private void lcMEFTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)memberEFDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcMEFTextBox.Text));
        }

        /// <summary>
        /// Filters the member stresses grid.
        /// </summary>
        private void lcMSTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)memberStressDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcMSTextBox.Text));
        }

        /// <summary>
        /// Filters the member peak results grid.
        /// </summary>
        private void lcMPRTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)memberPeakDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcMPRTextBox.Text));
        }

        /// <summary>
        /// Filters the principal stress and von Mises grid. The handler is attached only when that
        /// plate table was built, so this grid exists whenever it runs.
        /// </summary>
        private void lcPSVMTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)platePrnStrVoMisDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcPSVMTextBox.Text));
        }

        /// <summary>
        /// Filters the bending and shear stress grid. It is attached only when that plate table was
        /// built.
        /// </summary>
        private void lcPBSSTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)plateBenShearStrDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcPBSSTextBox.Text));
        }

        /// <summary>
        /// Filters the membrane and shear force grid. It is attached only when that plate table was
        /// built.
        /// </summary>
        private void lcPMSSTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)plateMemShearForceDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcPMSSTextBox.Text));
        }

        /// <summary>
        /// Filters the plate global moments grid. It is attached only when that plate table was
        /// built.
        /// </summary>
        private void lcPGMTextBox1_TextChanged(object sender, EventArgs e)
        {

            ((DataTable)plateGlobalMomDataGrid.DataSource).DefaultView.RowFilter = string.Format("[Load Case] LIKE '%{0}%'", EscapeRowFilterValue(lcPGMTextBox.Text));
        }

        /// <summary>
        /// Escapes a value for use inside a LIKE pattern of a row filter
        /// </summary>
        private static string EscapeRowFilterValue(string value)
        {
            // A null value becomes an empty string, which gives the pattern '%%' and so matches
            // every row.
            if (value == null)
            {
                return string.Empty;
            }
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                // In a DataColumn LIKE expression, * and % are wildcards and [ ] are the escape
                // brackets, so each is wrapped in brackets to match literally. For example, "50%"
                // becomes "50[%]".
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                {
                    escaped.Append('[').Append(ch).Append(']');
                }
                else if (ch == '\'')
                {
                    // The pattern sits inside single quotes in the filter expression, so a quote
                    // is doubled. For example, "A'B" becomes "A''B", and a lone quote no longer
                    // ends the string literal early.
                    escaped.Append("''");
                }
                else
                {
                    escaped.Append(ch);
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Function to generate DataTable for Reactions
        /// </summary>
        /// <returns>
        /// DataTable for Reactions
        /// </returns>
        private DataTable GetReactionDataTable()
        {
            // Builds one string row per (load case, reaction node) pair, with columns in
            // reactionHeader order. For example, a case named "LC1" whose reactions object is
            // {"5": {"Fx":1, ...}} yields the row "LC1", "5", "1", and so on. Values are stored as
            // text, as JSON ToString renders them.
            List<string[]> rowList = new List<string[]>();

            string[] reactionHeader = { "Load Case", "Node Number", "Fx (kN)", "Fy (kN)", "Fz (kN)", "Mx (kN-m)", "My (kN-m)", "Mz (kN-m)" };

            // Values() yields the property values of the root object, so each load case is looked
            // up by position rather than by its key.
            JToken[] loadCases = analysisResuObject.Values().ToArray();

            for (int i = 0; i < loadCases.Length; i++)
            {
                string name = (string)loadCases[i]["name"];
                string type = (string)loadCases[i]["type"];
                // The children of the reactions object are properties: the property name is the
                // node number, and the property value holds the six force and moment components.
                List<JToken> reactions = loadCases[i]["reactions"].ToList();
                foreach (JToken reaction in reactions)
                {
                    JProperty reactionProp = reaction.ToObject<JProperty>();
                    string[] reacArray = new string[reactionHeader.Length];
                    reacArray[0] = name;
                    reacArray[1] = reactionProp.Name;
                    reacArray[2] = reactionProp.Value["Fx"].ToString();
                    reacArray[3] = reactionProp.Value["Fy"].ToString();
                    reacArray[4] = reactionProp.Value["Fz"].ToString();
                    reacArray[5] = reactionProp.Value["Mx"].ToString();
                    reacArray[6] = reactionProp.Value["My"].ToString();
                    reacArray[7] = reactionProp.Value["Mz"].ToString();
                    rowList.Add(reacArray);
                }
            }
            // The list and header are turned into the DataTable that reactionsDataGrid binds to.
            // Its "Load Case" column is what lcReTextBox1_TextChanged filters on.
            var reactionDt = S3DResultDisplayUtil.ConvertListToDataTable(rowList, reactionHeader);
            return reactionDt;
        }

        /// <summary>
        /// Static pass-through to S3DResultDisplayUtil.GetPropertyValues with the same arguments,
        /// returning its result unchanged.
        /// </summary>
        public static int GetPropertyValues(string[,] memberDispl2D, int firstDCounter, JProperty jProperty, string propertyName, int secondDCounter)
        {
            return S3DResultDisplayUtil.GetPropertyValues(memberDispl2D, firstDCounter, jProperty, propertyName, secondDCounter);
        }

        /// <summary>
        /// Static pass-through to S3DResultDisplayUtil.GetMinMaxPropertyValues with the same
        /// arguments, returning its result unchanged.
        /// </summary>
        public static int GetMinMaxPropertyValues(string[,] memberDispl2D, int firstDCounter, JProperty jProperty, string propertyName, int secondDCounter)
        {
            return S3DResultDisplayUtil.GetMinMaxPropertyValues(memberDispl2D, firstDCounter, jProperty, propertyName, secondDCounter);
        }
    }
}
