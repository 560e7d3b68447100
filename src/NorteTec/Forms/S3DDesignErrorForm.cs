/*
 * Shows a design failure message below a fixed header, in a window sized to the text. Any text
 * from an "<a" tag onward is cut off, a help prompt is always appended, and every comma becomes a
 * line break. The word "Here" becomes a link that opens a help page through the prompt service.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Binding = System.Windows.Forms.Binding;

namespace NorteTec.Forms
{
    public class S3DDesignErrorForm : Form
    {
        /// <summary>
        /// The label that will be displayed, section below gets loaded on Solving.
        /// </summary>
        Label errorHeaderLabel = null;

        /// <summary>
        /// Label that displays the error message.
        /// </summary>
        LinkLabel errorLabel = null;

        /// <summary>
        /// Okay button to dismiss out of the form.
        /// </summary>
        Button okButton = null;

        /// <summary>
        /// The message to be displayed in the Form
        /// </summary>
        string message;

        /// <summary>
        /// Both branches of the build set this address, so it is filled before any click can reach
        /// the handler.
        /// </summary>
        string errorLink;

        public S3DDesignErrorForm(string message)
        {
            this.message = message;

            InitializeComponent();


        }

        private void InitializeComponent()
        {

            this.errorHeaderLabel = new Label();
            this.errorLabel = new LinkLabel();
            this.errorHeaderLabel.ForeColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.errorHeaderLabel.Name = "DynamicLinkLabel";
            this.errorHeaderLabel.Location = new System.Drawing.Point(20, 20);
            this.errorHeaderLabel.AutoSize = true;
            this.errorHeaderLabel.Font = new Font("Tahoma", 13);
            this.errorHeaderLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.errorHeaderLabel.Text = "Design has failed due to below errors";

            this.errorLabel.ForeColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.errorLabel.Name = "DynamicLinkLabel";
            this.errorLabel.Font = new Font("Tahoma", 10);
            this.errorLabel.Location = new System.Drawing.Point(20, 50);
            this.errorLabel.AutoSize = true;
            this.errorLabel.TextAlign = ContentAlignment.MiddleLeft;

            if (message != null && message.Contains("<a"))
            {
                this.errorLabel.LinkClicked += new
                LinkLabelLinkClickedEventHandler(LinkedLabelClicked);

                int toDelIndex = message.IndexOf("<a");

                message = message.Substring(0, toDelIndex);

                errorLink = "https://help.example/structural-3d/solving/list-of-errors/";                

                message = message + " Need help? Visit Here " + Environment.NewLine;

            } else
            {
                this.errorLabel.LinkClicked += new
                LinkLabelLinkClickedEventHandler(LinkedLabelClicked);
                errorLink = "https://help.example/structural-3d/solving/list-of-errors/";
                message = message + " Need help? Visit Here " + Environment.NewLine;
            }
               


            if (message.Contains(","))
            {
                message = message.Replace(",", Environment.NewLine);
            }

            errorLabel.Text = message;

            int wantedWidth = Screen.GetWorkingArea(this).Width - 480;

            int labelWidth = Math.Min(TextRenderer.MeasureText(message, Control.DefaultFont).Width, wantedWidth);
            labelWidth = Math.Max(labelWidth, 640);


            int labelHeight = Math.Max(64, TextRenderer.MeasureText(message, Control.DefaultFont, new Size(labelWidth, 0), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl).Height);


            if (message != null && message.Contains("Here"))
            {
                int linkedOpenIndex = message.IndexOf("Here");
                int linkedClosedIndex = linkedOpenIndex + 4;
                LinkArea linkArea = new LinkArea(linkedOpenIndex, linkedClosedIndex - linkedOpenIndex);
                this.errorLabel.LinkArea = linkArea;
            }

            okButton = new Button();
            okButton.Click += new EventHandler(OkButtonClicked);

            Controls.Add(errorHeaderLabel);
            Controls.Add(errorLabel);
            Size = new Size(labelWidth + 100, labelHeight + 100);
        }
           
            private void LinkedLabelClicked(object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            
            // Falls back to the help page if the address was cleared.
            if(errorLink == null || errorLink == "")
            {
                errorLink = "https://help.example/structural-3d/solving/list-of-errors/";
            }
            ElleTro.Services.PromptService.OpenTheLink(errorLink);
        }

        private void OkButtonClicked(object sender, EventArgs e)
        {
            Close();
        }


    }
}
