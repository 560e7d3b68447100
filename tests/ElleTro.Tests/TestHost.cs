using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using RevitHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElleTro.Tests
{
    /// <summary>
    /// Starts the add-in the way the host example does: from its manifest next to the test assembly.
    /// </summary>
    internal static class TestHost
    {
        public static string BinFolder => Path.GetDirectoryName(typeof(TestHost).Assembly.Location);

        public static Host Start()
        {
            Host host = new Host(Path.Combine(BinFolder, "ElleTro.addin"));
            host.Start();
            return host;
        }

        /// <summary>Saves an empty project document as &lt;folder&gt;/&lt;name&gt;.rvt in a new temporary folder.</summary>
        public static string SaveBlankDocument(Host host, string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name + ".rvt");
            host.Application.NewProjectDocument(name).SaveAs(path);
            return path;
        }
    }

    /// <summary>
    /// Closes every modal window (message boxes, dialogs) that opens while it lives, and keeps
    /// their texts. Its timer ticks inside the modal window's own message loop.
    /// </summary>
    internal sealed class DialogCloser : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };

        public DialogCloser(Action<Form> beforeClose = null)
        {
            // Under Mono, messages left by closing a modeless form outside a message loop end the
            // next modal loop at once, before the timer sees the dialog.
            Application.DoEvents();
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    Texts.Add(MessageText(form));
                    beforeClose?.Invoke(form);
                    form.Close();
                }
            };
            timer.Start();
        }

        public List<string> Texts { get; } = new List<string>();

        public void Dispose()
        {
            timer.Dispose();
        }

        private static string MessageText(Form form)
        {
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return (message?.GetValue(form) as string) ?? form.Text;
        }
    }
}
