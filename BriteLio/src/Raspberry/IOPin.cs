namespace BriteLio.Raspberry
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// One header pin, driven through the wiringPi library with physical numbering: an Out pin is
    /// a soft PWM output (range 100), an In pin a digital input.
    /// </summary>
    public class IOPin
    {
        private const int INPUT = 0;
        private const int PWM_RANGE = 100;

        private static bool setup = false;
        private double value = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="IOPin"/> class.
        /// </summary>
        public IOPin(GPIOPin pin, IOType type)
        {
            Pin = pin;
            Type = type;
        }

        /// <summary>
        /// Gets the header pin.
        /// </summary>
        public GPIOPin Pin { get; private set; }

        /// <summary>
        /// Gets the pin's direction.
        /// </summary>
        public IOType Type { get; private set; }

        /// <summary>
        /// Gets or sets the pin's value, kept within 0..1. An In pin reads the device; an Out pin
        /// returns the value last set.
        /// </summary>
        public double Value
        {
            get { return Type == IOType.In ? digitalRead((int)Pin) : value; }
            set
            {
                this.value = Math.Max(0, Math.Min(1, value));

                if (Type == IOType.Out)
                    softPwmWrite((int)Pin, (int)Math.Round(this.value * PWM_RANGE));
            }
        }

        /// <summary>
        /// Sets the pin up on the device and adds it to Raspberry.Pins.
        /// </summary>
        public void Init()
        {
            if (!setup)
            {
                wiringPiSetupPhys();
                setup = true;
            }

            if (Type == IOType.Out)
                softPwmCreate((int)Pin, (int)Math.Round(value * PWM_RANGE), PWM_RANGE);
            else
                pinMode((int)Pin, INPUT);

            Raspberry.Pins.Add(this);
        }

        public void On()
        {
            Value = 1;
        }

        public void Off()
        {
            Value = 0;
        }

        public void Toggle()
        {
            Value = Value > 0 ? 0 : 1;
        }

        [DllImport("wiringPi")]
        private static extern int wiringPiSetupPhys();

        [DllImport("wiringPi")]
        private static extern void pinMode(int pin, int mode);

        [DllImport("wiringPi")]
        private static extern int digitalRead(int pin);

        [DllImport("wiringPi")]
        private static extern int softPwmCreate(int pin, int initialValue, int pwmRange);

        [DllImport("wiringPi")]
        private static extern void softPwmWrite(int pin, int value);
    }
}
