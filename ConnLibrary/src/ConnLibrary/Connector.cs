/*
 * Links the plugin's pins to a remote side through ConnectionHandler. Load subscribes to the
 * plugin's init, tick and paint events. Init starts the handler. While the handler runs and is
 * connected, each tick applies received values to output pins and publishes the values of input
 * pins. Paint draws a status line, and Close shuts the handler down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using BriteLio.Extensions;
using BriteLio.Plugins;
using BriteLio.Raspberry;

namespace ConnLibrary
{
	public class Connector : IExtension
	{
		public void Load()
		{
			Plugin.Init += OnInit;
			Plugin.Tick += OnTick;
			Plugin.Paint += OnPaint;
		}

		public void Close()
		{
			ConnectionHandler.Close();
		}

		#region initial

		private static IPAddress localAddr = IPAddress.Loopback;

		private static void OnInit()
		{
			Logger.Info("Initializing ...");
			ConnectionHandler.Init(1348, 1000);
		}
		#endregion

		#region process

		private static void OnTick()
		{
			if (ConnectionHandler.IsRunning && ConnectionHandler.IsConnected)
			{
				// Input is read as pin:value pairs split by ';', so "17:1;18:0" gives 17→1 and
				// 18→0; pairs that don't split into two integers are dropped, and a repeated pin
				// keeps its last value.
				string[] pairs = ConnectionHandler.InputData.Split(';');

				Dictionary<int, int> receivedPins = new Dictionary<int, int>();
				foreach (string pair in pairs)
				{
					string[] parts = pair.Split(':');
					int pinNumber;
					int value;
					if (parts.Length == 2 && int.TryParse(parts[0], out pinNumber) && int.TryParse(parts[1], out value))
					{
						receivedPins[pinNumber] = value;

					}
				}

				string data = "";
				for (int i = 0; i < Raspberry.Pins.Count; i++)
				{
					IOPin pin = Raspberry.Pins.GetPinByIndex(i);
					if (pin.Type == IOType.In)
					{
						// server in -> client out
						data += PinToData(pin);
					}
					else
						if (pin.Type == IOType.Out)
					{
						// we got new data
						if (receivedPins.ContainsKey((int)pin.Pin))
						{
							pin.Value = receivedPins[(int)pin.Pin];
						}
					}
				}

				// The trailing ';' is cut, so "4:1;5:0;" is sent as "4:1;5:0"; with no input pins,
				// Data keeps whatever it held before.
				if (data != "")
				{
					ConnectionHandler.Data = data.Substring(0, data.Length - 1);
				}
			}
		}

		private static string PinToData(IOPin p)
		{
			return (int)p.Pin + ":" + p.Value + ";";
		}

		#endregion

		#region paint
		private static Stopwatch stopwatch = new Stopwatch();
		private static FontFamily fontFamily = new FontFamily("Courier New");
		private static Font font = new Font(fontFamily, 12, FontStyle.Regular, GraphicsUnit.Pixel);

		private static void OnPaint(Graphics g)
		{
			// One stopwatch times both the dot animation and how long the connected banner stays.
			if (!stopwatch.IsRunning)
			{
				stopwatch.Start();
			}

			if (!ConnectionHandler.IsConnected)
			{
				string s = (ConnectionHandler.IsRunning ? "Searching a server" : "");
				// A dot is added every 200 ms, from none below 200 to three above 600; past 800
				// the cycle restarts and that frame shows no dots.
				if (stopwatch.ElapsedMilliseconds > 800)
				{
					stopwatch.Restart();
				}
				else
				if (stopwatch.ElapsedMilliseconds > 600)
				{
					s += (ConnectionHandler.IsRunning ? " ..." : "");
				}
				else
				if (stopwatch.ElapsedMilliseconds > 400)
				{
					s += (ConnectionHandler.IsRunning ? " .." : "");
				}
				else
				if (stopwatch.ElapsedMilliseconds > 200)
				{
					s += (ConnectionHandler.IsRunning ? " ." : "");
				}
				g.DrawString(s, font, Brushes.Black, new Point(0,0));
			}
			else
			if (ConnectionHandler.IsConnected && stopwatch.ElapsedMilliseconds < 5000)
			{
				g.DrawString(ConnectionHandler.IsConnected ? "Connected to " + ConnectionHandler.ServerInfo.Name : "", font, Brushes.Black, new Point(0, 0));
			}
			else stopwatch.Stop();
		}
		#endregion
	}
}
