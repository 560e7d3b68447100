/*
 * Builds a form for picking which result property and which load case to visualize from a JSON
 * analysis result. The property choices are a fixed list, and the load cases are read from the
 * JSON. Each combo selection writes its text straight into analysisVisualContext as it happens,
 * and Apply only closes the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Newtonsoft.Json.Linq;
using NorteTec.Models;

namespace NorteTec.Forms
{

    public class S3DVisualizationInputForm : Form
    {

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.RadioButton xDisplacements;
        private System.Windows.Forms.RadioButton yDisplacements;
        private System.Windows.Forms.RadioButton zDisplacements;
        private System.Windows.Forms.Label propertyLabel;
        private System.Windows.Forms.ComboBox propertyCombo;
        private System.Windows.Forms.Label loadCaseLabel;
        private System.Windows.Forms.ComboBox loadCaseCombo;
        private System.Windows.Forms.Button applyButton;
        private JObject analysisJsonModObj;
        private List<string> loadCaseList;


        /// <summary>
        /// This starts as a new context, and its fields are set only when a combo selection
        /// changes, so closing without picking leaves both as VisualizationContext initializes
        /// them.
        /// </summary>
        public VisualizationContext analysisVisualContext { get; set; } = new VisualizationContext();

        public S3DVisualizationInputForm(JObject analysisJsonModObj)
        {
            // This must be set before InitializeComponent, because the load-case combo is filled
            // from it there.
            this.analysisJsonModObj = analysisJsonModObj;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Size = new System.Drawing.Size(300, 500);
            
            this.propertyLabel = new Label();
            this.propertyLabel.Text = "Property ";
           
            this.propertyLabel.Location = new System.Drawing.Point(50, 50);


            propertyCombo = new ComboBox();
            propertyCombo.Width = 150;
            propertyCombo.Items.Add("Membrane Force X");
            propertyCombo.Items.Add("Membrane Force Y");
            propertyCombo.Items.Add("Membrane Force XY");
            propertyCombo.Items.Add("Shear Force XZ");
            propertyCombo.Items.Add("Shear Force YZ");
            propertyCombo.Items.Add("Moment X");
            propertyCombo.Items.Add("Moment Y");
            propertyCombo.Items.Add("Moment XY");
            propertyCombo.Items.Add("Displacement X");
            propertyCombo.Items.Add("Displacement Y");
            propertyCombo.Items.Add("Displacement Z");
            propertyCombo.Items.Add("Displacement Sum");
            propertyCombo.Items.Add("Shear Stress XY");
            propertyCombo.Items.Add("Von Mises Stress");
            propertyCombo.Items.Add("Major Principal Stress");
            propertyCombo.Items.Add("Minor Principal Stress");
            propertyCombo.SelectedIndexChanged += new EventHandler(PlateComboBoxChanged);
            propertyCombo.Location = new System.Drawing.Point(50, 75);




            this.loadCaseLabel = new Label();
            this.loadCaseLabel.Text = "Load Case ";



            this.loadCaseLabel.Location = new System.Drawing.Point(50, 110);

            this.loadCaseCombo = new ComboBox();
            loadCaseCombo.Width = 150;
            this.loadCaseList = GetLoadCaseList(this.analysisJsonModObj);
            foreach (var loadCase in this.loadCaseList)
            {
                this.loadCaseCombo.Items.Add(loadCase);

            }
            this.loadCaseCombo.SelectedIndexChanged += new EventHandler(LoadCaseComboBoxChanged);
            loadCaseCombo.Location = new System.Drawing.Point(50, 135);


            this.applyButton = new Button();
            this.applyButton.Text = "Apply";
            this.applyButton.Location = new System.Drawing.Point(200, 350);
            this.applyButton.Click += ApplyButtonClicked;

            this.Controls.Add(this.propertyLabel);
            this.Controls.Add(this.propertyCombo);
            this.Controls.Add(this.loadCaseLabel);
            this.Controls.Add(this.loadCaseCombo);
            this.Controls.Add(this.applyButton);
        }

        /// <summary>
        /// Each top-level property value is taken as one load case, read by its "name" entry; one
        /// without that entry is left out, as the result displays skip it, and an empty object
        /// gives an empty list.
        /// </summary>
        private List<string> GetLoadCaseList( JObject analysisJsonModObj)
        {
                // Values() yields the values of the top-level properties, so for example
                // {"a":{"name":"Dead"},"b":{}} gives the tokens for a and b, and the loop keeps
                // only "Dead".
                JToken[] combos = analysisJsonModObj.Values()
                .ToArray();

            var localLoadCaseList = new List<string> { };

            for (int i = 0; i < combos.Length; i++)
            {
                // A value with no "name" key indexes to null, and the string cast keeps that null,
                // which the next check drops.
                string loadCase = (string)combos[i]["name"];
                if (loadCase != null)
                {
                    localLoadCaseList.Add(loadCase);
                }
            }

           return localLoadCaseList;
        }

        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            // No values are gathered here, because both combo handlers have already stored their
            // text at each selection change.
            this.Close();
            
        }

        private void PlateComboBoxChanged(object sender, EventArgs e)
        {
            if(sender is ComboBox)
            {
                ComboBox comboBox = (ComboBox)sender;
                string comboBoxText = comboBox.Text;
                // By the time SelectedIndexChanged fires, Text holds the newly selected item's
                // text, which here becomes one of the property names in the combo.
                analysisVisualContext.visualizationType = comboBoxText;
            }
        }

        private void LoadCaseComboBoxChanged(object sender, EventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox comboBox = (ComboBox)sender;
                string comboBoxText = comboBox.Text;
                // This stores the load case's "name" value as read by GetLoadCaseList.
                analysisVisualContext.LoadCase = comboBoxText;
            }
        }

        private void ApplyTheme(Form c)
        {
            c.Font = new Font("Arial", 12);
            c.BackColor = Color.Black;
            c.ForeColor = Color.White;
        }

    }
}
