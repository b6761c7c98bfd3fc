namespace BriteLio.Plugins
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Controls the host window on behalf of add-ons. All calls touch a WinForms Form, so they must
    /// run on the UI thread.
    /// </summary>
    public static class Parent
    {
        /// <summary>
        /// Gets or sets the title of the console window.
        /// </summary>
        public static string Title
        {
            get { return BriteLio.Parent.Form.Text; }
            set { BriteLio.Parent.Form.Text = value; }
        }

        /// <summary>
        /// Gets or sets the state of the console window (Minimized, Maximized)
        /// </summary>
        public static WindowState State
        {
            // A direct cast works because this enum's order matches FormWindowState: 0 Normal, 1
            // Minimized, 2 Maximized.
            get { return (WindowState)BriteLio.Parent.Form.WindowState; }
            set { BriteLio.Parent.Form.WindowState = (FormWindowState)value; }
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public static Icon Icon
        {
            get { return BriteLio.Parent.Form.Icon; }
            set { BriteLio.Parent.Form.Icon = value; }
        }

        private static bool fullScreen = false;
        private static FormWindowState previousState = FormWindowState.Normal;

        /// <summary>
        /// Gets or sets a value indicating whether [full screen].
        /// </summary>
        public static bool Fullscreen
        {
            get { return fullScreen; }
            set {
                if (value)
                {
                    // Remembers the state to restore. Enabling twice overwrites it with Maximized,
                    // so a later disable stays maximized.
                    previousState = BriteLio.Parent.Form.WindowState;
                    // The border is removed before maximizing, so the maximized window covers the
                    // taskbar area.
                    BriteLio.Parent.Form.FormBorderStyle = FormBorderStyle.None;
                    BriteLio.Parent.Form.WindowState = FormWindowState.Maximized;
                }
                else {
                    // Restores Sizable no matter what the border style was before entering full
                    // screen.
                    BriteLio.Parent.Form.FormBorderStyle = FormBorderStyle.Sizable;
                    BriteLio.Parent.Form.WindowState = previousState; 
                }
                fullScreen = value;
            }
        }
    }

    public enum WindowState
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal,

        /// <summary>
        /// Minimized
        /// </summary>
        Minimized,

        /// <summary>
        /// Maximized
        /// </summary>
        Maximized
    }
}
