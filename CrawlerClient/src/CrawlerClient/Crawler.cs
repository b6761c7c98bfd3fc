/*
 * Runs the crawler as a plugin. Load registers the config and the event handlers, OnInit sets up
 * the GPIO pins and opens the controller chosen in config, and OnTick turns joystick, wheel or
 * keyboard input into two motor speeds and two reverse-pin states. Motor pins get a magnitude from
 * 0 to 1, and direction goes on rev1 and rev2. Running and the static pins are shared with Events.
 * Its handlers ignore input until OnInit sets Running, and they toggle power and lights on these
 * same pins.
 */
using ControllerLib;
using BriteLio.Plugins;
using BriteLio.Raspberry;
using CrawlerClient.Properties;
using Microsoft.DirectX.DirectInput;
using System.Diagnostics;
using System.Media;
using Windows = System.Windows.Forms;
using BriteLio;

namespace CrawlerClient
{
    public class Crawler : IPlugin
    {
        /// <summary>
        /// The pins are static so Events can toggle power and lights. Each is an output except
        /// debug, which OnTick reads. They are set up by Init in OnInit.
        /// </summary>
        public static IOPin
            power  = new IOPin(GPIOPin.GPIO_12, IOType.Out),
            motor1 = new IOPin(GPIOPin.GPIO_5, IOType.Out),
            motor2 = new IOPin(GPIOPin.GPIO_19, IOType.Out),
            rev1   = new IOPin(GPIOPin.GPIO_13, IOType.Out),
            rev2   = new IOPin(GPIOPin.GPIO_16, IOType.Out),
            lights = new IOPin(GPIOPin.GPIO_21, IOType.Out),
            debug  = new IOPin(GPIOPin.GPIO_26, IOType.In);

        public static bool   wheel = false;
        /// <summary>
        /// The last speeds written to the motor pins. OnTick compares new speeds against them to
        /// skip unchanged writes, and its catch block resets them to 0.
        /// </summary>
        private static double Motor1Send = 0;
        private static double Motor2Send = 0;
        /// <summary>
        /// Started in OnInit and restarted after each write, so the motor pins are rewritten at
        /// least every 500 ms even when the speeds don't change.
        /// </summary>
        private static Stopwatch stopWatch = new Stopwatch();
        private static SoundPlayer simpleSound = new SoundPlayer("audio/test.wav");
        public static Settings settings = new Settings();
        /// <summary>
        /// The last value read from the debug input, kept so OnTick acts only when that value
        /// changes.
        /// </summary>
        private static int oldDebug = 0;
        private static CrawlerConfig Config;

        public void Load()
        {
            // ConfigManager is initialised for CrawlerConfig here, before OnInit, OnTick and Close
            // call Get on it.
            ConfigManager.Init<CrawlerConfig>();

            // OnInit and OnTick run from the host's Plugin events, and the remaining handlers are
            // in Events.
            Plugin.Init          += new Plugin.PluginInitEventHandler(OnInit);
            Plugin.Tick          += new Plugin.PluginTickEventHandler(OnTick);
            Plugin.Paint         += new Plugin.PluginPaintEventHandler(Events.OnPaint);
            Keyboard.KeyDown     += new Keyboard.KeyDownEventHandler(Events.OnKeyDown);
            Keyboard.KeyUp       += new Keyboard.KeyUpEventHandler(Events.OnKeyUp);
            Keyboard.KeyPress    += new Keyboard.KeyPressEventHandler(Events.OnKeyPress);
            Mouse.DoubleClick    += new Mouse.MouseDoubleClickEventHandler(Events.OnDoubleClick);
        }

        public void Close()
        {
            var conf = ConfigManager.Get<CrawlerConfig>();
            Logger.Debug(conf.ControlType.ToString());
        }
        /// <summary>
        /// Set true at the end of OnInit. While it is false, OnTick returns at once and the Events
        /// input handlers do nothing.
        /// </summary>
        public static bool Running { get; set; }


        private void OnInit()
        {
            power.Init();
            motor1.Init();
            motor2.Init();
            rev1.Init();
            rev2.Init();
            lights.Init();
            debug.Init();

            stopWatch.Start();

            Controller.OnButtonPressed += new Controller.ButtonPressedHandler(Events.OnControllerButtonPress);
            Controller.OnAxisChanged += new Controller.AxisChangedHandler(Events.OnControllerAxisChanged);
            Parent.Title = "MileRen Crawler";
            Parent.Icon = Resources.logo;
            Config = ConfigManager.Get<CrawlerConfig>();
            // Only attached game controllers are listed. A device is opened only if its instance
            // GUID matches the one saved for the chosen control type, and an empty saved GUID
            // opens none. Under keyboard control, neither branch runs.
            foreach (DeviceInstance device in Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly))
            {
                if (Config.ControlType == CrawlerConfig.Control.Joystick)
                    if (Config.Joystick.Guid != System.Guid.Empty)
                        if (device.InstanceGuid == Config.Joystick.Guid)
                            Controls.Joystick = new Joystick(new Device(device.InstanceGuid));
                if (Config.ControlType == CrawlerConfig.Control.Wheel)
                    if (Config.Wheel.Guid != System.Guid.Empty)
                        if (device.InstanceGuid == Config.Wheel.Guid)
                            Controls.Wheel = new Wheel(new Device(device.InstanceGuid));
            }
            Running = true;
            // If no controller was opened, which includes keyboard control, the settings dialog is
            // shown.
            if (Controls.Joystick == null && Controls.Wheel == null)
                settings.ShowDialog();
        }
        private void OnTick()
        {
            if (!Running) return;
            // While the power pin is below 1, the tick returns before any pin is written.
            if (power.Value < 1) return;
            Config = ConfigManager.Get<CrawlerConfig>();
            // This acts on a change of the debug input. A change from below 1 plays the test
            // sound, and any other change stops it.
            if (debug.Value != oldDebug)
            {
                if (oldDebug < 1)
                    simpleSound.Play();
                else
                    simpleSound.Stop();
                oldDebug = (int)debug.Value;
            }

            double Motor1 = 0;
            double Motor2 = 0;
            // If neither input branch runs, this and both motors stay 0, so 0 is written.
            double SafeZone = 0;

            try
            {
                if (Controls.Joystick != null && Controls.Joystick.IsSet)
                {
                    SafeZone = Config.Joystick.SafeZone;
                    // Each stick drives one motor directly. The negated axis value is negative for
                    // reverse: its magnitude is kept, and the rev pin is switched on only beyond
                    // the dead zone. For example, LAxis 0.6 gives Motor1 -0.6, so rev1 goes on and
                    // Motor1 becomes 0.6. Inside the dead zone, the rev pin keeps its last state.
                    Motor1 = Controls.Joystick.LAxis * -1;
                    Motor2 = Controls.Joystick.RAxis * -1;
                    if (Motor1 < 0)
                    {
                        Motor1 *= -1;
                        if (Motor1 > SafeZone)
                            rev1.On();
                    }
                    else if (Motor1 > SafeZone)
                        rev1.Off();
                    if (Motor2 < 0)
                    {
                        Motor2 *= -1;
                        if (Motor2 > SafeZone)
                            rev2.On();
                    }
                    else if (Motor2 > SafeZone)
                        rev2.Off();
                }
                else if (Config.ControlType == CrawlerConfig.Control.Keyboard || (Controls.Wheel != null && Controls.Wheel.IsSet))
                {
                    // Keyboard mode uses a dead zone of 0, because KeyThrottle and KeySteering are
                    // exactly -1, 0 or 1.
                    bool keys = Config.ControlType == CrawlerConfig.Control.Keyboard;
                    double Throttle = keys ? Events.KeyThrottle : Controls.Wheel.Throttle;
                    double Steering = keys ? Events.KeySteering : Controls.Wheel.Steering;
                    SafeZone = keys ? 0 : Config.Wheel.SafeZone;

                    // Going forward, the side toward the turn slows by the steering amount,
                    // clamped at 0. For example, Throttle 0.8 with Steering -0.3 gives Motor1 0.5
                    // and Motor2 0.8, and keyboard forward plus left gives 0 and 1. With Throttle
                    // inside the dead zone, both motors stay 0 and the rev pins are left as they
                    // are.
                    if (Throttle > SafeZone)
                    {
                        if (Steering < SafeZone * -1)
                        {
                            Motor1 = Throttle + Steering;
                            Motor1 = Motor1 < 0 ? 0 : Motor1;
                            Motor2 = Throttle;
                        }
                        else if (Steering > SafeZone)
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle - Steering;
                            Motor2 = Motor2 < 0 ? 0 : Motor2;
                        }
                        else
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle;
                        }
                        rev1.Off();
                        rev2.Off();
                    }
                    else if (Throttle < SafeZone * -1)
                    {
                        // Reverse mixes the same way on negative values, clamped at 0 from above.
                        // Both values are then negated into magnitudes, with both rev pins on. For
                        // example, Throttle -0.8 with Steering -0.3 gives -0.5 and -0.8, which are
                        // written as 0.5 and 0.8.
                        if (Steering < SafeZone * -1)
                        {
                            Motor1 = Throttle - Steering;
                            Motor1 = Motor1 > 0 ? 0 : Motor1;
                            Motor2 = Throttle;
                        }
                        else if (Steering > SafeZone)
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle + Steering;
                            Motor2 = Motor2 > 0 ? 0 : Motor2;
                        }
                        else
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle;
                        }
                        Motor1 = Motor1 * -1;
                        Motor2 = Motor2 * -1;
                        rev1.On();
                        rev2.On();
                    }
                }
                // A write happens when either speed changed since the last one or when 500 ms have
                // passed. A speed at or below the dead zone is written as 0, but Motor1Send and
                // Motor2Send keep the unzeroed value.
                if ((Motor1Send != Motor1 || Motor2Send != Motor2) || stopWatch.ElapsedMilliseconds > 500)
                {
                    Motor1Send = Motor1;
                    Motor2Send = Motor2;
                    motor1.Value = Motor1 > SafeZone ? Motor1 : 0;
                    motor2.Value = Motor2 > SafeZone ? Motor2 : 0;
                    stopWatch.Restart();
                }
            }
            catch
            {
                // A controller that can't be read, e.g. one unplugged, stops both motors.
                motor1.Value = Motor1Send = 0;
                motor2.Value = Motor2Send = 0;
            }
        }
    }
}
