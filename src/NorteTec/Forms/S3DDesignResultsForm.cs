/*
 * Shows member design results in a tabbed window. The window holds a grid of design ratios built
 * from the design result JSON, a status filter box and an Excel export. GetRatiosDataTable runs
 * during InitializeComponent, so designResuObject must be assigned before the build. That same
 * call fills reportDict, which maps report keys to the addresses opened by clicks in the report
 * column. Cell formatting colours the status column and shows fixed text in the report column.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using ElleTro.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorteTec.Forms
{
    class S3DDesignResultsForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Path of the model file; the export file name is built from it.
        /// </summary>
        private string fullPath;

        /// <summary>
        /// JObject read from summary  json file.
        /// </summary>
        private JObject designResuObject;

        /// <summary>
        /// JObject read from summary  json file.
        /// </summary>
        private JObject inputJsonObject;

        private Label tab1Label1;
        internal static Dictionary<string, DesignRatioRow> mapRatios = new Dictionary<string, DesignRatioRow>();

        private string viewLink;
        private string downloadLink;
        private string htmlDownloadLink;

        private TabPage downloadsTabPage;
        private TabPage designMembRatTabPage;
        private TabControl tabControl1;

        private DataGridView memDesRatiosDataGrid;

        const string DOWNLOADS = "Downloads";
        /// <summary>
        /// Prefix stripped from a report cell value to get its reportDict key; for example,
        /// "Download-M12" gives "M12".
        /// </summary>
        const string DOWNLOAD_LINK_SUB_PORTION = "Download-";
        /// <summary>
        /// Compared with the value in column 9 to colour the cell. Any other status keeps the
        /// default colour.
        /// </summary>
        private const string FAIL_STATUS = "Fail";
        private const string PASS_STATUS = "Pass";

        /// <summary>
        /// Overwritten through the out argument in GetRatiosDataTable, so its contents come from
        /// the design results rather than from this initializer.
        /// </summary>
        internal Dictionary<string, string> reportDict = new Dictionary<string, string>();


        internal CheckBox selectAllDownloads = null;
        /// <summary>
        /// Each new tab page increments it, so the downloads page gets TabIndex 1 and the ratios
        /// page gets 2.
        /// </summary>
        internal int tabCounter = 0;
        TextBox statusTextBox;
        Label statusLabel;
        Button downloadDTRptBut;

        JObject resultObject;



        public S3DDesignResultsForm(JObject designResuObject, JObject resultObject, string fullPath)
        {
            this.designResuObject = designResuObject;
            this.resultObject = resultObject;
            this.fullPath = fullPath;

            InitializeComponent();
        }

        /// <summary>
        /// We initialize the tab controller here,
        /// with a tab that lists and filters the member design ratios.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(1500, 700);
            components = new System.ComponentModel.Container();

            this.designMembRatTabPage = new TabPage();
            this.downloadsTabPage = new TabPage();
            this.tabControl1 = new TabControl();
            this.tab1Label1 = new Label();

            downloadsTabPage.Text = DOWNLOADS;
            downloadsTabPage.Size = new Size(900, 600);
            downloadsTabPage.TabIndex = this.tabCounter += 1;

            tabControl1.Location = new Point(16, 16);
            tabControl1.Size = new Size(1500, 600);
            tabControl1.SelectedIndex = 0;
            tabControl1.TabIndex = 0;

            designMembRatTabPage.Text = "Member Design Ratios";
            designMembRatTabPage.Size = new Size(900, 600);
            designMembRatTabPage.TabIndex = this.tabCounter += 1;

            statusLabel = new Label();
            statusLabel.Text = "Status";
            statusLabel.Location = new Point(16, 16);
            statusLabel.AutoSize = false;
            statusLabel.Width = 100;

            statusTextBox = new TextBox();
            statusTextBox.Name = "Status";
            statusTextBox.TextChanged += new EventHandler(statusTextBox1_TextChanged);
            statusTextBox.Location = new Point(116, 16);

            downloadDTRptBut = new Button();
            downloadDTRptBut.Location = new Point(416, 16);
            downloadDTRptBut.Text = "Download";
            downloadDTRptBut.Click += new EventHandler(downloadDataTableRep_Clicked);

            memDesRatiosDataGrid = new DataGridView()
            {
                Name = "mesDesRatDataGrid",
                Dock = DockStyle.None,
                DataSource = GetRatiosDataTable(),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                Location = new Point(16, 50),
                Size = new Size(1500, 600),
            };
            designMembRatTabPage.Controls.Add(this.statusLabel);
            designMembRatTabPage.Controls.Add(this.statusTextBox);
            designMembRatTabPage.Controls.Add(this.downloadDTRptBut);
            designMembRatTabPage.Controls.Add(this.memDesRatiosDataGrid);

            memDesRatiosDataGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.memDesRatiosDataGrid_CellFormatting);
            memDesRatiosDataGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            memDesRatiosDataGrid.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);

            designMembRatTabPage.AutoScroll = true;

            tabControl1.Controls.Add(designMembRatTabPage);

            DataGridViewLinkColumn reportColumn = new DataGridViewLinkColumn();
            reportColumn.DataPropertyName = "Report";
            reportColumn.HeaderText = "Report";
            // No Text: under Mono, DataGridViewLinkColumn.Text throws while the column is in no
            // grid, and this column is never added to one.
            reportColumn.Width = 260;
            reportColumn.DisplayIndex = 10;
            reportColumn.UseColumnTextForLinkValue = false;

            this.Controls.Add(this.tabControl1);
        }

        /// <summary>
        /// Exports the ratios grid as one sheet named "Member Design Ratios". The date part is the
        /// short date string with its slashes replaced, so the file name follows the current
        /// culture's date format.
        /// </summary>
        private void downloadDataTableRep_Clicked(object sender, EventArgs e)
        {
            DownloadOptions downloadOptions = new DownloadOptions();

            Dictionary<string, DataGridView> dgvList = new Dictionary<string, DataGridView>();
            dgvList.Add("Member Design Ratios", memDesRatiosDataGrid);

            downloadOptions.dataGridViewDict = dgvList;

            string exportFileName = DateTime.Now.ToShortDateString();
            exportFileName = exportFileName.Replace("/", "_");

            // The output file sits beside the model, e.g. "C:\m\a.rvt" becomes
            // "C:\m\a_SeldeZa_MemberDesignReport_1_2_2024.xlsx", whatever the model's extension.
            downloadOptions.downloadFileName = System.IO.Path.ChangeExtension(fullPath, null)
                + "_SeldeZa_MemberDesignReport_"  + exportFileName + ".xlsx";

            ExcelExporterService exporter = new ExcelExporterService();
            exporter.GenerateAndExportExcel(downloadOptions);
        }

        /// <summary>
        /// Filters the grid's table view with [Status] LIKE '%text%'. Single quotes are doubled so
        /// that input containing an apostrophe still forms a valid filter expression; an empty box
        /// gives '%%'.
        /// </summary>
        private void statusTextBox1_TextChanged(object sender, EventArgs e)
        {
            (this.memDesRatiosDataGrid.DataSource as DataTable).DefaultView.RowFilter = string.Format("[Status] LIKE '%{0}%'",
                this.statusTextBox.Text.Replace("'", "''"));
        }

        /// <summary>
        /// Depends on column positions: index 9 holds the status and index 10 the report. Setting
        /// e.Value changes only the text shown, so the cell keeps the raw value that the click
        /// handler reads.
        /// </summary>
        private void memDesRatiosDataGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {

            if (e.ColumnIndex == 9 && e.Value != null && e.Value.Equals(PASS_STATUS))
            {
                e.CellStyle.BackColor = Color.Green;
            }
            if (e.ColumnIndex == 9 && e.Value != null && e.Value.Equals(FAIL_STATUS))
            {
                e.CellStyle.BackColor = Color.Red;
            }
            if (e.ColumnIndex == 10 && e.Value != null)
            {
                e.Value = "Download Report";
            }
        }

        /// <summary>
        /// Wired to both single and double click, so a double click opens the link twice. A click
        /// on the column header comes with row -1 and opens nothing.
        /// </summary>
        internal void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 10 && e.RowIndex >= 0)
            {
                // Reads the cell's raw value, not the formatted "Download Report" text, and strips
                // the prefix to get the key. If the key is not in the dictionary, TryGetValue
                // leaves url as null.
                string val = memDesRatiosDataGrid[e.ColumnIndex, e.RowIndex].Value.ToString();
                string key = val.Replace(DOWNLOAD_LINK_SUB_PORTION, "");
                string url = "";
                reportDict.TryGetValue(key, out url);
                PromptService.OpenTheLink(url);
            }
        }

        private void view_LinkClicked(object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(viewLink);
        }

        private void download_LinkClicked(object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(downloadLink);
        }

        private void htmlDownload_LinkClicked(object sender,
           LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(htmlDownloadLink);
        }

        /// <summary>
        /// Sets every control on the downloads page whose exact type is CheckBox to match the
        /// select-all box.
        /// </summary>
        private void selectAllClicked(object sender, EventArgs e)
        {
            bool selectAll = selectAllDownloads.Checked;
            foreach (Control control in downloadsTabPage.Controls)
            {
                if (control.GetType() == typeof(CheckBox))
                    ((CheckBox)control).Checked = selectAll;
            }
        }

        /// <summary>
        /// Unticking any other box clears select-all; ticking one never sets it back.
        /// </summary>
        private void selectOthersClicked(object sender, EventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox.Checked == false && selectAllDownloads.Checked == true)
            {
                selectAllDownloads.Checked = false;
            }
        }

        private void S3DResultsForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Gets column names, rows and the report map from DesignDisplayUtil, then builds a table
        /// whose columns follow the returned column list.
        /// </summary>
        private DataTable GetRatiosDataTable()
        {

            List<string[]> list = null;
            Dictionary<string, double> dict = null;
            List<string> columns = null;

            DesignDisplayUtil.GetRatioList(designResuObject, out columns,
                                          out list, out reportDict, out dict);

            DataTable table = S3DResultDisplayUtil.ConvertListToDataTable(list, columns.ToArray());

            return table;
        }

        internal class DesignRatioRow
        {
            public String MemberID { get; set; }
            public String Axial { get; set; }
            public String MomentZ { get; set; }
            public String MomentY { get; set; }
            public String ShearZ { get; set; }
            public String ShearY { get; set; }
            public String Combined { get; set; }
            public String Slenderness { get; set; }
            public String Displacement { get; set; }
            public String Status { get; set; }
            public String reportLink { get; set; }
        };
    }
}
