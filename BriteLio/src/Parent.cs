namespace BriteLio
{
    using System.Windows.Forms;

    /// <summary>
    /// Holds the host's main window; add-ons reach it through BriteLio.Plugins.Parent.
    /// </summary>
    internal static class Parent
    {
        /// <summary>
        /// Gets or sets the main window.
        /// </summary>
        public static Form Form { get; set; }
    }
}
