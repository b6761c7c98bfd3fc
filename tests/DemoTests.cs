/*
 * Checks the DemoPlugin add-on inside the shared host by handing mouse, keyboard and paint events
 * to its handlers alone, then reading the pins and painted pixels. Main power has no pin of its
 * own to read, so PowerOn infers it from the Power pin moving within 200 ms, and SetPower toggles
 * it with space when that disagrees. Region scans a rectangle for any matching pixel and is shared
 * with the other test classes.
 */
using System.Drawing;
using System.Threading;
using BriteLio.Plugins;
using Xunit;
using WF = System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// DemoPlugin as the host loaded it; the hub's events go to its handlers alone.
    /// </summary>
    public class DemoTests
    {
        private const int Toggle = 7, Dimmer = 11, Power = 12;

        private static void Fire(string name, object args, System.Type hub = null)
        {
            // Mouse is the default hub; keyboard and paint events pass their own.
            Host.Fire(hub ?? typeof(Mouse), name, "DemoPlugin", args);
        }

        private static void Press(char c)
        {
            Fire("KeyPress", new KeyPressEventArgs(new WF.KeyPressEventArgs(c)), typeof(Keyboard));
        }

        private static void Click(WF.MouseButtons button)
        {
            Fire("Click", new MouseClickEventArgs(new WF.MouseEventArgs(button, 1, 10, 10, 0)));
        }

        private static void Scroll(int notches)
        {
            // Sends one event per notch with a delta of 120 or -120, so Scroll(-3) sends three
            // downward steps.
            for (int i = 0; i < System.Math.Abs(notches); i++)
                Fire("Wheel", new MouseScrollEventArgs(new WF.MouseEventArgs(WF.MouseButtons.None, 0, 10, 10, notches < 0 ? -120 : 120)));
        }

        /// <summary>
        /// Main power is on while the power pin fades, a step each tick.
        /// </summary>
        private static bool PowerOn()
        {
            int before = Host.Pin(Power);
            Thread.Sleep(200);
            // Any change within 200 ms counts as fading, so power reads as off whenever the pin
            // holds still.
            return Host.Pin(Power) != before;
        }

        private static void SetPower(bool on)
        {
            if (PowerOn() != on)
                Press(' ');
            Assert.Equal(on, PowerOn());
        }

        private static Bitmap Paint()
        {
            // Sized to the window's client area, which is read on the window thread.
            Size size = Host.Ui(() => Host.Form.ClientSize);
            var bitmap = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
                Fire("Paint", g, typeof(Plugin));
            return bitmap;
        }

        [Fact]
        public void InitSetsTheWindowUpAndPaintsLogoLightsAndMouse()
        {
            Assert.Contains("DemoPlugin.Demo.OnInit: Succesfully initialized!", Host.Log);
            // Demo Plugin's title was set after MileRen Crawler's, so it is the later of the two
            // in the titles seen.
            Assert.True(Host.Titles.IndexOf("Demo Plugin") > Host.Titles.IndexOf("MileRen Crawler"));
            Fire("Move", new MouseMoveEventArgs(new WF.MouseEventArgs(WF.MouseButtons.None, 0, 321, 45, 0)));
            using (Bitmap shown = Paint())
            {
                int w = shown.Width, h = shown.Height;
                // The move to (321, 45) is checked below as text at the bottom; a point near the
                // top-right corner is expected to be pure white.
                Assert.Equal(Color.White.ToArgb(), shown.GetPixel(w - 25, 25).ToArgb());
                // The power light's red ring, left of the middle.
                Assert.True(Region(shown, w / 2 - 42, h / 2 - 12, 24, 24, c => c.R > 150 && c.G < 80));
                // The mouse position, written at the bottom.
                Assert.True(Region(shown, w / 2 - 40, h - 20, 80, 20, c => c.R < 100 && c.B < 100));
            }
        }

        [Fact]
        public void SpaceSwitchesMainPowerAndOffTurnsAllPinsOff()
        {
            SetPower(false);
            Click(WF.MouseButtons.Left);
            // With power off, the left click must leave the toggle pin at 0.
            Assert.Equal(0, Host.Pin(Toggle));
            Press(' ');
            Assert.True(PowerOn());
            Click(WF.MouseButtons.Left);
            Scroll(2);
            Assert.Equal(100, Host.Pin(Toggle));
            // Two notches reach 10, at five per notch; switching power off then sets all three
            // pins to 0.
            Assert.Equal(10, Host.Pin(Dimmer));
            Press(' ');
            Assert.False(PowerOn());
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Host.Pin(Toggle), Host.Pin(Dimmer), Host.Pin(Power) });
        }

        [Fact]
        public void WhilePowerIsOnThePowerPinFadesUpAndDown()
        {
            SetPower(true);
            // The fade may take up to 8 s to reach an end, then must turn back within 1 s.
            Assert.True(Host.WaitFor(() => Host.Pin(Power) == 100, 8000));
            Assert.True(Host.WaitFor(() => Host.Pin(Power) < 100, 1000));
            Assert.True(Host.WaitFor(() => Host.Pin(Power) == 0, 8000));
            Assert.True(Host.WaitFor(() => Host.Pin(Power) > 0, 1000));
        }

        [Fact]
        public void ClicksSwitchTheTogglePinAndTheWheelDimsWithinItsRange()
        {
            SetPower(true);
            Click(WF.MouseButtons.Left);
            Assert.Equal(100, Host.Pin(Toggle));
            Click(WF.MouseButtons.Right);
            Assert.Equal(0, Host.Pin(Toggle));
            Scroll(-3);
            // Three notches down, from wherever the dimmer stood, must leave it at 0 and not
            // below.
            Assert.Equal(0, Host.Pin(Dimmer));
            Scroll(3);
            Assert.Equal(15, Host.Pin(Dimmer));
            Scroll(30);
            Scroll(-1);
            // Worked: 15 plus 30 notches of 5 would be 165, which is held at 100, and one notch
            // down gives 95.
            Assert.Equal(95, Host.Pin(Dimmer));
        }

        [Fact]
        public void ALeftDoubleClickSwitchesFullScreen()
        {
            var left = new MouseDoubleClickEventArgs(new WF.MouseEventArgs(WF.MouseButtons.Left, 2, 10, 10, 0));
            Fire("DoubleClick", left);
            Assert.True(Host.Ui(() => Parent.Fullscreen && Host.Form.FormBorderStyle == WF.FormBorderStyle.None));
            Fire("DoubleClick", left);
            Assert.False(Host.Ui(() => Parent.Fullscreen));
        }

        [Fact]
        public void BackgroundPicturesAreDrawnUnderALightCoat()
        {
            Assert.Contains("1 background image(s) added.", Host.Log);
            using (Bitmap shown = Paint())
            {
                // Blue under a tenth of white.
                Color c = shown.GetPixel(100, 100);
                // A tenth of white over pure blue gives red near 25 (255 × 0.1) and blue at 255,
                // hence these ranges.
                Assert.InRange(c.B, 240, 255);
                Assert.InRange(c.R, 15, 40);
            }
        }

        [Fact]
        public void KeysDownAndUpAreLoggedAsDebugLines()
        {
            Fire("KeyDown", new KeyEventArgs(new WF.KeyEventArgs(WF.Keys.H)), typeof(Keyboard));
            Fire("KeyUp", new KeyEventArgs(new WF.KeyEventArgs(WF.Keys.H)), typeof(Keyboard));
            Assert.Contains("[DEBUG] [Add-on] DemoPlugin.Demo.OnKeyDown: Key H is pushed!", Host.Log);
            Assert.Contains("[DEBUG] [Add-on] DemoPlugin.Demo.OnKeyUp: Key H is released!", Host.Log);
        }

        /// <summary>
        /// Whether any pixel of the area fits.
        /// </summary>
        internal static bool Region(Bitmap bitmap, int x, int y, int width, int height, System.Func<Color, bool> fits)
        {
            // Returns at the first fitting pixel, scanning column by column; a zero width or
            // height gives false. The area must lie inside the bitmap, since GetPixel throws
            // outside it.
            for (int i = x; i < x + width; i++)
                for (int j = y; j < y + height; j++)
                    if (fits(bitmap.GetPixel(i, j)))
                        return true;
            return false;
        }
    }
}
