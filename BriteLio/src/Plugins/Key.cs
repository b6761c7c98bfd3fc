namespace BriteLio.Plugins
{
    /// <summary>
    /// Keys that add-ons name, valued as System.Windows.Forms.Keys (and as the upper-case char of
    /// a key press).
    /// </summary>
    public enum Key
    {
        Escape = 27,
        Space = 32,
        A = 65,
        D = 68,
        H = 72,
        S = 83,
        W = 87
    }
}
