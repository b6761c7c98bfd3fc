using BriteLio.Plugins;
using CrawlerClient;
using Microsoft.DirectX.DirectInput;

namespace ControllerLib
{
    public class Joystick : Controller
    {
        /// <summary>
        /// Static, so every Joystick instance shares the last device and config assigned here.
        /// </summary>
        static CrawlerConfig conf;
        static Device dev;
        public Joystick(Device device):base(device)
        {
            dev = device;
            conf = ConfigManager.Get<CrawlerConfig>();
            Acquire();
        }
        /// <summary>
        /// Gets the Left Axis of the set Joystick. Returns 0 if there is no Joystick.
        /// </summary>
        public double LAxis
        {
            get
            {
                int axis = 0;
                try
                {
                    // The property name comes from config and is read by reflection, so any name
                    // that is not a JoystickState property fails here and 0, the centre, is returned.
                    axis = (int)dev.CurrentJoystickState.GetType().GetProperty(conf.Joystick.Left).GetValue(dev.CurrentJoystickState, null);
                }
                catch { return 0; }
                return Controls.AxisToDouble(axis);
            }
        }
        /// <summary>
        /// Gets the Right Axis of the set Joystick. Returns 0 if there is no Joystick.
        /// </summary>
        public double RAxis
        {
            get
            {
                int axis = 0;
                try
                {
                    axis = (int)dev.CurrentJoystickState.GetType().GetProperty(conf.Joystick.Right).GetValue(dev.CurrentJoystickState, null);
                }
                catch { return 0; }
                return Controls.AxisToDouble(axis);
            }
        }
    }
}
