namespace BriteLio.Plugins
{
    /// <summary>
    /// Contract add-ons implement. It has the same members as IExtension but is a separate type.
    /// </summary>
    public interface IPlugin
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
