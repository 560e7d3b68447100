using System;
using System.Windows.Forms;

namespace ElleTro.Graphics
{
    /// <summary>
    /// Shows every field of RevitApp.box_settings. Save writes them back, so the next command reads
    /// what was typed here.
    /// </summary>
    public class SettingsForm : Form
    {
        private readonly TableLayoutPanel layout = new TableLayoutPanel();
        private readonly TextBox username = new TextBox { Name = "username" };
        private readonly TextBox token_ID = new TextBox { Name = "token_ID", UseSystemPasswordChar = true };
        private readonly CheckBox launch_seldeza = new CheckBox { Name = "launch_seldeza", Text = "Open S3D after export" };
        private readonly CheckBox run_solver = new CheckBox { Name = "run_solver", Text = "Run the solver on export" };
        private readonly CheckBox inc_fl = new CheckBox { Name = "inc_fl", Text = "Include floors" };
        private readonly CheckBox inc_wl = new CheckBox { Name = "inc_wl", Text = "Include walls" };
        private readonly CheckBox inc_loads = new CheckBox { Name = "inc_loads", Text = "Include loads" };
        private readonly CheckBox use_cont_memb = new CheckBox { Name = "use_cont_memb", Text = "Use continuous members" };
        private readonly NumericUpDown con_mem_tol = new NumericUpDown { Name = "con_mem_tol", DecimalPlaces = 4, Increment = 0.001M, Maximum = 1000 };
        private readonly CheckBox repair_model = new CheckBox { Name = "repair_model", Text = "Repair the model" };
        private readonly TextBox filename = new TextBox { Name = "filename" };
        private readonly TextBox filepath = new TextBox { Name = "filepath" };
        private readonly NumericUpDown timeOut = new NumericUpDown { Name = "timeOut", Minimum = 1, Maximum = 1440 };

        public SettingsForm()
        {
            Text = "SeldeZa Settings";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            layout.ColumnCount = 2;
            layout.AutoSize = true;
            layout.Dock = DockStyle.Fill;

            DialogSettings settings = RevitApp.box_settings;
            username.Text = settings.username;
            token_ID.Text = settings.token_ID;
            launch_seldeza.Checked = settings.launch_seldeza;
            run_solver.Checked = settings.run_solver;
            inc_fl.Checked = settings.inc_fl;
            inc_wl.Checked = settings.inc_wl;
            inc_loads.Checked = settings.inc_loads;
            use_cont_memb.Checked = settings.use_cont_memb;
            con_mem_tol.Value = (decimal)settings.con_mem_tol;
            repair_model.Checked = settings.repair_model;
            filename.Text = settings.filename;
            filepath.Text = settings.filepath;
            timeOut.Value = settings.timeOut;

            AddRow("Username", username);
            AddRow("API Key", token_ID);
            AddRow("", launch_seldeza);
            AddRow("", run_solver);
            AddRow("", inc_fl);
            AddRow("", inc_wl);
            AddRow("", inc_loads);
            AddRow("", use_cont_memb);
            AddRow("Continuous member tolerance", con_mem_tol);
            AddRow("", repair_model);
            AddRow("File name", filename);
            AddRow("File path", filepath);
            AddRow("Time out (minutes)", timeOut);

            Button save = new Button { Name = "save", Text = "Save" };
            save.Click += SaveClicked;
            Button cancel = new Button { Name = "cancel", Text = "Cancel" };
            cancel.Click += (sender, e) => Close();
            AddRow(cancel, save);
            AcceptButton = save;
            CancelButton = cancel;
            Controls.Add(layout);
        }

        private void AddRow(string label, Control control)
        {
            AddRow(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, control);
        }

        private void AddRow(Control left, Control right)
        {
            right.Width = 200;
            layout.Controls.Add(left);
            layout.Controls.Add(right);
        }

        private void SaveClicked(object sender, EventArgs e)
        {
            DialogSettings settings = RevitApp.box_settings;
            settings.username = username.Text;
            settings.token_ID = token_ID.Text;
            settings.launch_seldeza = launch_seldeza.Checked;
            settings.run_solver = run_solver.Checked;
            settings.inc_fl = inc_fl.Checked;
            settings.inc_wl = inc_wl.Checked;
            settings.inc_loads = inc_loads.Checked;
            settings.use_cont_memb = use_cont_memb.Checked;
            settings.con_mem_tol = (double)con_mem_tol.Value;
            settings.repair_model = repair_model.Checked;
            settings.filename = filename.Text;
            settings.filepath = filepath.Text;
            settings.timeOut = (int)timeOut.Value;
            Close();
        }
    }
}
