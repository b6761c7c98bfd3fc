using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using BriteLio.Plugins;
using Newtonsoft.Json;

namespace ConnLibrary
{
	/// <summary>
	/// The client side of the server's line protocol over TCP (UTF-8, one '\n' per line): the
	/// server greets with a JSON object, then each line it sends is the input data; Data goes to
	/// the server right after connecting and whenever it changes.
	/// </summary>
	public static class ConnectionHandler
	{
		private static Thread thread;
		private static TcpClient client;

		public static bool IsRunning { get; private set; }

		public static bool IsConnected { get; private set; }

		public static string InputData { get; private set; } = "";

		public static string Data { get; set; }

		public static ServerInfo ServerInfo { get; private set; }

		/// <summary>
		/// Starts the background connection to the configured host at the given port, waiting
		/// timeout ms between tries.
		/// </summary>
		public static void Init(int port, int timeout)
		{
			ConfigManager.Init<ConnectionSettings>();
			IsRunning = true;
			thread = new Thread(() => Run(port, timeout)) { IsBackground = true };
			thread.Start();
		}

		public static void Close()
		{
			IsRunning = false;
			TcpClient c = client;
			if (c != null)
				c.Close();
			if (thread != null)
				thread.Join(2000);
		}

		private static void Run(int port, int timeout)
		{
			while (IsRunning)
			{
				try
				{
					using (TcpClient c = new TcpClient(ConfigManager.Get<ConnectionSettings>().Host, port))
					{
						client = c;
						Talk(c);
					}
				}
				catch (Exception) { }
				if (IsConnected)
					Logger.Warn("Connection lost");
				IsConnected = false;
				client = null;
				if (IsRunning)
					Thread.Sleep(timeout);
			}
		}

		private static void Talk(TcpClient c)
		{
			var encoding = new UTF8Encoding(false);
			var reader = new StreamReader(c.GetStream(), encoding);
			var writer = new StreamWriter(c.GetStream(), encoding) { AutoFlush = true, NewLine = "\n" };

			string greeting = reader.ReadLine();
			if (greeting == null)
				return;
			ServerInfo = JsonConvert.DeserializeObject<ServerInfo>(greeting);
			IsConnected = true;
			Logger.Info("Connected to " + ServerInfo.Name);

			var listener = new Thread(() =>
			{
				try
				{
					string line;
					while ((line = reader.ReadLine()) != null)
						InputData = line;
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
			}) { IsBackground = true };
			listener.Start();

			string sent = null;
			while (IsRunning && listener.IsAlive)
			{
				string data = Data;
				if (data != null && data != sent)
				{
					writer.WriteLine(data);
					sent = data;
				}
				Thread.Sleep(20);
			}
		}
	}

	/// <summary>
	/// The server's greeting.
	/// </summary>
	public class ServerInfo
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// ConnLibrary's own settings (config/ConnLibrary.cfg): the server's host.
	/// </summary>
	[DataContract]
	public class ConnectionSettings
	{
		public ConnectionSettings()
		{
			Host = "localhost";
		}

		[DataMember]
		public string Host { get; set; }
	}
}
