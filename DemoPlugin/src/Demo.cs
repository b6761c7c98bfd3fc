/*
 * Demo plugin that drives three output pins from mouse and keyboard input and paints their state
 * over a rotating background. Load wires the handlers to the host's plugin, mouse and keyboard
 * events. OnInit then sets up the pins, resources, BackgroundImage and window title. Space toggles
 * a main power flag. While it is on, ticks ramp the power pin up and down, clicks switch the
 * toggle pin and the wheel dims the dimmer pin. Turning it off forces every pin off. Each paint
 * shows the pin values as red, orange and green circles, plus the mouse position.
 */
using System;
using System.Drawing;
using BriteLio.Plugins;
using BriteLio.Raspberry;
using DemoPlugin;

namespace DemoPlugin
{
  public class Demo : IPlugin
  {
    private static GPIOPin pin1 = GPIOPin.GPIO_4;
    private static GPIOPin pin2 = GPIOPin.GPIO_17;
    private static GPIOPin pin3 = GPIOPin.GPIO_18;

    IOPin togglePin = new IOPin(pin1, IOType.Out);
    IOPin dimmerPin = new IOPin(pin2, IOType.Out);
    IOPin powerPin = new IOPin(pin3, IOType.Out);

    /// <summary>
    /// Counts OnTick calls and is reported only by Close.
    /// </summary>
    int ticks = 0;
    Bitmap logo;
    Point mouse;
    static FontFamily fontFamily = new FontFamily("Arial");
    Font font = new Font(fontFamily, 14, FontStyle.Regular, GraphicsUnit.Pixel);

    bool mainPower = false;
    /// <summary>
    /// Ramp direction for the power pin: false while rising toward 1, true while falling toward 0.
    /// </summary>
    bool pwrLed = false;

    public void Load()
    {
      Plugin.Init += new Plugin.PluginInitEventHandler(OnInit);
      Plugin.Tick += new Plugin.PluginTickEventHandler(OnTick);
      Plugin.Paint += new Plugin.PluginPaintEventHandler(OnPaint);
      Mouse.Click += new Mouse.MouseClickEventHandler(OnClick);
      Mouse.DoubleClick += new Mouse.MouseDoubleClickEventHandler(OnDoubleClick);
      Mouse.Move += new Mouse.MouseMoveEventHandler(OnMouseMove);
      Mouse.Wheel += new Mouse.MouseScrollEventHandler(OnMouseScroll);
      Keyboard.KeyDown += new Keyboard.KeyDownEventHandler(OnKeyDown);
      Keyboard.KeyUp += new Keyboard.KeyUpEventHandler(OnKeyUp);
      Keyboard.KeyPress += new Keyboard.KeyPressEventHandler(OnKeyPress);
    }

    public void Close()
    {
      Logger.Info("Im closing now, I count as many as " + ticks + " ticks!");
    }



    private void OnInit()
    {
      // Init LIZNET IO Pins
      togglePin.Init();
      dimmerPin.Init();
      powerPin.Init();

      // Load resources
      logo = Properties.Resources.liznet_logo;

      // Init BackgroundImage Service
      BackgroundImage.Init();

      // Change Parent Settings
      Parent.Title = "Demo Plugin";
      Parent.Icon = Properties.Resources.liznet_icon;

      Logger.Info("Succesfully initialized!");
    }

    private void OnTick()
    {
      ticks++;

      if (mainPower)
      {
        // Each tick moves the power pin by 0.01, so a sweep from 0 to 1 takes about 100 ticks.
        // pwrLed flips only when Value reads exactly 1 or exactly 0.
        if (powerPin.Value < 1 && !pwrLed)
          powerPin.Value += 0.01;
        else if (powerPin.Value > 0 && pwrLed)
          powerPin.Value -= 0.01;

        if (powerPin.Value == 1)
          pwrLed = true;
        else if (powerPin.Value == 0)
          pwrLed = false;
      }
    }

    private void OnPaint(Graphics g)
    {
      // Draw Background Image
      BackgroundImage.Draw(g);

      // Mouse position text
      string txt = "( " + mouse.X + ", " + mouse.Y + " )";
      // Measured first so the text can be centred along the bottom edge at the end of the paint.
      SizeF size = g.MeasureString(txt, font);

      // LIZ.NET Logo
      g.DrawImage(logo, g.VisibleClipBounds.Width - 50, 0, 50, 50);

      // POWER pin
      using (var pen = new Pen(Brushes.Red, 2)) g.DrawEllipse(pen, new RectangleF(g.VisibleClipBounds.Width / 2 - 40, g.VisibleClipBounds.Height / 2 - 10, 20, 20));
      // Fill alpha is the pin value scaled to 0–255: for example, 0.5 gives 127.5, which rounds to
      // 128. Color.FromArgb accepts only 0–255, so this relies on Value staying between 0 and 1.
      using (var brush = new SolidBrush(Color.FromArgb((int)Math.Round(255 * powerPin.Value), Color.Red))) g.FillEllipse(brush, new RectangleF(g.VisibleClipBounds.Width / 2 - 40, g.VisibleClipBounds.Height / 2 - 10, 20, 20));

      // DIMMER pin
      using (var pen = new Pen(Brushes.Orange, 2)) g.DrawEllipse(pen, new RectangleF(g.VisibleClipBounds.Width / 2 - 10, g.VisibleClipBounds.Height / 2 - 10, 20, 20));
      using (var brush = new SolidBrush(Color.FromArgb((int)Math.Round(255 * dimmerPin.Value), Color.Orange))) g.FillEllipse(brush, new RectangleF(g.VisibleClipBounds.Width / 2 - 10, g.VisibleClipBounds.Height / 2 - 10, 20, 20));

      // TOGGLE pin(2)
      using (var pen = new Pen(Brushes.Green, 2)) g.DrawEllipse(pen, new RectangleF(g.VisibleClipBounds.Width / 2 + 20, g.VisibleClipBounds.Height / 2 - 10, 20, 20));
      using (var brush = new SolidBrush(Color.FromArgb((int)Math.Round(255 * togglePin.Value), Color.Green))) g.FillEllipse(brush, new RectangleF(g.VisibleClipBounds.Width / 2 + 20, g.VisibleClipBounds.Height / 2 - 10, 20, 20));

      // Draw Mouse position
      g.DrawString(txt, font, Brushes.Black, new PointF(g.VisibleClipBounds.Width / 2 - size.Width / 2, g.VisibleClipBounds.Height - size.Height));
    }

    private void OnClick(MouseClickEventArgs e)
    {
      if (mainPower)
      {
        // Left switches the toggle pin on and right switches it off. Other buttons change nothing
        // but still log.
        if (e.Button == MouseButton.Left)
          togglePin.On();
        else if (e.Button == MouseButton.Right)
          togglePin.Off();

        // Debug
        Logger.Debug("Changed " + pin1.ToString() + " value to " + (togglePin.Value == 0 ? "OFF" : "ON"));
      }
    }

    private void OnDoubleClick(MouseDoubleClickEventArgs e)
    {
      if (e.Button == MouseButton.Left)
        Parent.Fullscreen = !Parent.Fullscreen;
    }

    private void OnMouseMove(MouseMoveEventArgs e)
    {
      mouse = e.Location;
    }

    private void OnMouseScroll(MouseScrollEventArgs e)
    {
      if (mainPower)
      {
        // Each wheel event moves the dimmer by 0.05: down for a negative delta, and up otherwise,
        // including zero.
        if (e.Delta < 0)
          dimmerPin.Value -= 0.05;
        else
          dimmerPin.Value += 0.05;
      }
    }

    private void OnKeyDown(KeyEventArgs e)
    {
      // Debug
      Logger.Debug("Key " + e.KeyCode.ToString() + " is pushed!");
    }

    private void OnKeyUp(KeyEventArgs e)
    {
      // Debug
      Logger.Debug("Key " + e.KeyCode.ToString() + " is released!");
    }

    private void OnKeyPress(KeyPressEventArgs e)
    {
      // Any key other than Space leaves the flag unchanged, but while power is off it still
      // reapplies Off to all three pins.
      if (e.KeyCode == Key.Space)
        mainPower = !mainPower;

      if (!mainPower)
      {
        powerPin.Off();
        dimmerPin.Off();
        togglePin.Off();
      }
    }
  }
}
