// The host example's window: one button per ribbon push button, pulldowns as lists, the add-in's
// command classes that no button names, and a log of each command's result and the document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        /// <summary>
        /// RevitHost.exe [document.rvt] [--click "Button" | --click "Pulldown/Item" | --run Class.Name]... [--exit]
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Host host = new Host(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElleTro.addin"));
            host.Start();
            HostForm form = new HostForm(host);
            string document = args.FirstOrDefault(a => !a.StartsWith("--") && !IsOptionValue(args, a));
            form.Shown += (sender, e) =>
            {
                if (document != null)
                    form.Log("Opened", () => { host.Open(document); return Result.Succeeded; });
                for (int i = 0; i < args.Length - 1; i++)
                {
                    if (args[i] == "--click")
                        form.Log(args[i + 1], () => host.Click(args[i + 1]));
                    else if (args[i] == "--run")
                        form.Log(args[i + 1], () => host.Run(host.AssemblyPath, args[i + 1]));
                }
                if (args.Contains("--exit"))
                    form.Close();
            };
            Application.Run(form);
            host.Stop();
        }

        private static bool IsOptionValue(string[] args, string arg)
        {
            int index = Array.IndexOf(args, arg);
            return index > 0 && (args[index - 1] == "--click" || args[index - 1] == "--run");
        }
    }

    public class HostForm : Form
    {
        private readonly Host host;
        private readonly FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly TextBox log = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, ReadOnly = true, Font = new Font(FontFamily.GenericMonospace, 9) };
        private readonly List<(Control Control, Func<bool> Enabled)> buttons = new List<(Control, Func<bool>)>();

        public HostForm(Host host)
        {
            this.host = host;
            Text = "Revit (stand-in host)";
            Size = new Size(1250, 700);
            Controls.Add(log);
            Controls.Add(ribbon);
            foreach (var tab in host.Application.RibbonTabs)
            {
                ribbon.Controls.Add(new Label { Text = tab.Key + " tab:", AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                foreach (RibbonPanel panel in tab.Value)
                {
                    foreach (RibbonItem item in panel.GetItems())
                        ribbon.Controls.Add(item is PulldownButton pulldown ? PulldownList(pulldown) : CommandButton((PushButton)item, () => item.Enabled));
                }
            }
            GroupBox others = new GroupBox { Text = "Commands not on the ribbon", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            FlowLayoutPanel list = new FlowLayoutPanel { Location = new Point(4, 16), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FlowDirection = FlowDirection.TopDown };
            foreach (string className in host.UnplacedCommands)
            {
                Button button = new Button { Text = className.Split('.').Last(), AutoSize = true };
                button.Click += (sender, e) => Log(className, () => host.Run(host.AssemblyPath, className));
                list.Controls.Add(button);
            }
            others.Controls.Add(list);
            ribbon.Controls.Add(others);
            RefreshRibbon();
        }

        public void Log(string what, Func<Result> action)
        {
            string text;
            try
            {
                Result result = action();
                text = what + ": " + result + (string.IsNullOrEmpty(host.LastMessage) ? "" : " (" + host.LastMessage + ")");
            }
            catch (Exception ex)
            {
                text = what + ": " + ex.GetType().Name + ": " + ex.Message;
            }
            text += Environment.NewLine + host.Listing();
            Console.WriteLine(text);
            log.AppendText(text.Replace("\n", Environment.NewLine).Replace("\r\r", "\r") + Environment.NewLine);
            RefreshRibbon();
        }

        private Control PulldownList(PulldownButton pulldown)
        {
            GroupBox box = new GroupBox { Text = pulldown.ItemText, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            FlowLayoutPanel list = new FlowLayoutPanel { Location = new Point(4, 16), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FlowDirection = FlowDirection.TopDown };
            foreach (PushButton button in pulldown.GetItems())
                list.Controls.Add(CommandButton(button, () => pulldown.Enabled && button.Enabled));
            box.Controls.Add(list);
            return box;
        }

        private Control CommandButton(PushButton item, Func<bool> enabled)
        {
            Button button = new Button { Text = item.ItemText, AutoSize = true };
            button.Click += (sender, e) => Log(item.ItemText, () => host.Click(item));
            buttons.Add((button, enabled));
            return button;
        }

        private void RefreshRibbon()
        {
            foreach (var entry in buttons)
                entry.Control.Enabled = entry.Enabled();
        }
    }
}
