namespace BriteLio.Plugins
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Wraps WinForms mouse events in add-on-facing types. The public handlers are meant to be
    /// attached to the host form's events.
    /// </summary>
    public static class Mouse
    { 
        /// <summary>
        /// A delegate type for hooking up mouseMove events.
        /// </summary>
        /// <param name="e">The <see cref="MouseMoveEventArgs"/> instance containing the event data.</param>
        public delegate void MouseMoveEventHandler(MouseMoveEventArgs e);

        /// <summary>
        /// A delegate type for hooking up mouseClick events.
        /// </summary>
        /// <param name="e">The <see cref="MouseClickEventArgs"/> instance containing the event data.</param>
        public delegate void MouseClickEventHandler(MouseClickEventArgs e);

        /// <summary>
        /// A delegate type for hooking up mouseDoubleClick events.
        /// </summary>
        /// <param name="e">The <see cref="MouseDoubleClickEventArgs"/> instance containing the event data.</param>
        public delegate void MouseDoubleClickEventHandler(MouseDoubleClickEventArgs e);

        /// <summary>
        /// A delegate type for hooking up mouseScroll events.
        /// </summary>
        /// <param name="e">The <see cref="MouseScrollEventArgs"/> instance containing the event data.</param>
        public delegate void MouseScrollEventHandler(MouseScrollEventArgs e);


        /// <summary>
        /// Occurs when [mouse move].
        /// </summary>
        public static event MouseMoveEventHandler Move = null;

        /// <summary>
        /// Occurs when [mouse click].
        /// </summary>
        public static event MouseClickEventHandler Click = null;

        /// <summary>
        /// Occurs when [mouse double click].
        /// </summary>
        public static event MouseDoubleClickEventHandler DoubleClick = null;

        /// <summary>
        /// Occurs when [mouse scroll].
        /// </summary>
        public static event MouseScrollEventHandler Wheel = null;


        /// <summary>
        /// Handles the <see cref="E:MouseMove" /> event.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public static void MouseMove(object sender, MouseEventArgs e)
        {
            OnMove(new MouseMoveEventArgs(e));
        }

        /// <summary>
        /// Handles the <see cref="E:MouseClick" /> event.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public static void MouseClick(object sender, MouseEventArgs e)
        {
            OnClick(new MouseClickEventArgs(e));
        }

        /// <summary>
        /// Handles the <see cref="E:MouseDoubleClick" /> event.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public static void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OnDoubleClick(new MouseDoubleClickEventArgs(e));
        }

        /// <summary>
        /// Handles the <see cref="E:Wheel" /> event.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public static void MouseWheel(object sender, MouseEventArgs e)
        {
            OnWheel(new MouseScrollEventArgs(e));
        }

        /// <summary>
        /// Unlike Plugin events, exceptions from subscribers here are not caught and reach the
        /// host's event loop.
        /// </summary>
        private static void OnMove(MouseMoveEventArgs e)
        {
            var handler = Move;
            if (handler != null)
                handler(e);
        }

        private static void OnClick(MouseClickEventArgs e)
        {
            var handler = Click;

            if (handler != null)
                handler(e);
        }

        private static void OnDoubleClick(MouseDoubleClickEventArgs e)
        {
            var handler = DoubleClick;

            if (handler != null)
                handler(e);
        }

        private static void OnWheel(MouseScrollEventArgs e)
        {
            var handler = Wheel;

            if (handler != null)
                handler(e);
        }
    }
    
    /// <summary>
    /// Values match System.Windows.Forms.MouseButtons, e.g. Left is 0x100000 in both, but
    /// conversion goes through an explicit switch.
    /// </summary>
    public enum MouseButton
    {
        /// <summary>
        /// No mouse button presssed
        /// </summary>
        None = 0,

        /// <summary>
        /// The left mouse button was presssed
        /// </summary>
        Left = 0x100000,

        /// <summary>
        /// The middle mouse button was presssed
        /// </summary>
        Middle = 0x400000,

        /// <summary>
        /// The right mouse button was presssed
        /// </summary>
        Right = 0x200000,

        /// <summary>
        /// The first xbutton mouse button was presssed
        /// </summary>
        XButton1 = 0x800000,

        /// <summary>
        /// The second xbutton mouse button was pressed
        /// </summary>
        XButton2 = 0x1000000
    }

    /// <summary>
    /// Represents the event data of a mouse move event.
    /// </summary>
    public class MouseMoveEventArgs
    {
        /// <summary>
        /// May be null. Most members then return zero or empty values.
        /// </summary>
        MouseEventArgs mouse;

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseMoveEventArgs"/> class.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public MouseMoveEventArgs(MouseEventArgs e)
        {
            mouse = e;
        }

        /// <summary>
        /// Gets the the location where the mouse moved to where this event occured.
        /// </summary>
        public Point Location => mouse != null ? mouse.Location : new Point();

        /// <summary>
        /// Gets the x-coordinate to where the mouse moved to where this event occured.
        /// </summary>
        public int X => mouse != null ? mouse.X : 0;

        /// <summary>
        /// Gets the y-coordinate to where the mouse moved to where this event occured.
        /// </summary>
        public int Y => mouse != null ? mouse.Y : 0;
    }

    /// <summary>
    /// Represents the event data of a mouse click event.
    /// </summary>
    public class MouseClickEventArgs
    {
        MouseEventArgs mouse;

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseClickEventArgs"/> class.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public MouseClickEventArgs(MouseEventArgs e)
        {
            mouse = e;
        }


        /// <summary>
        /// Gets the the location where the mouse was clicked where this event occured.
        /// </summary>
        public Point Location => mouse != null ? mouse.Location : new Point();

        /// <summary>
        /// Gets the x-coordinate to where the mouse was clicked where this event occured.
        /// </summary>
        public int X => mouse != null ? mouse.X : 0;

        /// <summary>
        /// Gets the y-coordinate to where the mouse was clicked where this event occured.
        /// </summary>
        public int Y => mouse != null ? mouse.Y : 0;

        /// <summary>
        /// Gets the mousebutton that was pressed.
        /// </summary>
        public MouseButton Button => Convert(mouse != null ? mouse.Button : MouseButtons.None);

        /// <summary>
        /// Gets how many times the mouse button was clicked.
        /// </summary>
        public int Clicks => mouse.Clicks;

        /// <summary>
        /// Only single-button values map. A combined value such as Left|Right falls to default and
        /// gives None.
        /// </summary>
        private MouseButton Convert(MouseButtons b)
        {
            switch (b)
            {
                case MouseButtons.Left:
                    return MouseButton.Left;
                case MouseButtons.Middle:
                    return MouseButton.Middle;
                case MouseButtons.Right:
                    return MouseButton.Right;
                case MouseButtons.XButton1:
                    return MouseButton.XButton1;
                case MouseButtons.XButton2:
                    return MouseButton.XButton2;
                default:
                    return MouseButton.None;
            }
        }
    }

    /// <summary>
    /// Represents the event data of a mouse double-click event.
    /// </summary>
    public class MouseDoubleClickEventArgs
    {
        MouseEventArgs mouse;

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseDoubleClickEventArgs"/> class.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public MouseDoubleClickEventArgs(MouseEventArgs e)
        {
            mouse = e;
        }

        /// <summary>
        /// Gets the the location where the mouse was double clicked where this event occured.
        /// </summary>
        public Point Location => mouse != null ? mouse.Location : new Point();

        /// <summary>
        /// Gets the x-coordinate to where the mouse was double clicked where this event occured.
        /// </summary>
        public int X => mouse != null ? mouse.X : 0;

        /// <summary>
        /// Gets the y-coordinate to where the mouse was double clicked where this event occured.
        /// </summary>
        public int Y => mouse != null ? mouse.Y : 0;

        /// <summary>
        /// Gets the mousebutton that was pressed.
        /// </summary>
        public MouseButton Button => Convert(mouse != null ? mouse.Button : MouseButtons.None);

        /// <summary>
        /// Gets how many times the mouse button was clicked.
        /// </summary>
        public int Clicks => mouse.Clicks;

        /// <summary>
        /// Same mapping as MouseClickEventArgs.Convert. Combined buttons give None.
        /// </summary>
        private MouseButton Convert(MouseButtons b)
        {
            switch (b)
            {
                case MouseButtons.Left:
                    return MouseButton.Left;
                case MouseButtons.Middle:
                    return MouseButton.Middle;
                case MouseButtons.Right:
                    return MouseButton.Right;
                case MouseButtons.XButton1:
                    return MouseButton.XButton1;
                case MouseButtons.XButton2:
                    return MouseButton.XButton2;
                default:
                    return MouseButton.None;
            }
        }
    }
    
    /// <summary>
    /// Represents the event data of a mouse scroll event.
    /// </summary>
    public class MouseScrollEventArgs
    {
        /// <summary>
        /// May be null, like the other mouse args wrappers.
        /// </summary>
        MouseEventArgs mouse;

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseScrollEventArgs"/> class.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public MouseScrollEventArgs(MouseEventArgs e)
        {
            mouse = e;
        }

        /// <summary>
        /// Gets the the location of the mouse where this event occured.
        /// </summary>
        public Point Location => mouse != null ? mouse.Location : new Point();

        /// <summary>
        /// Gets the x-coordinate of the mouse where this event occured.
        /// </summary>
        public int X => mouse != null ? mouse.X : 0;

        /// <summary>
        /// Gets the y-coordinate of the mouse where this event occured.
        /// </summary>
        public int Y => mouse != null ? mouse.Y : 0;

        /// <summary>
        /// Gets the number of detents the mouse wheel has rotated.
        /// </summary>
        public int Delta => mouse.Delta;
    }
}
