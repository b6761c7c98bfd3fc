using BriteLio.Plugins;
using BriteLio.Raspberry;
using Microsoft.DirectX.DirectInput;

namespace ControllerLib
{
    public class Wheel : Controller
    {
        /// <summary>
        /// Static, so a second Wheel replaces the device used by every instance.
        /// </summary>
        private static Device dev;
        public Wheel(Device device):base(device)
        {
            dev = device;
            Acquire();
        }
        /// <summary>
        /// Gets the throttle amount of the Steering Wheel. Returns 0 if there is no wheel.
        /// </summary>
        public double Throttle
        {
            get
            {
                // Throttle always reads the Rz axis and Steering always reads X; neither is
                // configurable.
                return Controls.AxisToDouble(dev.CurrentJoystickState.Rz);
            }
        }
        /// <summary>
        /// Gets the left/right amount of the Steering Wheel. Returns 0 if there is no wheel.
        /// </summary>
        public double Steering
        {
            get
            {
                return Controls.AxisToDouble(dev.CurrentJoystickState.X);
            }
        }
    }
}
