namespace BriteLio.Plugins
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Static hub the host calls to raise add-on lifecycle events.
    /// </summary>
    public static class Plugin
    {
        /// <summary>
        /// A delegate type for hooking up plugin init events.
        /// </summary>
        public delegate void PluginInitEventHandler();

        /// <summary>
        /// A delegate type for hooking up plugin tick events.
        /// </summary>
        public delegate void PluginTickEventHandler();

        /// <summary>
        /// A delegate type for hooking up plugin paint events.
        /// </summary>
        public delegate void PluginPaintEventHandler(Graphics g);

        /// <summary>
        /// A delegate type for hooking up plugin command events.
        /// </summary>
        public delegate void PluginCommandEventHandler(string s);


        /// <summary>
        /// Occurs when [initialize].
        /// </summary>
        public static event PluginInitEventHandler Init = null;

        /// <summary>
        /// Occurs when [tick].
        /// </summary>
        public static event PluginTickEventHandler Tick = null;

        /// <summary>
        /// Occurs when [paint].
        /// </summary>
        public static event PluginPaintEventHandler Paint = null;

        /// <summary>
        /// Occurs when [command].
        /// </summary>
        public static event PluginCommandEventHandler Command = null;


        /// <summary>
        /// Handles the <see cref="E:Init" /> event.
        /// </summary>
        public static void doInit()
        {
            OnInit();
        }

        /// <summary>
        /// Handles the <see cref="E:Tick" /> event.
        /// </summary>
        public static void doTick()
        {
            OnTick();
        }

        /// <summary>
        /// Handles the <see cref="E:Paint" /> event.
        /// </summary>
        public static void doPaint(Graphics g)
        {
            OnPaint(g);
        }

        /// <summary>
        /// Handles the <see cref="E:Command" /> event.
        /// </summary>
        public static void doCommand(string s)
        {
            OnCommand(s);
        }

        /// <summary>
        /// The handler is copied to a local first, so a concurrent unsubscribe cannot null it
        /// between the check and the call.
        /// </summary>
        private static void OnInit()
        {
            PluginInitEventHandler handler = Init;

            if (handler != null)
            {
                // An exception from any subscriber is logged and swallowed, so one add-on cannot
                // crash the host. Subscribers after the one that threw are skipped for this event.
                try
                {
                    handler();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Same pattern as OnInit. This runs on every host tick, so a handler that keeps throwing
        /// logs on every tick.
        /// </summary>
        private static void OnTick()
        {
            PluginTickEventHandler handler = Tick;

            if (handler != null)
            {
                try
                {
                    handler();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// The Graphics object belongs to the host's paint call. Handlers should not dispose it or
        /// keep it past the call.
        /// </summary>
        private static void OnPaint(Graphics g)
        {
            PluginPaintEventHandler handler = Paint;

            if (handler != null)
            {
                try
                {
                    handler(g);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        private static void OnCommand(string s)
        {
            PluginCommandEventHandler handler = Command;

            if (handler != null)
            {
                try
                {
                    handler(s);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }
    }
}
