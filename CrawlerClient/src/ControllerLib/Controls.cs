using System;
using Microsoft.DirectX.DirectInput;

namespace ControllerLib
{
    public static class Controls
    {
        /// <summary>
        /// Gets or Sets the Steering Wheel. Returns Null if there is no Wheel.
        /// </summary>
        public static Wheel Wheel { get; set; }
        /// <summary>
        /// Gets or Sets the Joystick. Returns Null if there is no Joystick.
        /// </summary>
        public static Joystick Joystick { get; set; }
        /// <summary>
        /// Maps a raw 0..65535 axis to -1..1 rounded to two places. Example: 0 gives -1, 65535
        /// gives 1, 32767 gives -0.0 (rounded).
        /// </summary>
        public static double AxisToDouble(int axis)
        {
            return Math.Round((axis - 32767.5) * 2 / 65535, 2);
        }
    }
}
