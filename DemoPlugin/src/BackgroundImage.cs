/*
 * Keeps a rotating set of background pictures loaded from a Backgrounds folder under the plugin
 * directory, and paints the current one under a translucent white wash. Init must run first. It
 * creates the folder or loads every readable file in it, starts the rotation clock and builds the
 * wash brush that Draw uses. Each Draw call checks the clock and, after more than ten seconds,
 * picks a random picture.
 */
using BriteLio.Plugins;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;

namespace DemoPlugin
{
  static class BackgroundImage
  {
    private static readonly string _IMAGE_DIR = "/Backgrounds";
    private static string _PATH = Plugins.Directory + _IMAGE_DIR;

    private static readonly int _INTERVAL = 10000;
    private static readonly double _COAT_OPACITY = 0.9;

    private static Stopwatch timer = new Stopwatch();
    private static Random rand = new Random();
    private static SolidBrush brush;

    private static int index = 0;
    private static List<Image> images = new List<Image>();

    private static bool init = false;
    private static void RefreshImages()
    {
      // A repeated load first drops the previous list so pictures are not added twice.
      if (init)
      {
        Logger.Info(images.Count + " background image(s) removed.", 2);
        images.Clear();
        index = 0;
      }


      string[] paths = Directory.GetFiles(_PATH, "*.*");

      foreach (string path in paths)
      {
        bool error = false;
        Image image = null;

        // Files that Image.FromFile cannot read are skipped, so the folder may also hold other
        // files.
        try { image = Image.FromFile(path); }
        catch { error = true; }

        if (!error)
          images.Add(image);
      }

      Image = images.Count > 0 ? images[index] : null;
      Logger.Info(images.Count + " background image(s) added.", 2);
    }

    public static Image Image
    {
      get;
      private set;
    }

    public static bool IsInited
    {
      get { return init; }
    }

    public static void Init()
    {
      if (Directory.Exists(_PATH))
        RefreshImages();
      else
        Directory.CreateDirectory(_PATH);

      init = true;
      timer.Start();

      // With 0.9 the alpha comes out near 26 of 255, so the white layer only lightly fades the
      // picture.
      int alpha = (int)Math.Round(255 - 255 * _COAT_OPACITY);
      brush = new SolidBrush(Color.FromArgb(alpha, Color.White));
    }

    public static void ChangeImage()
    {
      // rand.Next(0) returns 0, so with no pictures the index stays 0 and the list is never read.
      // Picking the current index again leaves the picture unchanged until the next interval.
      int i = rand.Next(images.Count);

      if (i != index)
      {
        index = i;
        Image = images[index];
      }
    }

    public static void Draw(Graphics g)
    {
      if (Image != null)
      {
        g.DrawImage(Image, g.VisibleClipBounds);
        g.FillRectangle(brush, g.VisibleClipBounds);
      }

      if (timer.ElapsedMilliseconds > _INTERVAL)
      {
        ChangeImage();
        timer.Restart();
      }
    }
  }
}
