namespace BriteLio
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Extensions;
    using Plugins;

    /// <summary>
    /// The host's start: sets the logger up, creates the main window, loads the add-ons and hands
    /// them the window's events.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(Start(args));
        }

        /// <summary>
        /// Creates the main window as Parent.Form, wired to the add-ons, and loads them.
        /// </summary>
        internal static Form Start(string[] args)
        {
            Logger.Init(Array.IndexOf(args, "--debug") >= 0);

            MethodBase start = MethodBase.GetCurrentMethod();

            Form form = new Window();
            bool initialized = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 20 };

            Parent.Form = form;
            form.Text = "BriteLio";
            form.ClientSize = new System.Drawing.Size(800, 480);

            form.KeyDown += Keyboard.Down;
            form.KeyUp += Keyboard.Up;
            form.KeyPress += Keyboard.Press;
            form.MouseMove += Mouse.MouseMove;
            form.MouseClick += Mouse.MouseClick;
            form.MouseDoubleClick += Mouse.MouseDoubleClick;
            form.MouseWheel += Mouse.MouseWheel;
            form.Paint += (sender, e) =>
            {
                if (initialized)
                    Plugin.doPaint(e.Graphics);
            };
            timer.Tick += (sender, e) =>
            {
                Plugin.doTick();
                form.Invalidate();
            };
            form.Shown += (sender, e) =>
            {
                Plugin.doInit();
                initialized = true;
                Logger.Info("Window shown, add-ons initialized", start, true);
                timer.Start();
                new Thread(() => ReadCommands(Console.In, form)) { IsBackground = true }.Start();
            };
            form.FormClosing += (sender, e) =>
            {
                timer.Stop();
                ExtensionCore.Close();
                ConfigManager.SaveAll();
            };

            ExtensionCore.Load();
            Logger.Info(ExtensionCore.Plugins.Count + " add-on(s) loaded from " + ExtensionCore.PluginModuleCount + " module(s)", start, true);

            return form;
        }

        /// <summary>
        /// Hands each line read to Plugin.doCommand on the window's thread.
        /// </summary>
        internal static void ReadCommands(TextReader input, Form form)
        {
            string line;

            while ((line = input.ReadLine()) != null)
            {
                string command = line;
                form.BeginInvoke((Action)(() => Plugin.doCommand(command)));
            }
        }

        /// <summary>
        /// The main window, double buffered so the add-ons' painting does not flicker.
        /// </summary>
        private class Window : Form
        {
            public Window()
            {
                DoubleBuffered = true;
            }
        }
    }
}
