using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace ElleTro.Services
{
    /// <summary>
    /// Shows messages to the user and opens web links in the default browser.
    /// </summary>
    public static class PromptService
    {
        public static void ShowErrorToUser(string title, Exception ex)
        {
            MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowErrorToUser(string message)
        {
            MessageBox.Show(message, "SeldeZa", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowInformationToUser(string message)
        {
            MessageBox.Show(message, "SeldeZa", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A null or empty url (an unknown report link, for one) opens nothing. Where the system
        /// has no shell handler for links (Mono on Linux), xdg-open opens it.
        /// </summary>
        public static void OpenTheLink(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            try
            {
                try
                {
                    Process.Start(url);
                }
                catch (Win32Exception)
                {
                    Process.Start("xdg-open", "\"" + url + "\"");
                }
            }
            catch (Exception ex)
            {
                ShowErrorToUser("Could not open " + url, ex);
            }
        }
    }
}
