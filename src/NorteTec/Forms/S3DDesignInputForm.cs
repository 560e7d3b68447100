/*
 * Lets the user pick a design code from a fixed list. Each selection change writes the combo box
 * text straight into the public designContext property, which the caller reads after the form
 * closes. Apply only closes the form and saves nothing itself, so a form closed any other way
 * still keeps the last selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NorteTec.Util;
using Binding = System.Windows.Forms.Binding;
using NorteTec.Models;

namespace NorteTec.Forms
{
    internal class S3DDesignInputForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Property
        /// </summary>
        /// 
        public DesignContext designContext { get; set; } = new DesignContext();

        /// <summary>
        /// Entries are added to the combo box in this order, and the selected string is passed on
        /// unchanged as the design code.
        /// </summary>
        string[] designCodeArr = new string[] {
        "AISC_360-16_LRFD",
        "AISC_360-16_ASD",
        "AISC_360-10_LRFD",
        "AISC_360-10_ASD",
        "EN_1993-1-1-2005",
        "BS_5950-1-2000",
        "NDS_2018_ASD",
        "NDS_2018_LRFD",
        "CSA_S16-14",
        "AS_4100-1998",
        "AS_1720-2010",
        "AS_4600-2005",
        "AISI_S100-12_ASD",
        "AISI_S100-12_LRFD",
        "DNV_2-7-1_2006_with_AISC_360-10_ASD",
        "DNV_2-7-1_2006_with_AISC_360-10_LRFD",
        "IS_800-2007_LSM",
        "IS_800-1984_WSM"
        };


        private Label designCodeLabel;
        private ComboBox designCodeCombo;
        Button applyButton;

        public S3DDesignInputForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set size and controls of the window
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(300, 500);

            designCodeLabel = new Label();
            designCodeLabel.Text = "Design Code ";
            designCodeLabel.Location = new Point(50, 50);

            designCodeCombo = new ComboBox();
            designCodeCombo.Width = 150;
            foreach (string item in designCodeArr)
            {
                designCodeCombo.Items.Add(item);
            }
            designCodeCombo.SelectedIndexChanged += new EventHandler(DesignComboBoxChanged);
            designCodeCombo.Location = new Point(50, 75);

            applyButton = new Button();
            applyButton.Text = "Apply";
            applyButton.Location = new Point(200, 350);
            applyButton.Click += new EventHandler(ApplyButtonClicked);


            this.Controls.Add(designCodeLabel);
            this.Controls.Add(designCodeCombo);
            this.Controls.Add(applyButton);
        }

        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on every selection change, so only the last pick counts. If nothing is ever
        /// selected, designContext.DesignCode keeps the value a new DesignContext starts with.
        /// </summary>
        private void DesignComboBoxChanged(object sender, EventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox designCodeComboBox = (ComboBox)sender;
                string designCode = designCodeComboBox.Text;
                designContext.DesignCode = designCode;
            }
        }


        private void ApplyTheme(Form form)
        {
            form.Font = new Font("Arial", 12);
            form.BackColor = Color.Black;
            form.ForeColor = Color.White;
        }
    }
}
