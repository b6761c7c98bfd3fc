/*
 * Drives the CrawlerClient add-on inside the shared host through its keyboard, mouse and paint
 * handlers, the controller file that Host.Devices writes, and the pin files. It then checks the
 * pins, log, settings file and painting that result. Most tests first pick a control type and
 * controller with Use, which opens the settings dialog with Escape and confirms it, then switch
 * power on before moving axes or pressing keys. Pins waits up to 2 s for all four motor pins
 * together. One test instead starts a separate host process in a folder of its own.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BriteLio.Plugins;
using Xunit;
using WF = System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// CrawlerClient as the host loaded it; the hub's events go to its handlers alone.
    /// </summary>
    public class CrawlerTests
    {
        private const int Power = 32, Motor1 = 29, Motor2 = 35, Rev1 = 33, Rev2 = 36, Lights = 40, Debug = 37;

        private static void Fire(System.Type hub, string name, object args, bool wait = true)
        {
            // Only CrawlerClient's handlers on the hub receive the event; with wait false the call
            // is queued on the window thread and returns before they run.
            Host.Fire(hub, name, "CrawlerClient", args, wait);
        }

        private static void Press(char c, bool wait = true)
        {
            Fire(typeof(Keyboard), "KeyPress", new KeyPressEventArgs(new WF.KeyPressEventArgs(c)), wait);
        }

        private static void Key(string name, WF.Keys key)
        {
            Fire(typeof(Keyboard), name, new KeyEventArgs(new WF.KeyEventArgs(key)));
        }

        private static void SetPower(bool on)
        {
            // The power pin reads 100 while on, and space switches it, so space is pressed only
            // when the state differs; SetPower(true) twice leaves power on.
            if ((Host.Pin(Power) == 100) != on)
                Press(' ');
        }

        private static void Pins(params int[] levels)
        {
            // Order matters: levels are matched to Motor1, Motor2, Rev1 and Rev2, so Pins(50, 0,
            // 0, 100) means Motor1 at 50 and Rev2 at 100. On timeout, the failure message lists
            // the levels last read.
            int[] pins = { Motor1, Motor2, Rev1, Rev2 };
            Assert.True(Host.WaitFor(() => pins.Select(Host.Pin).SequenceEqual(levels), 2000), string.Join(",", pins.Select(Host.Pin)));
        }

        /// <summary>
        /// Chooses the control type and controller in the settings dialog, then OK.
        /// </summary>
        private static void Use(string type, string controller)
        {
            // Rewrites both controllers as Host's constructor did, so axes, buttons or an Unplug
            // left by an earlier test don't act while the dialog is open.
            Host.Devices(32767, 32767, 32767, "0000000000");
            WF.Form dialog = OpenSettings();
            Host.Ui(() =>
            {
                var types = (WF.ComboBox)dialog.Controls["controlType"];
                // Types are matched by their text, since the items need not be strings; a name not
                // in the list gives index -1 and no selection.
                types.SelectedIndex = types.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(type);
                var controllers = (WF.ComboBox)dialog.Controls["controller"];
                controllers.SelectedIndex = controllers.Items.IndexOf(controller);
                ((WF.Button)dialog.AcceptButton).PerformClick();
            });
            // Until its modal loop has ended, the dialog can't be shown again.
            Assert.True(Host.WaitFor(() => !dialog.Modal));
        }

        private static void Unplug()
        {
            File.WriteAllText(Path.Combine(Host.Folder, "devices.txt"), "");
        }

        /// <summary>
        /// The processor time a process has used so far, from its utime and stime in /proc.
        /// </summary>
        private static double CpuSeconds(System.Diagnostics.Process process)
        {
            // Splitting after the command name's closing parenthesis leaves an empty first element
            // and the state second, so fields[k] is stat field k + 2. fields[12] and fields[13]
            // are therefore utime and stime, counted in clock ticks taken here as 100 a second.
            string[] fields = File.ReadAllText("/proc/" + process.Id + "/stat").Split(')')[1].Split(' ');
            return (double.Parse(fields[12]) + double.Parse(fields[13])) / 100;
        }

        private static WF.Form OpenSettings()
        {
            // Full screen is left first because, while full screen, Escape only leaves it and
            // opens no dialog, as KeysSwitchPowerLightsFullScreenAndSettings checks.
            Host.Ui(() => Parent.Fullscreen = false);
            // This call is not waited for, because the handler shows the dialog modally and would
            // hold the window thread until it closes; the dialog is found by polling instead.
            Press((char)27, false);
            WF.Form dialog = null;
            Assert.True(Host.WaitFor(() => (dialog = Host.Dialog()) != null));
            return dialog;
        }

        private static IEnumerable<WF.Control> Descendants(WF.Control control)
        {
            // Returns every nested control below the given one, listing each child's descendants
            // before the child itself; the control passed in is not included.
            return control.Controls.Cast<WF.Control>().SelectMany(c => Descendants(c).Concat(new[] { c }));
        }

        [Fact]
        public void InitSetsTheWindowUpWritesTheDefaultsAndShowsTheSettingsWithoutAController()
        {
            Assert.Contains("MileRen Crawler", Host.Titles);
            Assert.Contains("\"ControlType\": 0", Host.InitConfig);
            Assert.Contains("\"SafeZone\": 0.2", Host.InitConfig);
            Assert.True(Host.SettingsAtInit);
        }

        [Fact]
        public void InitOpensTheConfiguredControllerWhenAttachedAndClosingTheWindowEndsTheProgram()
        {
            Host.Devices(32767, 32767, 32767, "0000000000");
            // A second host in its own folder holds only CrawlerClient and the DirectInput
            // library, so its Init reads the config written next and loads no other add-on.
            string folder = Host.HostFolder("CrawlerClient.dll", "Microsoft.DirectX.DirectInput.dll");
            Directory.CreateDirectory(Path.Combine(folder, "config"));
            File.WriteAllText(Path.Combine(folder, "config", "CrawlerClient.cfg"), Host.InitConfig.Replace("\"ControlType\": 0", "\"ControlType\": 1")
                .Replace("00000000-0000-0000-0000-000000000000", Host.Pad));
            var output = new StringBuilder();
            // The child inherits DIRECTINPUT_DEVICES, so it reads the same device file as the
            // shared host and Unplug reaches it; Run removes only WIRINGPI_PINS.
            using (var host = Host.Run(folder, "BriteLio.exe", "", output))
            {
                try
                {
                    // Without the controller the dialog would hold Init up.
                    Assert.True(Host.WaitFor(() => output.ToString().Contains("Window shown"), 30000), output.ToString());
                    Assert.Contains("Acquired Test Pad", output.ToString());
                    // Reading an unplugged pad, the listeners wait between tries.
                    Unplug();
                    Thread.Sleep(1000);
                    // CPU time is sampled twice, 1 s apart, after a 1 s settle; a reading loop
                    // retrying without pause would use close to the whole second.
                    double cpu = CpuSeconds(host);
                    Thread.Sleep(1000);
                    Assert.InRange(CpuSeconds(host) - cpu, 0, 0.5);
                    // Its title may reach X a moment after the line.
                    Assert.True(Host.WaitFor(() => Host.CloseWindow("MileRen Crawler")));
                    Assert.True(host.WaitForExit(10000), output.ToString());
                }
                finally
                {
                    if (!host.HasExited)
                        host.Kill();
                }
            }
        }

        [Fact]
        public void TheSettingsDialogSavesTheChoiceAndDrivesWithItAtOnce()
        {
            Use("Joystick", "Test Pad");
            string config = File.ReadAllText("config/CrawlerClient.cfg");
            Assert.Contains("\"ControlType\": 1", config);
            Assert.Contains(Host.Pad, config);
            SetPower(true);
            Host.Devices(32767, 0, 32767, "0000000000");
            Assert.True(Host.WaitFor(() => Host.Pin(Motor1) == 100 && Host.Pin(Rev1) == 0));
        }

        [Fact]
        public void TheSettingsDialogShowsTheCurrentValuesWhenOpenedAgain()
        {
            Use("Joystick", "Test Wheel");
            WF.Form dialog = OpenSettings();
            try
            {
                // Reopening must show the chosen wheel's GUID as the text of some control nested
                // in the properties area. The finally block clicks OK so later tests can open the
                // dialog again.
                Assert.Contains(Host.WheelGuid, Host.Ui(() => Descendants(dialog.Controls["properties"]).Select(c => c.Text).ToList()));
            }
            finally
            {
                Host.Ui(() => ((WF.Button)dialog.AcceptButton).PerformClick());
            }
        }

        [Fact]
        public void KeysSwitchPowerLightsFullScreenAndSettings()
        {
            int power = Host.Pin(Power), lights = Host.Pin(Lights);
            // Space toggles Power and h toggles Lights, so each pin must end at 100 minus its
            // earlier level, whatever state earlier tests left.
            Press(' ');
            Press('h');
            Assert.Equal(100 - power, Host.Pin(Power));
            Assert.Equal(100 - lights, Host.Pin(Lights));
            Fire(typeof(Mouse), "DoubleClick", new MouseDoubleClickEventArgs(new WF.MouseEventArgs(WF.MouseButtons.Left, 2, 5, 5, 0)));
            Assert.True(Host.Ui(() => Parent.Fullscreen));
            Press((char)27);
            Assert.False(Host.Ui(() => Parent.Fullscreen));
            Assert.Null(Host.Dialog());
        }

        [Fact]
        public void TheJoysticksAxesDriveTheMotorsOutsideTheSafeZone()
        {
            Use("Joystick", "Test Pad");
            SetPower(true);
            // With Y at 0 and Rz at 65535, both motors are expected at 100. Rz back at 32767 with
            // Y at 16384 then gives Motor1 50 and Motor2 0, while Rev2 keeps 100.
            Host.Devices(32767, 0, 65535, "0000000000");
            Pins(100, 100, 0, 100);
            Host.Devices(32767, 16384, 32767, "0000000000");
            Pins(50, 0, 0, 100);
            // Inside the safe zone 0 is sent, and the pins are written again within 500 ms.
            Host.Devices(32767, 29000, 32767, "0000000000");
            Pins(0, 0, 0, 100);
            Host.SetPin(Motor1, 42);
            Pins(0, 0, 0, 100);
            // An unplugged joystick reads at rest.
            Host.Devices(32767, 0, 65535, "0000000000");
            Pins(100, 100, 0, 100);
            Unplug();
            Pins(0, 0, 0, 100);
        }

        [Fact]
        public void TheWheelMixesThrottleAndSteering()
        {
            Use("Wheel", "Test Wheel");
            SetPower(true);
            Host.Devices(16384, 32767, 65535, "0000000000");
            Pins(50, 100, 0, 0);
            Host.Devices(49151, 32767, 0, "0000000000");
            Pins(100, 50, 100, 100);
            // An unplugged wheel stops both motors.
            Unplug();
            Pins(0, 0, 100, 100);
        }

        [Fact]
        public void HeldKeysDriveAsTheWheelDoes()
        {
            Use("Keyboard", "Test Pad");
            SetPower(true);
            Key("KeyDown", WF.Keys.W);
            Pins(100, 100, 0, 0);
            Key("KeyDown", WF.Keys.A);
            Pins(0, 100, 0, 0);
            Key("KeyUp", WF.Keys.A);
            Key("KeyUp", WF.Keys.W);
            Key("KeyDown", WF.Keys.S);
            Pins(100, 100, 100, 100);
            Key("KeyUp", WF.Keys.S);
            Pins(0, 0, 100, 100);
        }

        [Fact]
        public void ControllerButtonsActOncePerPressAndAreLogged()
        {
            Use("Joystick", "Test Pad");
            int power = Host.Pin(Power);
            // Each character of the buttons string is one button by index: index 8 here switches
            // power and is logged as button 8.
            Host.Devices(32767, 32767, 32767, "0000000010");
            Assert.True(Host.WaitFor(() => Host.Pin(Power) == 100 - power));
            // The button stays held; after 300 ms power must not have switched back, so a held
            // button acts only once.
            Thread.Sleep(300);
            Assert.Equal(100 - power, Host.Pin(Power));
            Host.Devices(32767, 32767, 32767, "0010000000");
            Assert.True(Host.WaitFor(() => Host.Log.Contains("Pressed button: 2")));
            // Button 9 opens the settings dialog. The Y change written with it is looked for in
            // the log once the dialog is confirmed.
            Host.Devices(32767, 5000, 32767, "0000000001");
            Assert.True(Host.WaitFor(() => Host.Dialog() != null));
            Host.Ui(() => ((WF.Button)Host.Dialog().AcceptButton).PerformClick());
            Assert.Contains("[DEBUG] [Add-on] CrawlerClient.Events.OnControllerButtonPress: Pressed button: 8", Host.Log);
            Assert.True(Host.WaitFor(() => Host.Log.Contains("Y-Axis changed: 5000")));
        }

        [Fact]
        public void PaintShowsTheMotorsAndThePowerAndLightsBoxes()
        {
            Use("Joystick", "Test Pad");
            SetPower(true);
            if (Host.Pin(Lights) == 100)
                Press('h');
            Host.Devices(32767, 0, 32767, "0000000000");
            Pins(100, 0, 0, 0);
            using (var shown = new Bitmap(400, 300))
            {
                using (Graphics g = Graphics.FromImage(shown))
                    Fire(typeof(Plugin), "Paint", g);
                // The left gauge is full, the right one empty and translucent.
                Assert.NotEqual(shown.GetPixel(2, 75), shown.GetPixel(397, 75));
                Assert.True(DemoTests.Region(shown, 50, 280, 100, 20, c => c.G > 100 && c.R < 50));
                Assert.True(DemoTests.Region(shown, 250, 280, 100, 20, c => c.R > 100 && c.G < 30));
            }
        }

        [Fact]
        public void TheDebugPinGoingHighPlaysTheSound()
        {
            SetPower(true);
            // The relative path lands in the shared host's folder, the current directory set by
            // Host's constructor; deleting first means the check below sees only a new recording.
            File.Delete("audio/played.raw");
            Host.SetPin(Debug, 1);
            Assert.True(Host.WaitFor(() => File.Exists("audio/played.raw") && new FileInfo("audio/played.raw").Length > 0));
            Host.SetPin(Debug, 0);
        }
    }
}
