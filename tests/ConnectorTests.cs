/*
 * Checks the ConnLibrary add-on inside the shared host against a separate server process started
 * from the build. It covers what the add-on paints before and after connecting, the pin levels it
 * reports to the server and those it sets from it, and its reconnecting once the server is killed.
 * Connections counts the connect lines in the host's log, so each step compares it against a count
 * taken beforehand.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using BriteLio.Plugins;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ConnLibrary as the host loaded it, with the server's stand-in on port 1348.
    /// </summary>
    public class ConnectorTests
    {
        public ConnectorTests()
        {
            // Reading Host.Form runs Host's static constructor, so the shared host is up before
            // any test of this class runs.
            Assert.NotNull(Host.Form);
        }

        public static Process Server(StringBuilder output)
        {
            return Host.Run(Host.Repo, Path.Combine("out", "stubs", "ConnServer.exe"), "TestServer 1348", output);
        }

        /// <summary>
        /// Counts occurrences by how much the log shrinks when they are removed: a log holding the
        /// 23-character line twice loses 46 characters, which gives 2.
        /// </summary>
        public static int Connections => (Host.Log.Length - Host.Log.Replace("Connected to TestServer", "").Length) / "Connected to TestServer".Length;

        /// <summary>
        /// Whether ConnLibrary painted text at the top left.
        /// </summary>
        private static bool Written()
        {
            using (var shown = new Bitmap(300, 50))
            {
                using (Graphics g = Graphics.FromImage(shown))
                    Host.Fire(typeof(Plugin), "Paint", "ConnLibrary", g);
                // A new bitmap starts fully transparent, so any pixel with alpha above 0 in the
                // 120 × 14 corner was drawn by the handler.
                return DemoTests.Region(shown, 0, 0, 120, 14, c => c.A > 0);
            }
        }

        [Fact]
        public void WithoutAServerTheSearchIsPaintedAndWithOneThePinsAreMirrored()
        {
            Assert.True(Written());
            int connections = Connections;
            var output = new StringBuilder();
            var server = Server(output);
            try
            {
                Assert.True(Host.WaitFor(() => Connections > connections, 10000));
                Assert.True(Written());
                Assert.True(Host.WaitFor(() => output.ToString().Contains("37:0")));

                Host.SetPin(37, 1);
                Assert.True(Host.WaitFor(() => output.ToString().Contains("37:1")));
                // Besides 40 and 7, the line carries malformed entries and a level for pin 37; the
                // test expects only 40 and 7 to change, with 1 reading back as 100.
                server.StandardInput.WriteLine("40:1;7:1;x:9;5;37:0;29");
                Assert.True(Host.WaitFor(() => Host.Pin(40) == 100 && Host.Pin(7) == 100));
                // In pins named by the server are left alone.
                Assert.Equal(1, Host.Pin(37));
                server.StandardInput.WriteLine("40:0;7:0");
                Assert.True(Host.WaitFor(() => Host.Pin(40) == 0 && Host.Pin(7) == 0));
                Host.SetPin(37, 0);

                server.Kill();
                Assert.True(Host.WaitFor(() => Host.Log.Contains("Connection lost")));
                server = Server(output);
                // A second connect line past the first shows that the add-on connected again after
                // the loss.
                Assert.True(Host.WaitFor(() => Connections > connections + 1, 10000));
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
