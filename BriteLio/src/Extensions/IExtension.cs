namespace BriteLio.Extensions
{
    /// <summary>
    /// Contract for host-level extensions. Load and Close bracket the extension's lifetime.
    /// </summary>
    public interface IExtension
    {
        /// <summary>
        /// Loads this extension.
        /// </summary>
        void Load();

        /// <summary>
        /// Closes this extension.
        /// </summary>
        void Close();
    }
}
