using System;
using System.Collections.Generic;
using System.Diagnostics;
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

        /// <summary>
        /// Runs action with an xdg-open first on the PATH that keeps the link it is given, and
        /// returns that link.
        /// </summary>
        public static string OpenedLink(Action action)
        {
            string bin = Path.Combine(Path.GetTempPath(), "ElleTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string opened = Path.Combine(bin, "opened.txt");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                action();
                for (int i = 0; i < 50 && !File.Exists(opened); i++)
                    System.Threading.Thread.Sleep(100);
                return File.ReadAllText(opened).Trim();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }

    /// <summary>
    /// Closes every modal window (message boxes, dialogs) that opens while it lives, and keeps
    /// their texts. Its timer ticks inside the modal window's own message loop.
    /// </summary>
    internal sealed class DialogCloser : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private bool disposed;

        public DialogCloser(Action<Form> beforeClose = null)
        {
            // Mono may still tick a disposed timer; a closer of an earlier test must not take this test's windows.
            timer.Tick += (sender, e) =>
            {
                if (disposed)
                    return;
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    Texts.Add(MessageText(form));
                    beforeClose?.Invoke(form);
                    form.Close();
                }
            };
            timer.Start();
            // Messages left in this thread's queue by an earlier test's windows would end the next modal loop at once.
            Application.DoEvents();
        }

        public List<string> Texts { get; } = new List<string>();

        public void Dispose()
        {
            disposed = true;
            timer.Stop();
            timer.Dispose();
        }

        private static string MessageText(Form form)
        {
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return (message?.GetValue(form) as string) ?? form.Text;
        }
    }
}
