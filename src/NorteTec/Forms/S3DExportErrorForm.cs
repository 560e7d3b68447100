/*
 * Shows an export failure message below a fixed header, in a window sized to the text. If the
 * message holds an "<a" tag, the text before the tag is kept and the anchor's inner text is
 * appended after it. The href value, joined to the platform base address, becomes the link opened
 * through the prompt service. Without a tag the label is disabled and points at the help page.
 * Commas become line breaks before the text is measured.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Binding = System.Windows.Forms.Binding;

namespace NorteTec.Forms
{
    public class S3DExportErrorForm : Form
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
        /// Set only when the message's href uses single quotes; for example, href='/x'&gt; gives
        /// the base address followed by "/x". Otherwise the click handler falls back to the help
        /// page.
        /// </summary>
        string errorLink;

        /// <summary>
        /// Simple error form that displays the export error message.
        /// </summary>
        /// <param name="message">The message to be displayed, i.e. The error tag will be displayed in the error label.</param>        
        public S3DExportErrorForm(string message)
        {
            this.message = message;

            InitializeComponent();


        }

        public S3DExportErrorForm(string message, string link)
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
            this.errorHeaderLabel.Text = "Export has failed due to below errors";

      


            this.errorLabel.ForeColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.errorLabel.Name = "DynamicLinkLabel";
            this.errorLabel.Font = new Font("Tahoma", 10);
            this.errorLabel.Location = new System.Drawing.Point(20, 50);
            this.errorLabel.AutoSize = true;
            this.errorLabel.TextAlign = ContentAlignment.MiddleLeft;

            if (message != null && message.Contains("<a"))
            {
                errorLabel.LinkClicked += new
                LinkLabelLinkClickedEventHandler(LinkedLabelClicked);

                int toDelIndex = message.IndexOf("<a");

                string messageStart = message.Substring(0, toDelIndex);

                string linkUrl = "";
                string linkLab = "";
                string linkLabMatch = "href=.*>(.*)<.*";

                Match linkLabContain = Regex.Match(message, linkLabMatch);

                if (linkLabContain.Success)
                {
                    linkLab = linkLabContain.Groups[1].Value;
                }

                string hrefMatch = "href='(.*)'>";
                Match hrefContain = Regex.Match(message, hrefMatch);

                if (hrefContain.Success)
                {
                    linkUrl = hrefContain.Groups[1].Value;
                    errorLink = "https://platform.example" + linkUrl;
                }

                message = messageStart + linkLab + Environment.NewLine;
            } else
            {
                this.errorLabel.Enabled = false;

                this.errorLabel.LinkClicked += new
                LinkLabelLinkClickedEventHandler(LinkedLabelClicked);
                errorLink = "https://help.example/structural-3d/solving/list-of-errors/";
            }

            if (message.Contains(","))
            {
                message = message.Replace(",", Environment.NewLine);
            }

            errorLabel.Text = message;

            int wantedWidth = Screen.GetWorkingArea(this).Width - 480;

            int labelWidth = Math.Min(TextRenderer.MeasureText(message, Control.DefaultFont).Width, wantedWidth);
            labelWidth = Math.Max(labelWidth, 640);

            int labelHeight = Math.Max(64,
                TextRenderer.MeasureText(message, Control.DefaultFont, new Size(labelWidth, 0),
                TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl
                ).Height);


            if(message != null && message.Contains("Here"))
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
