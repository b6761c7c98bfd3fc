// Stand-in for the server that commands this machine from elsewhere (ConnLibrary's peer), which is
// not rebuilt: it listens on 127.0.0.1 at the port given (1348 by default), greets each client
// with {"Name":"<name>"}, sends every line typed on its standard input to the client as it is,
// and prints every line the client sends.
//   mono ConnServer.exe <name> [port]
namespace ConnServer
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json;

    public static class Program
    {
        private static StreamWriter client;

        public static void Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "ConnServer";
            int port = args.Length > 1 ? int.Parse(args[1]) : 1348;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + port);

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    StreamWriter writer = client;
                    try
                    {
                        if (writer != null)
                            writer.WriteLine(line);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Not sent: " + ex.Message);
                    }
                }
            }) { IsBackground = true }.Start();

            var encoding = new UTF8Encoding(false);
            while (true)
            {
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    Console.WriteLine("Client connected");
                    var writer = new StreamWriter(c.GetStream(), encoding) { AutoFlush = true, NewLine = "\n" };
                    writer.WriteLine(JsonConvert.SerializeObject(new { Name = name }));
                    client = writer;
                    try
                    {
                        var reader = new StreamReader(c.GetStream(), encoding);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            Console.WriteLine(line);
                    }
                    catch (IOException) { }
                    client = null;
                    Console.WriteLine("Client gone");
                }
            }
        }
    }
}
