/*
 * Holds the crawler's saved settings as a data contract: which input drives the motors, the
 * keyboard keys, and, for each controller, the device GUID, button numbers and dead zone, plus the
 * axis names for the joystick. The constructors set the defaults, and Crawler and Events read the
 * settings through ConfigManager.
 */
using BriteLio.Plugins;
using System.Runtime.Serialization;

namespace CrawlerClient
{
    [DataContract]
    public class CrawlerConfig
    {
        /// <summary>
        /// Selects which input OnTick and OnPaint use. The default is Keyboard.
        /// </summary>
        public enum Control
        {
            Keyboard,
            Joystick,
            Wheel
        }
        public CrawlerConfig()
        {
            ControlType = Control.Keyboard;
            Keyboard = new KeyboardControl();
            Joystick = new JoystickControl();
            Wheel = new WheelControl();
        }
        [DataMember]
        public Control ControlType { get; set; }
        [DataMember]
        public KeyboardControl Keyboard { get; set; }
        [DataMember]
        public JoystickControl Joystick { get; set; }
        [DataMember]
        public WheelControl Wheel { get; set; }
    }
    [DataContract]
    public class KeyboardControl
    {
        public KeyboardControl()
        {
            Forward = Key.W;
            Backward = Key.S;
            Left = Key.A;
            Right = Key.D;
        }
        [DataMember]
        public Key Forward { get; set; }
        [DataMember]
        public Key Backward { get; set; }
        [DataMember]
        public Key Left { get; set; }
        [DataMember]
        public Key Right { get; set; }
    }
    [DataContract]
    public class JoystickControl
    {
        public JoystickControl()
        {
            // An empty GUID means no device is chosen, and OnInit then opens none.
            Guid = System.Guid.Empty;
            // Left and Right name JoystickState properties that Joystick reads by reflection. A
            // name that doesn't exist makes that axis read 0.
            Right = "Rz";
            Left = "Y";
            // These button numbers are compared with the pressed button in Events: Power toggles
            // the power pin, Lights toggles the lights pin, and Menu opens settings.
            Power = 8;
            Lights = 2;
            Menu = 9;
            // The dead zone on the -1..1 axis scale. Inside it, a value drives nothing and leaves
            // the rev pins unchanged.
            SafeZone = 0.2;
        }
        [DataMember]
        public System.Guid Guid { get; set; }
        [DataMember]
        public string Left { get; set; }
        [DataMember]
        public string Right { get; set; }
        [DataMember]
        public int Power { get; set; }
        [DataMember]
        public int Lights { get; set; }
        [DataMember]
        public int Menu { get; set; }
        [DataMember]
        public double SafeZone { get; set; }
    }
    [DataContract]
    public class WheelControl
    {
        public WheelControl()
        {
            Guid = System.Guid.Empty;
            Power = 0;
            Lights = 3;
            Menu = 99;
            SafeZone = 0.05;
        }
        [DataMember]
        public System.Guid Guid { get; set; }
        [DataMember]
        public int Power { get; set; }
        [DataMember]
        public int Lights { get; set; }
        [DataMember]
        public int Menu { get; set; }
        [DataMember]
        public double SafeZone { get; set; }
    }
}
