/*
 * Shows one check box for each of three element kinds for a single document, and ticks in advance
 * those named in the stored visibility entries for that document's name. Every check-state change
 * appends that box's text to VisibilityList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Newtonsoft.Json.Linq;
using ElleTro.Models;

namespace NorteTec.Forms
{

    public class S3DVisiblitySettingsForm : Form
    {

        private System.ComponentModel.Container components = null;

        private System.Windows.Forms.CheckBox nodesCheckBox;
        private System.Windows.Forms.CheckBox membersCheckBox;
        private System.Windows.Forms.CheckBox meshedPlateCheckBox;
        private System.Windows.Forms.Label visibilityLabel;
        private System.Windows.Forms.ComboBox plateCombo;
        private System.Windows.Forms.Button applyButton;


        public List<string> VisibilityList { get; set; } = new List<string>();
        private string docName;

        public S3DVisiblitySettingsForm(string docName)
        {
           
            // The name is stored before InitializeComponent runs because the stored-settings
            // lookup there uses it as the key.
            this.docName = docName;
            InitializeComponent();
        }

        /// <summary>
        /// When docName has no entry, TryGetValue sets the list to null, and the null check then
        /// swaps in an empty one. The handlers are attached before Checked is set, so each box
        /// ticked in advance already adds its text to VisibilityList.
        /// </summary>
        private void InitializeComponent()
        {
            List<string> visiblityList = new List<string>();
            if (VisibilitySettings.VisiblityDict != null)
            {
                VisibilitySettings.VisiblityDict.TryGetValue(docName, out visiblityList);
            }
            if (visiblityList == null)
            {
                visiblityList = new List<string>();
            }



            this.Size = new System.Drawing.Size(300, 500);
            
            this.visibilityLabel = new Label();
            this.visibilityLabel.Text = "Visibility Settings ";
            this.visibilityLabel.Size = new System.Drawing.Size(200, 50);
            this.visibilityLabel.Location = new System.Drawing.Point(50, 50);
            
            this.nodesCheckBox = new System.Windows.Forms.CheckBox();
            this.nodesCheckBox.Text = "Nodes";
            this.nodesCheckBox.CheckedChanged+= VisibleCheckBoxChecked;
            this.nodesCheckBox.Location = new System.Drawing.Point(50, 100);
            if(visiblityList.Contains("Nodes"))
            {
                this.nodesCheckBox.Checked = true;
            }
            
            this.membersCheckBox = new System.Windows.Forms.CheckBox();
            this.membersCheckBox.Text = "Members";
            this.membersCheckBox.CheckedChanged+= VisibleCheckBoxChecked;
            this.membersCheckBox.Location = new System.Drawing.Point(50, 150);
            if (visiblityList.Contains("Members"))
            {
                this.membersCheckBox.Checked = true;
            }

            this.meshedPlateCheckBox = new System.Windows.Forms.CheckBox();
            this.meshedPlateCheckBox.Text = "Meshed Plates";
            this.meshedPlateCheckBox.CheckedChanged+= VisibleCheckBoxChecked;
            this.meshedPlateCheckBox.Size = new System.Drawing.Size(200, 50);
            this.meshedPlateCheckBox.Location = new System.Drawing.Point(50, 180);
            if (visiblityList.Contains("Meshed Plates"))
            {
                this.meshedPlateCheckBox.Checked = true;
            }

            this.applyButton = new Button();
            this.applyButton.Text = "Apply";
            this.applyButton.Location = new System.Drawing.Point(200, 350);
            this.applyButton.Click += ApplyButtonClicked;


            this.Controls.Add(this.visibilityLabel);
            this.Controls.Add(this.nodesCheckBox);
            this.Controls.Add(this.membersCheckBox);
            this.Controls.Add(this.meshedPlateCheckBox);
            this.Controls.Add(this.applyButton);
        }

        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            
            this.Close();
            
        }

        private void VisibleCheckBoxChecked(object sender, EventArgs e)
        {
            if(sender is System.Windows.Forms.CheckBox)
            {
                System.Windows.Forms.CheckBox checkBox = (System.Windows.Forms.CheckBox)sender;
                string checkBoxText = checkBox.Text;
                VisibilityList.Add(checkBoxText);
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
