/*
 * Lets the user pick which design property to visualize. Each selection change stores the combo
 * box text in analysisVisualContext.visualizationType, which the caller reads after the form
 * closes. Apply only closes the form, so a form closed any other way still keeps the last
 * selection.
 */
using System;
using System.Collections.Generic;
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
    public class S3DDesignVisualizationForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Property
        /// </summary>
        public VisualizationContext analysisVisualContext { get; set; } = new VisualizationContext();

        private RadioButton xDisplacements;
        private RadioButton yDisplacements;
        private RadioButton zDisplacements;

        Label propertyLabel;
        ComboBox propertyCombo;
        Button applyButton;

        JObject designJsonModObj;

        List<string> loadCaseList;

        /// <summary>
        /// The JSON object is kept in a field; building the controls does not depend on it.
        /// </summary>
        public S3DDesignVisualizationForm(JObject designJsonModObj)
        {
            this.designJsonModObj = designJsonModObj;
            InitializeComponent();
        }

        /// <summary>
        /// Set size and controls of the window
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(300, 500);

            propertyLabel = new Label();
            propertyLabel.Text = "Property ";
            propertyLabel.Location = new Point(50, 50);

            propertyCombo = new ComboBox();
            propertyCombo.Width = 150;
            propertyCombo.Items.Add("Shear Z");
            propertyCombo.Items.Add("Shear Y");
            propertyCombo.Items.Add("Moment Y");
            propertyCombo.Items.Add("Moment Z");
            propertyCombo.Items.Add("Displacement");
            propertyCombo.Items.Add("Slenderness");
            propertyCombo.Items.Add("Combined Axial & Moment");
            propertyCombo.SelectedIndexChanged += new EventHandler(PropertyComboBoxChanged);
            propertyCombo.Location = new Point(50, 75);

            applyButton = new Button();
            applyButton.Text = "Apply";
            applyButton.Location = new Point(200, 350);
            applyButton.Click += new EventHandler(ApplyButtonClicked);


            this.Controls.Add(propertyLabel);
            this.Controls.Add(propertyCombo);
            this.Controls.Add(applyButton);
        }

        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stores the display text itself, such as "Combined Axial &amp; Moment", so any consumer
        /// must match these exact strings. With no selection, the property keeps the value a new
        /// VisualizationContext starts with.
        /// </summary>
        private void PropertyComboBoxChanged(object sender, EventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox analysisComboBox = (ComboBox)sender;
                string analysisType = analysisComboBox.Text;
                analysisVisualContext.visualizationType = analysisType;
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
