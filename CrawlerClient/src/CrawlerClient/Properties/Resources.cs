using System.Drawing;

namespace CrawlerClient.Properties
{
    /// <summary>
    /// The pictures embedded in this assembly (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        internal static Icon logo => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("CrawlerClient.Properties.logo.ico"));
    }
}
