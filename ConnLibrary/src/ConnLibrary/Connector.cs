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
				// InputData is read as pin:value pairs joined by ';'. Pairs that are not exactly
				// two integers are skipped, and a repeated pin keeps its last value.
				string[] r = ConnectionHandler.InputData.Split(';');

				Dictionary<int, int> rPins = new Dictionary<int, int>();
				foreach (string p in r)
				{
					string[] pp = p.Split(':');
					int ppp;
					int ppv;
					if (pp.Length == 2 && int.TryParse(pp[0], out ppp) && int.TryParse(pp[1], out ppv))
					{
						rPins[ppp] = ppv;

					}
				}

				string data = "";
				for (int i = 0; i < Raspberry.Pins.Count; i++)
				{
					IOPin pin = Raspberry.Pins.GetPinByIndex(i);
					// Output pins change only when this tick's data names them; otherwise they
					// keep their value.
					if (pin.Type == IOType.In)
					{
						// server in -> client out
						data += PinToData(Raspberry.Pins.GetPinByIndex(i));
					}
					else
						if (pin.Type == IOType.Out)
					{
						// we got new data
						if (rPins.ContainsKey((int)pin.Pin))
						{
							pin.Value = rPins[(int)pin.Pin];
						}
					}
				}

				// Drops the trailing ';', e.g. "3:1;5:0;" becomes "3:1;5:0". With no input pins,
				// Data keeps its previous value.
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
		private static Stopwatch t = new Stopwatch();
		private static FontFamily ff = new FontFamily("Courier New");
		private static Font f = new Font(ff, 12, FontStyle.Regular, GraphicsUnit.Pixel);

		private static void OnPaint(Graphics g)
		{
			if (!t.IsRunning)
			{
				t.Start();
			}

			if (!ConnectionHandler.IsConnected)
			{
				string s = (ConnectionHandler.IsRunning ? "Searching a server" : "");
				// The dots cycle every 800 ms, adding one dot at 200, 400 and 600 ms.
				if (t.ElapsedMilliseconds > 800)
				{
					t.Restart();
				}
				else
				if (t.ElapsedMilliseconds > 600)
				{
					s += (ConnectionHandler.IsRunning ? " ..." : "");
				}
				else
				if (t.ElapsedMilliseconds > 400)
				{
					s += (ConnectionHandler.IsRunning ? " .." : "");
				}
				else
				if (t.ElapsedMilliseconds > 200)
				{
					s += (ConnectionHandler.IsRunning ? " ." : "");
				}
				g.DrawString(s, f, Brushes.Black, new Point(0,0));
			}
			else
			if (ConnectionHandler.IsConnected && t.ElapsedMilliseconds < 5000)
			{
				g.DrawString(ConnectionHandler.IsConnected ? "Connected to " + ConnectionHandler.ServerInfo.Name : "", f, Brushes.Black, new Point(0, 0));
			}
			else t.Stop();
		}
		#endregion
	}
}
