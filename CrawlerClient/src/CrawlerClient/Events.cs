/*
 * Handles input and drawing for the crawler. Key down and key up events keep four direction flags,
 * which Crawler.OnTick reads through KeyThrottle and KeySteering. Key presses and controller
 * buttons toggle the power and lights pins or open settings, and the input handlers do nothing
 * until Crawler.Running is set. OnPaint repeats OnTick's motor mix without touching any pin,
 * keeping the sign so reverse can be shown. drawMotors then draws two green-to-red bars, left for
 * Motor1 and right for Motor2, and OnPaint adds power and lights status boxes along the bottom.
 */
using ControllerLib;
using System.Diagnostics;
using BriteLio.Plugins;
using System.Drawing;
using System;

namespace CrawlerClient
{
    public static class Events
    {
        /// <summary>
        /// Set from ConfigManager on each paint. The key handlers fetch the config themselves.
        /// </summary>
        private static CrawlerConfig Config;
        /// <summary>
        /// Each is true while its mapped key is held, and only SetKey changes them.
        /// </summary>
        private static bool forward, backward, left, right;

        /// <summary>
        /// Keyboard control: the held keys give throttle and steering as the wheel does.
        /// </summary>
        public static double KeyThrottle => (forward ? 1 : 0) - (backward ? 1 : 0);
        /// <summary>
        /// Each is -1, 0 or 1, and holding opposite keys cancels to 0.
        /// </summary>
        public static double KeySteering => (right ? 1 : 0) - (left ? 1 : 0);

        public static void OnKeyDown(KeyEventArgs e)
        {
            if (!Crawler.Running) return;
            SetKey(e.KeyCode, true);
        }
        public static void OnKeyUp(KeyEventArgs e)
        {
            if (!Crawler.Running) return;
            SetKey(e.KeyCode, false);
        }
        /// <summary>
        /// The key map is read on every call, so a changed mapping applies from the next key. The
        /// checks are separate, so a key mapped to two directions sets both.
        /// </summary>
        private static void SetKey(Key key, bool down)
        {
            var keys = ConfigManager.Get<CrawlerConfig>().Keyboard;
            if (key == keys.Forward) forward = down;
            if (key == keys.Backward) backward = down;
            if (key == keys.Left) left = down;
            if (key == keys.Right) right = down;
        }
        /// <summary>
        /// Space, Escape and H are fixed here, not taken from the key map. Escape first leaves
        /// fullscreen, and it opens settings only when the window is not fullscreen.
        /// </summary>
        public static void OnKeyPress(KeyPressEventArgs e)
        {
            if (!Crawler.Running) return;
            if (e.KeyCode == Key.Space)
                Crawler.power.Toggle();
            if (e.KeyCode == Key.Escape)
                if (Parent.Fullscreen)
                    Parent.Fullscreen = false;
                else
                    Crawler.settings.ShowDialog();
            if (e.KeyCode == Key.H)
                Crawler.lights.Toggle();
        }
        public static void OnControllerButtonPress(ControllerButtonPressedEventArgs e)
        {
            if (!Crawler.Running) return;
            var conf = ConfigManager.Get<CrawlerConfig>();
            // A button number counts only for a controller that is set, so the joystick's numbers
            // are ignored unless the joystick is set, and likewise for the wheel.
            if ((Controls.Joystick != null && Controls.Joystick.IsSet && e.Button == conf.Joystick.Power) ||
                (Controls.Wheel != null && Controls.Wheel.IsSet && e.Button == conf.Wheel.Power))
                Crawler.power.Toggle();
            if ((Controls.Joystick != null && Controls.Joystick.IsSet && e.Button == conf.Joystick.Lights) ||
                (Controls.Wheel != null && Controls.Wheel.IsSet && e.Button == conf.Wheel.Lights))
                Crawler.lights.Toggle();
            if ((Controls.Joystick != null && Controls.Joystick.IsSet && e.Button == conf.Joystick.Menu) ||
                (Controls.Wheel != null && Controls.Wheel.IsSet && e.Button == conf.Wheel.Menu))
                // Buttons arrive on the controller's listener thread, not the window's.
                Crawler.settings.Open();
            // Every button is logged, whether it is mapped or not.
            Logger.Debug("Pressed button: "+ e.Button);
        }
        public static void OnControllerAxisChanged(ControllerAxisChangedEventArgs e)
        {
            if (!Crawler.Running) return;
            // Axis changes are only logged. OnTick reads the axis values itself.
            Logger.Debug(e.Axis.Name+"-Axis changed: " + e.Axis.Value);
        }
        /// <summary>
        /// This has no Running check. The empty catch swallows any error, so a failed frame keeps
        /// whatever was drawn before the error.
        /// </summary>
        public static void OnPaint(Graphics g)
        {
            double Motor1 = 0;
            double Motor2 = 0;
            try
            {
                Config = ConfigManager.Get<CrawlerConfig>();
                // Translucent grey covers the whole visible area first, so the bars and boxes are
                // drawn on a dimmed background.
                using (var shade = new SolidBrush(Color.FromArgb(200, 50, 50, 50))) g.FillRectangle(shade, g.VisibleClipBounds);
                if (Controls.Joystick != null && Controls.Joystick.IsSet)
                {
                    // Joystick values are rounded to 2 places and zeroed inside the dead zone, and
                    // a value exactly on the edge is kept. For example, with a dead zone of 0.2,
                    // LAxis 0.15 gives Motor1 -0.15, which becomes 0.
                    Motor1 = Math.Round(Controls.Joystick.LAxis * -1, 2);
                    Motor2 = Math.Round(Controls.Joystick.RAxis * -1, 2);
                    if (!(Motor1 >= Config.Joystick.SafeZone || Motor1 <= Config.Joystick.SafeZone * -1))
                        Motor1 = 0;
                    if (!(Motor2 >= Config.Joystick.SafeZone || Motor2 <= Config.Joystick.SafeZone * -1))
                        Motor2 = 0;
                }
                else if (Config.ControlType == CrawlerConfig.Control.Keyboard || (Controls.Wheel != null && Controls.Wheel.IsSet))
                {
                    bool keys = Config.ControlType == CrawlerConfig.Control.Keyboard;
                    double Throttle = keys ? KeyThrottle : Controls.Wheel.Throttle;
                    double Steering = keys ? KeySteering : Controls.Wheel.Steering;
                    // This repeats OnTick's mixing branch for branch, but it sets no rev pins.
                    double SafeZone = keys ? 0 : Config.Wheel.SafeZone;

                    if (Throttle > SafeZone)
                    {
                        if (Steering < SafeZone * -1)
                        {
                            Motor1 = Throttle + Steering;
                            Motor1 = Motor1 < 0 ? 0 : Motor1;
                            Motor2 = Throttle;
                        }
                        else if (Steering > SafeZone)
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle - Steering;
                            Motor2 = Motor2 < 0 ? 0 : Motor2;
                        }
                        else
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle;
                        }
                    }
                    else if (Throttle < SafeZone * -1)
                    {
                        // Reverse keeps the negative values, unlike OnTick, so drawMotors fills
                        // those bars downward. For example, Throttle -0.8 with Steering -0.3 gives
                        // Motor1 -0.5 and Motor2 -0.8.
                        if (Steering < SafeZone * -1)
                        {
                            Motor1 = Throttle - Steering;
                            Motor1 = Motor1 > 0 ? 0 : Motor1;
                            Motor2 = Throttle;
                        }
                        else if (Steering > SafeZone)
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle + Steering;
                            Motor2 = Motor2 > 0 ? 0 : Motor2;
                        }
                        else
                        {
                            Motor1 = Throttle;
                            Motor2 = Throttle;
                        }
                    }
                }
                // The bars are 50 px wide and span the full visible height, split at the middle.
                drawMotors(g, 50, (int)g.VisibleClipBounds.Height,Motor1,Motor2);

                // The font is disposed at the end of this block.
                var font = new Font("Calibri", 12, FontStyle.Bold);
                var brush = new SolidBrush(Color.FromArgb(40, Color.White));

                // The power box sits at the bottom left, 50 px in, and is sized to the text
                // "Power: OFF" so either state fits.
                g.FillRectangle(brush,//Power Status Box
                    50, 
                    g.VisibleClipBounds.Height - g.MeasureString("Power:", font).Height, 
                    g.MeasureString("Power: OFF", font).Width, 
                    g.MeasureString("Power:", font).Height);

                brush.Color = Color.Black;
                g.DrawString("Power:",font,brush,
                    50, 
                    g.VisibleClipBounds.Height - g.MeasureString("Power:", font).Height);
                // Green when the pin is above 0, dark red otherwise.
                brush.Color = (Crawler.power.Value > 0 ? Color.Green : Color.DarkRed);
                g.DrawString((Crawler.power.Value > 0 ? "ON" : "OFF"), font, brush,
                        g.MeasureString("Power:", font).Width+50, 
                        g.VisibleClipBounds.Height - g.MeasureString((Crawler.lights.Value > 0 ? "ON" : "OFF"), font).Height);

                brush.Color = Color.FromArgb(40, Color.White);
                // The lights box mirrors it at the bottom right, 50 px in from the edge.
                g.FillRectangle(//Lights Status Box
                    brush, 
                    g.VisibleClipBounds.Width - g.MeasureString("Lights: OFF", font).Width - 50,
                    g.VisibleClipBounds.Height - g.MeasureString("Lights:", font).Height, 
                    g.MeasureString("Lights: OFF", font).Width, 
                    g.MeasureString("Power:", font).Height);

                brush.Color = Color.Black;
                g.DrawString("Lights:", font, brush,
                    g.VisibleClipBounds.Width - g.MeasureString("Lights: OFF",font).Width - 50,
                    g.VisibleClipBounds.Height - g.MeasureString("Lights:",font).Height);
                brush.Color = (Crawler.lights.Value > 0 ? Color.Green : Color.DarkRed);
                g.DrawString((Crawler.lights.Value > 0 ? "ON" : "OFF"), font, brush,
                        g.VisibleClipBounds.Width - g.MeasureString("OFF",font).Width - 50,
                        g.VisibleClipBounds.Height - g.MeasureString((Crawler.lights.Value > 0 ? "ON" : "OFF"),font).Height);

                brush.Dispose();
                font.Dispose();
            }
            catch { }
        }
        public static void OnDoubleClick(MouseDoubleClickEventArgs e)
        {
            if (!Crawler.Running) return;
            if (e.Button == MouseButton.Left)
                Parent.Fullscreen = !Parent.Fullscreen;
        }

        #region Private Helpers
        /// <summary>
        /// Draws two wedges that start at mid-height. For row i counted outward from the middle,
        /// the line is i/(h/2) of w long, so the wedge widens toward the top and bottom. Rows below
        /// the motor's level get full colour, the two rows just under the level are black as a
        /// marker, and rows from the level onward are dimmed to alpha 155. For example, with h 400
        /// and Motor1 0.5, PixelHeight1 is 100: rows 0–97 are bright, 98–99 black, and 100–199 dim.
        /// </summary>
        private static void drawMotors(Graphics graphics, int w, int h, double Motor1, double Motor2)
        {
            // Create pens.
            Pen blackPen = new Pen(Color.Black, 1);
            SolidBrush blackBrush = new SolidBrush(Color.Black);

            // One colour per row, from green at the middle to red at the ends.
            Color[] colors = colorRange(Color.Green, Color.Red, h / 2);

            int PixelHeight1 = (int)Math.Round(Motor1 * (h / 2));
            int PixelHeight2 = (int)Math.Round(Motor2 * (h / 2));
            for (int i = 0; i < h / 2; i++)
            {
                double distancepercent = Convert.ToDouble(i) / Convert.ToDouble(h / 2);
                if (PixelHeight1 <= i)
                    blackPen.Color = Color.FromArgb(155, colors[i]);
                else if (PixelHeight1 >= i && PixelHeight1 <= i + 2 && PixelHeight1 > 0)
                    blackPen.Color = Color.Black;
                else
                    blackPen.Color = Color.FromArgb(255, colors[i]);
                {
                    // The left bar starts at the left edge of the visible area and runs right.
                    int x1 = (int)graphics.VisibleClipBounds.X;
                    int y = ((h / 2) - i);
                    int x2 = x1 + (int)Math.Round(distancepercent * w);
                    graphics.DrawLine(blackPen, new Point(x1, y), new Point(x2, y));
                }

                if (PixelHeight2 <= i)
                    blackPen.Color = Color.FromArgb(155, colors[i]);
                else if (PixelHeight2 >= i && PixelHeight2 <= i + 2 && PixelHeight2 > 0)
                    blackPen.Color = Color.Black;
                else
                    blackPen.Color = Color.FromArgb(255, colors[i]);
                {
                    // The right bar starts at the visible width and runs left.
                    int x1 = (int)graphics.VisibleClipBounds.Width;
                    int y = ((h / 2) - i);
                    int x2 = x1 - (int)Math.Round(distancepercent * w);
                    graphics.DrawLine(blackPen, new Point(x1, y), new Point(x2, y));
                }
            }
            // In the lower half the levels are negated, so only a negative motor fills downward,
            // and a positive one leaves this half dimmed.
            for (int i = 0; i < h / 2; i++)
            {
                decimal distancepercent = (Convert.ToDecimal(i) / Convert.ToDecimal(h / 2));
                if (PixelHeight1 * -1 <= i)
                    blackPen.Color = Color.FromArgb(155, colors[i]);
                else if (PixelHeight1 * -1 >= i && PixelHeight1 * -1 <= i + 2 && PixelHeight1 < 0)
                    blackPen.Color = Color.Black;
                else
                    blackPen.Color = Color.FromArgb(255, colors[i]);
                {
                    int x1 = (int)graphics.VisibleClipBounds.X;
                    int y = ((h / 2) + 1 + i);
                    int x2 = x1 + (int)Math.Round(distancepercent * w);
                    graphics.DrawLine(blackPen, new Point(x1, y), new Point(x2, y));
                }

                if (PixelHeight2 * -1 <= i)
                    blackPen.Color = Color.FromArgb(155, colors[i]);
                else if (PixelHeight2 * -1 >= i && PixelHeight2 * -1 <= i + 2 && PixelHeight2 < 0)
                    blackPen.Color = Color.Black;
                else
                    blackPen.Color = Color.FromArgb(255, colors[i]);
                {
                    int x1 = (int)graphics.VisibleClipBounds.Width;
                    int y = ((h / 2) + 1 + i);
                    int x2 = x1 - (int)Math.Round(distancepercent * w);
                    graphics.DrawLine(blackPen, new Point(x1, y), new Point(x2, y));
                }
            }

            // The font size is a third of the bar width. The percentages show magnitudes, centred
            // in each bar at mid-height.
            var font = new Font("Calibri", w / 3, FontStyle.Bold);
            Motor1 = Motor1 < 0 ? Motor1 * -1 : Motor1;
            Motor2 = Motor2 < 0 ? Motor2 * -1 : Motor2;
            graphics.DrawString((Motor1 * 100)+"%", font, blackBrush,
                (w / 2) - (graphics.MeasureString((Motor1 * 100) + "%", font).Width / 2),
                (h / 2) - (graphics.MeasureString((Motor1 * 100) + "%", font).Height / 2));
            graphics.DrawString((Motor2 * 100) + "%", font, blackBrush,
                ((int)graphics.VisibleClipBounds.Width-w) + ((w / 2) - (graphics.MeasureString((Motor2 * 100) + "%", font).Width / 2)),
                (h / 2) - (graphics.MeasureString((Motor2 * 100) + "%", font).Height / 2));
            blackBrush.Dispose();
            blackPen.Dispose();
            font.Dispose();
        }
        /// <summary>
        /// Returns count colours stepping linearly from start to end, both included. For example,
        /// Color.Green (0,128,0) to Color.Red (255,0,0) with count 3 gives (0,128,0), (127,64,0)
        /// and (255,0,0).
        /// </summary>
        private static Color[] colorRange(Color start, Color end, int count)
        {
            // preload the range array to be the size the user
            // needs. this will allow us to populate it during the loop.
            var range = new Color[count];

            for (var i = 0; i < count; ++i)
            {
                // calculate the color
                var r = Interpolate(start.R, end.R, count - 1, i);
                var g = Interpolate(start.G, end.G, count - 1, i);
                var b = Interpolate(start.B, end.B, count - 1, i);

                // store in array
                range[i] = Color.FromArgb(r, g, b);
            }

            return range;
        }
        /// <summary>
        /// Gives the value at step count, with the distance between start and end split into steps
        /// equal parts. The cast truncates toward zero, so 127.5 becomes 127.
        /// </summary>
        private static int Interpolate(int start, int end, int steps, int count)
        {
            float s = start;
            float e = end;
            float final = s + ((e - s) / steps) * count;

            return (int)final;
        }
        #endregion
    }
}
