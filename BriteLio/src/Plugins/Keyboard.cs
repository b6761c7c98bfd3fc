namespace BriteLio.Plugins
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Wraps WinForms key events for add-ons. Subscriber exceptions are not caught here.
    /// </summary>
    public static class Keyboard
    {
        /// <summary>
        /// A delegate type used for keydown events.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        public delegate void KeyDownEventHandler(KeyEventArgs e);

        /// <summary>
        /// A delegate type used for keyup events.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        public delegate void KeyUpEventHandler(KeyEventArgs e);

        /// <summary>
        /// A delegate type used for KeyPress events.
        /// </summary>
        /// <param name="e">The <see cref="KeyPressEventArgs"/> instance containing the event data.</param>
        public delegate void KeyPressEventHandler(KeyPressEventArgs e);

        /// <summary>
        /// Occurs when [key down].
        /// </summary>
        public static event KeyDownEventHandler KeyDown = null;

        /// <summary>
        /// Handles the <see cref="E:KeyDown" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        public static void Down(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The wrapper keeps a reference to the original args, so setting Handled or
            // SuppressKeyPress affects the host's event.
            OnKeyDown(new KeyEventArgs(e));
        }

        /// <summary>
        /// Occurs when [key up].
        /// </summary>
        public static event KeyUpEventHandler KeyUp = null;

        /// <summary>
        /// Handles the <see cref="E:KeyUp" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        public static void Up(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            OnKeyUp(new KeyEventArgs(e));
        }

        /// <summary>
        /// Occurs when [key press].
        /// </summary>
        public static event KeyPressEventHandler KeyPress = null;

        /// <summary>
        /// Handles the <see cref="E:KeyPress" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
        public static void Press(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            OnKeyPress(new KeyPressEventArgs(e));
        }

        /// <summary>
        /// Fires the specified e.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private static void OnKeyDown(KeyEventArgs e)
        {
            var handler = KeyDown;
            if (handler != null)
                handler(e);
        }

        /// <summary>
        /// Fires the specified e.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private static void OnKeyUp(KeyEventArgs e)
        {
            var handler = KeyUp;
            if (handler != null)
                handler(e);
        }

        /// <summary>
        /// Fires the specified e.
        /// </summary>
        /// <param name="e">The <see cref="KeyPressEventArgs"/> instance containing the event data.</param>
        private static void OnKeyPress(KeyPressEventArgs e)
        {
            var handler = KeyPress;

            if (handler != null)
                handler(e);
        }
    }

    /// <summary>
    /// Represents the event data of a keydown event.
    /// </summary>
    public class KeyEventArgs
    {
        /// <summary>
        /// May be null. Every member then returns a default, and setters do nothing.
        /// </summary>
        System.Windows.Forms.KeyEventArgs key;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyEventArgs"/> class.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        public KeyEventArgs(System.Windows.Forms.KeyEventArgs e)
        {
            key = e;
        }

        /// <summary>
        /// Gets a value indicating whether the ALT key was pressed.
        /// </summary>
        public bool Alt => key != null ? key.Alt : false;

        /// <summary>
        /// Gets a value indicating whether the CTRL key was pressed.
        /// </summary>
        public bool Control => key != null ? key.Control : false;

        /// <summary>
        /// Gets or sets a value indicating whether the event was handled.
        /// </summary>
        public bool Handled
        {
            get { return key != null ? key.Handled : false; }
            set { if (key != null) key.Handled = value; }
        }

        /// <summary>
        /// Gets the key code for the key that was pressed, without any modifier keys.
        /// </summary>
        public Key KeyCode => (Key)(key != null ? (int)key.KeyCode : 0);

        /// <summary>
        /// Gets the key data for the key that was pressed, with modifier keys.
        /// </summary>
        public Key KeyData
        {
            // Includes modifier bits, so the value may not be a single named Key member.
            get { return (Key)(key != null ? (int)key.KeyData : 0); }
        }

        /// <summary>
        /// Gets the key code for the key that was pressed, without any modifier keys.
        /// </summary>
        public int KeyValue => key != null ? key.KeyValue : 0;

        /// <summary>
        /// Gets the modifier keys.
        /// </summary>
        public Key Modifiers
        {
            // Holds only the modifier flag bits of Keys.
            get { return (Key)(key != null ? (int)key.Modifiers : 0); }
        }

        /// <summary>
        /// Gets a value that indicates whether the SHIFT key was pressed.
        /// </summary>
        public bool Shift => key != null ? key.Shift : false;

        /// <summary>
        /// Gets or sets a value indicating whether to suppress subsequent key events.
        /// </summary>
        public bool SuppressKeyPress
        {
            get { return key != null ? key.SuppressKeyPress : false; }
            set { if (key != null) key.SuppressKeyPress = value; }
        }
    }

    /// <summary>
    /// Represents the event data of a KeyPress event.
    /// </summary>
    public class KeyPressEventArgs
    {
        /// <summary>
        /// May be null. Then KeyChar is '\0' and Handled stays false.
        /// </summary>
        System.Windows.Forms.KeyPressEventArgs key;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyPressEventArgs"/> class.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
        public KeyPressEventArgs(System.Windows.Forms.KeyPressEventArgs e)
        {
            key = e;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event was handled.
        /// </summary>
        public bool Handled
        {
            get { return key != null ? key.Handled : false; }
            set { if (key != null) key.Handled = value; }
        }

        /// <summary>
        /// Gets the keypress character for the key that was pressed.
        /// </summary>
        public char KeyChar => key != null ? key.KeyChar : '\0';

        /// <summary>
        /// Gets the key code for the key that was pressed, without any modifier keys.
        /// </summary>
        public Key KeyCode => key == null ? 0 : (Key)char.ToUpper(key.KeyChar);
    }
}
