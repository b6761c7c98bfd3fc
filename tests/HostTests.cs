/*
 * Exercises the add-on host from xUnit. One test launches the host executable as a separate
 * process and watches what it prints. The others work against the shared window reached through
 * Host.Form: they subscribe to the add-on events, change window properties on the UI thread,
 * round-trip config files and read the shared log. Each test that changes shared state (event
 * handlers, the parent form, the debug flag) puts it back in a finally block so that later tests
 * find the setup unchanged. The two Settings classes differ only by namespace, which gives each
 * its own config file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using BriteLio.Plugins;
using Xunit;
using Logger = BriteLio.Plugins.Logger;
using Parent = BriteLio.Plugins.Parent;

namespace Tests
{
    public class HostTests
    {
        /// <summary>
        /// Reading Host.Form here makes sure the shared window exists, and because xUnit builds a
        /// new instance for every test, this check runs before each one.
        /// </summary>
        public HostTests()
        {
            Assert.NotNull(Host.Form);
        }

        [Fact]
        public void StartsWithAnEmptyPluginFolderAndShowsItsWindow()
        {
            string folder = Host.HostFolder();
            // The plugins folder is removed so the run starts without it, and the later
            // Directory.Exists check shows the host creates it again.
            Directory.Delete(Path.Combine(folder, "plugins"));
            var output = new StringBuilder();
            using (var host = Host.Run(folder, "BriteLio.exe", "", output))
            {
                try
                {
                    // The output captured so far is passed as the failure message, so a timeout
                    // shows what the host printed.
                    Assert.True(Host.WaitFor(() => output.ToString().Contains("Window shown"), 30000), output.ToString());
                    Assert.Contains("0 add-on(s) loaded from 0 module(s)", output.ToString());
                    Assert.True(Directory.Exists(Path.Combine(folder, "plugins")));
                    Assert.False(host.HasExited);
                }
                finally
                {
                    // Killing the process in finally stops the host even when an assertion fails,
                    // before the using block disposes of it.
                    host.Kill();
                }
            }
        }

        [Fact]
        public void AddOnsInThePluginFolderAreLoadedAndListed()
        {
            Assert.Equal(new[] { "Connector", "Crawler", "Demo" }, Plugins.GetPlugins);
            Assert.Equal(3, Plugins.PluginCount);
            // DirectInput's stand-in and Newtonsoft.Json lie there too but hold no add-on.
            Assert.Equal(3, Plugins.ModulesCount);
            // The expected path joins the folder with a forward slash, so the host's Directory
            // value must be built the same way.
            Assert.Equal(Host.Folder + "/plugins", Plugins.Directory);
        }

        [Fact]
        public void TheWindowsEventsReachTheAddOnsAndAThrowingOneIsLogged()
        {
            var got = new List<string>();
            Plugin.PluginTickEventHandler tick = () => got.Add("tick");
            Plugin.PluginPaintEventHandler paint = g => got.Add("paint");
            Plugin.PluginCommandEventHandler command = s => got.Add("command " + s);
            // A second Command handler throws, so the test can check that the exception ends up in
            // the log and that ticking carries on afterwards.
            Plugin.PluginCommandEventHandler throws = s => { throw new InvalidOperationException("bad command " + s); };
            Keyboard.KeyDownEventHandler down = e => got.Add("down " + e.KeyCode);
            Keyboard.KeyUpEventHandler up = e => got.Add("up " + e.KeyCode);
            Keyboard.KeyPressEventHandler press = e => got.Add("press " + e.KeyCode);
            Mouse.MouseMoveEventHandler move = e => got.Add("move " + e.X);
            Mouse.MouseClickEventHandler click = e => got.Add("click " + e.Button);
            Mouse.MouseScrollEventHandler wheel = e => got.Add("wheel " + e.Delta);
            Plugin.Tick += tick;
            Plugin.Paint += paint;
            Plugin.Command += command;
            Plugin.Command += throws;
            Keyboard.KeyDown += down;
            Keyboard.KeyUp += up;
            Keyboard.KeyPress += press;
            Mouse.Move += move;
            Mouse.Click += click;
            Mouse.Wheel += wheel;
            try
            {
                // Feeding the line "status" through ReadCommands is what produces the "command
                // status" entry.
                BriteLio.Program.ReadCommands(new StringReader("status\n"), Host.Form);
                Host.Raise("KeyDown", new System.Windows.Forms.KeyEventArgs(Keys.D));
                Host.Raise("KeyUp", new System.Windows.Forms.KeyEventArgs(Keys.D));
                Host.Raise("KeyPress", new System.Windows.Forms.KeyPressEventArgs('d'));
                // The arguments are button, clicks, x, y and delta, so the handlers record x as 17
                // and the wheel delta as -120.
                Host.Raise("MouseMove", new MouseEventArgs(MouseButtons.None, 0, 17, 5, 0));
                Host.Raise("MouseClick", new MouseEventArgs(MouseButtons.Middle, 1, 17, 5, 0));
                Host.Raise("MouseWheel", new MouseEventArgs(MouseButtons.None, 0, 17, 5, -120));
                Assert.True(Host.WaitFor(() => got.Contains("tick") && got.Contains("paint") && got.Contains("command status")));
                // Tick, paint and command entries arrive at their own pace, and the filter also
                // drops any move entry other than the one at x 17, so only the ordered input
                // events remain.
                Assert.Equal(new[] { "down D", "up D", "press D", "move 17", "click Middle", "wheel -120" },
                    got.FindAll(s => s != "tick" && s != "paint" && !s.StartsWith("command") && (s == "move 17" || !s.StartsWith("move"))));
                Assert.True(Host.WaitFor(() => Host.Log.Contains("InvalidOperationException: bad command status")));
                // The tick count is taken now, and the test waits for it to rise, which shows the
                // timer still runs after the throwing handler.
                int ticks = got.FindAll(s => s == "tick").Count;
                Assert.True(Host.WaitFor(() => got.FindAll(s => s == "tick").Count > ticks), "the host goes on ticking");
            }
            finally
            {
                // The events are static and shared by later tests, so every handler is removed
                // here to keep these lambdas from firing again.
                Plugin.Tick -= tick;
                Plugin.Paint -= paint;
                Plugin.Command -= command;
                Plugin.Command -= throws;
                Keyboard.KeyDown -= down;
                Keyboard.KeyUp -= up;
                Keyboard.KeyPress -= press;
                Mouse.Move -= move;
                Mouse.Click -= click;
                Mouse.Wheel -= wheel;
            }
        }

        [Fact]
        public void ParentChangesTheWindowAndFullscreenOffRestoresTheEarlierState()
        {
            // Window properties are changed inside Host.Ui so that they run on the window's
            // thread.
            Host.Ui(() =>
            {
                string title = Parent.Title;
                Parent.Title = "Robot";
                Assert.Equal("Robot", Host.Form.Text);
                Parent.Title = title;

                var icon = new Icon(SystemIcons.Application, 16, 16);
                Parent.Icon = icon;
                Assert.Same(icon, Host.Form.Icon);

                // A window manager decides the shown window's state (none runs under Xvfb), so the
                // states are checked on a window not yet shown.
                BriteLio.Parent.Form = new Form();
                try
                {
                    Parent.State = WindowState.Minimized;
                    Assert.Equal(FormWindowState.Minimized, BriteLio.Parent.Form.WindowState);
                    // Turning fullscreen on removes the border and reports Maximized, and turning
                    // it off brings back Sizable and the Minimized state set just before, so the
                    // earlier state must be kept while fullscreen lasts.
                    Parent.Fullscreen = true;
                    Assert.Equal(FormBorderStyle.None, BriteLio.Parent.Form.FormBorderStyle);
                    Assert.Equal(WindowState.Maximized, Parent.State);
                    Parent.Fullscreen = false;
                    Assert.Equal(FormBorderStyle.Sizable, BriteLio.Parent.Form.FormBorderStyle);
                    Assert.Equal(WindowState.Minimized, Parent.State);
                }
                finally
                {
                    // The real window is put back so later tests again see Host.Form as the
                    // parent.
                    BriteLio.Parent.Form = Host.Form;
                }
            });
        }

        [Fact]
        public void ConfigManagerWritesDefaultsReadsAnExistingFileAndSaves()
        {
            // The file is written before Init, so Init reads 9 from it instead of the default 5.
            File.WriteAllText("config/Tests.Existing.cfg", "{\"Speed\":9}");
            ConfigManager.Init<Existing.Settings>();
            Assert.Equal(9, ConfigManager.Get<Existing.Settings>().Speed);

            ConfigManager.Init<Fresh.Settings>();
            // The expected text has a space after the colon, so the saved JSON must be indented.
            Assert.Contains("\"Speed\": 5", File.ReadAllText("config/Tests.Fresh.cfg"));
            ConfigManager.Save(new Fresh.Settings { Speed = 7 });
            Assert.Equal(7, ConfigManager.Get<Fresh.Settings>().Speed);
            Assert.Contains("\"Speed\": 7", File.ReadAllText("config/Tests.Fresh.cfg"));

            // The Existing settings are changed through Get and then written by SaveAll without an
            // explicit Save, and the file afterwards holds 8.
            ConfigManager.Get<Existing.Settings>().Speed = 8;
            ConfigManager.SaveAll();
            Assert.Contains("\"Speed\": 8", File.ReadAllText("config/Tests.Existing.cfg"));
        }

        [Fact]
        public void LoggerLinesNameTheirCallerAndDebugNeedsTheFlag()
        {
            Assert.True(Logger.IsInited);
            Assert.True(Logger.IsDebug);
            Logger.Info("info line");
            Logger.Warn("warn line");
            Logger.Error("error line");
            Logger.Debug("debug line");
            // Each add-on line carries its level, an [Add-on] tag and the caller's full type and
            // method name, while the host's own lines carry [Host], as the "Window shown" check
            // shows.
            string caller = "[Add-on] Tests.HostTests.LoggerLinesNameTheirCallerAndDebugNeedsTheFlag: ";
            foreach (string line in new[] { "[INFO] " + caller + "info line", "[WARN] " + caller + "warn line", "[ERROR] " + caller + "error line", "[DEBUG] " + caller + "debug line" })
                Assert.Contains(line, Host.Log);
            Assert.Contains("[INFO] [Host] BriteLio.Program.Start: Window shown", Host.Log);

            // Initialising with false turns debug output off, and the finally block turns it back
            // on so the shared logger is left as it was found.
            BriteLio.Logger.Init(false);
            try
            {
                Logger.Debug("hidden line");
                Assert.DoesNotContain("hidden line", Host.Log);
            }
            finally
            {
                BriteLio.Logger.Init(true);
            }
        }
    }
}

namespace Tests.Existing
{
    [DataContract]
    public class Settings
    {
        /// <summary>
        /// The default 5 is what Init writes when it creates the file, and what a file value
        /// replaces.
        /// </summary>
        [DataMember]
        public int Speed { get; set; } = 5;
    }
}

namespace Tests.Fresh
{
    [DataContract]
    public class Settings
    {
        [DataMember]
        public int Speed { get; set; } = 5;
    }
}
