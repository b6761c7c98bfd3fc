/*
 * Checks, against a server started for the test, that closing the host's window runs every
 * add-on's Close, drops the server connection and saves the CrawlerClient settings again.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs test classes in the same collection one after another, never in parallel.
    /// </summary>
    [Collection("Closing")]
    public class ClosingTests
    {
        [Fact]
        public void ClosingTheWindowClosesEveryAddOnAndSavesTheSettings()
        {
            Assert.NotNull(Host.Form);
            int connections = ConnectorTests.Connections;
            var output = new StringBuilder();
            using (var server = ConnectorTests.Server(output))
            {
                try
                {
                    // Waits until the count passes the value recorded before the server started,
                    // meaning the client has connected to this server.
                    Assert.True(Host.WaitFor(() => ConnectorTests.Connections > connections, 10000));
                    // Deleting the file first means its existence afterwards shows that closing
                    // wrote it.
                    File.Delete("config/CrawlerClient.cfg");
                    Host.Ui(() => Host.Form.Close());
                    Assert.Contains("DemoPlugin.Demo.Close: Im closing now, I count as many as ", Host.Log);
                    Assert.Contains("[DEBUG] [Add-on] CrawlerClient.Crawler.Close: ", Host.Log);
                    Assert.True(Host.WaitFor(() => output.ToString().Contains("Client gone")));
                    Assert.True(File.Exists("config/CrawlerClient.cfg"));
                }
                finally
                {
                    server.Kill();
                }
            }
        }
    }
}
