namespace BriteLio.Raspberry
{
    using System.Collections.Generic;

    /// <summary>
    /// The Raspberry Pi the host runs on.
    /// </summary>
    public static class Raspberry
    {
        /// <summary>
        /// The pins that IOPin.Init set up, in order.
        /// </summary>
        public static class Pins
        {
            private static readonly List<IOPin> pins = new List<IOPin>();

            /// <summary>
            /// Gets the number of pins set up.
            /// </summary>
            public static int Count => pins.Count;

            /// <summary>
            /// Gets the pin set up at the given index.
            /// </summary>
            public static IOPin GetPinByIndex(int index)
            {
                return pins[index];
            }

            internal static void Add(IOPin pin)
            {
                pins.Add(pin);
            }
        }
    }
}
