using System.Drawing;
using System.IO;

namespace DemoPlugin.Properties
{
  /// <summary>
  /// The pictures embedded in this assembly (blank placeholders).
  /// </summary>
  internal static class Resources
  {
    internal static Bitmap liznet_logo => new Bitmap(Read("liznet_logo.png"));

    internal static Icon liznet_icon => new Icon(Read("liznet_icon.ico"));

    private static Stream Read(string name)
    {
      return typeof(Resources).Assembly.GetManifestResourceStream("DemoPlugin.Properties." + name);
    }
  }
}
