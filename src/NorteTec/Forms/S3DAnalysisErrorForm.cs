/*
 * Shows an analysis failure message below a fixed header, in a dialog sized to the text. If the
 * message contains an "<a" tag, the text from the tag onward is replaced by a help prompt. The
 * word "Here" in that prompt becomes the link area, and clicking it opens a help page through the
 * prompt service.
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
    public class S3DAnalysisErrorForm : Form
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
        /// Help page address. It is set only when the message had an anchor tag; if it is still
        /// empty, the click handler fills it in.
        /// </summary>
        string errorLink;

        /// <summary>
        /// Simple error form that displays the analysis error message.
        /// </summary>
        /// <param name="message">The message to be displayed, i.e. The error tag will be displayed in the error label.</param>        
        public S3DAnalysisErrorForm(string message)
        {
            this.message = message;

            InitializeComponent();


        }

        /// <summary>
        /// The message width is the measured text width, capped at the screen working width minus
        /// 480 and then raised to at least 640. A 300-pixel message therefore gets a 740-pixel-wide
        /// window, and the height is at least 64 plus 100.
        /// </summary>
        private void InitializeComponent()
        {
            this.errorHeaderLabel = new Label();
            this.errorLabel = new LinkLabel();

            errorHeaderLabel.ForeColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.errorHeaderLabel.Name = "DynamicLinkLabel";
            this.errorHeaderLabel.Location = new System.Drawing.Point(20, 20);
            this.errorHeaderLabel.AutoSize = true;
            this.errorHeaderLabel.Font = new Font("Tahoma", 13);
            this.errorHeaderLabel.TextAlign = ContentAlignment.MiddleLeft;
            errorHeaderLabel.Text = "Analysis has failed due to below errors";

            this.errorLabel.ForeColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            errorLabel.Name = "DynamicLinkLabel";
            this.errorLabel.Location = new System.Drawing.Point(20, 50);
            this.errorLabel.AutoSize = true;
            this.errorLabel.Font = new Font("Tahoma", 10);
            this.errorLabel.LinkClicked += new
            LinkLabelLinkClickedEventHandler(LinkedLabelClicked);
            this.errorLabel.TextAlign = ContentAlignment.MiddleLeft;

            if (message != null && message.Contains("<a"))
            {
                int toDelIndex = message.IndexOf("<a");

                message = message.Substring(0, toDelIndex);

                errorLink = "https://help.example/structural-3d/solving/list-of-errors/";

                message = message + " Need help? Visit Here " + Environment.NewLine;

            } else
            {
                    this.errorLabel.LinkBehavior = LinkBehavior.NeverUnderline;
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
            if (errorLink == null || errorLink == "")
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
