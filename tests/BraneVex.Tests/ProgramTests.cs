using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using Xunit;

namespace BraneVex.Tests
{
    /// <summary>
    /// Runs the program through its own Main, beside which it finds settings.ini and writes
    /// bridatix.log, against the push stand-in from stubs/.
    /// </summary>
    public class ProgramTests
    {
        private const string Web = "web=KEY1\nweb.enc=ENC1\nweb.monitor_id=1\n";
        private static readonly string Folder = AppContext.BaseDirectory;

        /// <summary>
        /// Returns each push the server printed as id, API key, enc key and body, and the log.
        /// A null settings text leaves no settings.ini; path is put after the server's address.
        /// </summary>
        private static (List<string[]> Pushes, string Log) Run(string? settings, string services = "", string path = "")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            File.Delete(Folder + "bridatix.log");
            File.Delete(Folder + "settings.ini");
            if (settings != null)
            {
                File.WriteAllText(Folder + "settings.ini", $"server=http://127.0.0.1:{port}{path}\n" + settings);
            }
            Environment.SetEnvironmentVariable("SERVICES", services);

            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Folder + "PushServer.dll");
            start.ArgumentList.Add($"http://127.0.0.1:{port}/");
            using Process server = Process.Start(start)!;
            try
            {
                // The first line is "Listening on ...", so reading it blocks until the server
                // accepts requests.
                server.StandardOutput.ReadLine();
                // Main runs in this process, so it sees the SERVICES value set above.
                Assembly.Load("BraneVex").EntryPoint!.Invoke(null, new object[] { Array.Empty<string>() });
            }
            finally
            {
                server.Kill();
            }
            // Splitting into at most 5 parts keeps a body with spaces whole, and [1..] drops
            // "push": "push 2 KEY2 ENC2 {...}" gives ["2","KEY2","ENC2","{...}"].
            var pushes = server.StandardOutput.ReadToEnd().Split('\n')
                .Where(line => line.StartsWith("push ")).Select(line => line.Split(' ', 5)[1..]).ToList();
            string log = File.Exists(Folder + "bridatix.log") ? File.ReadAllText(Folder + "bridatix.log") : "";
            return (pushes, log);
        }

        private static JsonElement Body(string[] push) => JsonDocument.Parse(push[3]).RootElement;

        [Fact]
        public void RunningServiceIsPostedWithItsMetrics()
        {
            using Process busy = Process.Start("sh", "-c \"exec yes > /dev/null\"");
            try
            {
                var (pushes, log) = Run("app=KEY2\napp.enc=ENC2\napp.monitor_id=2\napp.service=yes\n", "sshd,yes");

                string[] push = Assert.Single(pushes);
                Assert.Equal(new[] { "2", "KEY2", "ENC2" }, push[..3]);
                JsonElement body = Body(push);
                Assert.Equal("up", body.GetProperty("status").GetString());
                Assert.Equal("2", body.GetProperty("msg").GetString());
                JsonElement payload = body.GetProperty("payload");
                Assert.Equal("yes", payload.GetProperty("service").GetString());
                Assert.True(payload.GetProperty("memory_usage").GetInt64() > 0);
                Assert.True(payload.GetProperty("cpu_usage").GetDouble() > 0);
                Assert.True(payload.GetProperty("disk_total_space").GetInt64() > 0);
                Assert.Contains("Data posted to Uptime for monitorid 2", log);
            }
            finally
            {
                busy.Kill();
            }
        }

        [Fact]
        public void ServiceNotInstalledIsLoggedAndPostedAsUnknown()
        {
            // "nosuch" is not in the SERVICES list "yes".
            var (pushes, log) = Run(Web + "web.service=nosuch\n", "yes");

            Assert.Contains("Service nosuch does not exist", log);
            Assert.Equal("unknown service", Body(Assert.Single(pushes)).GetProperty("status").GetString());
        }

        [Fact]
        public void SectionWithoutServiceIsPostedUp()
        {
            var (pushes, _) = Run(Web);

            Assert.Equal("up", Body(Assert.Single(pushes)).GetProperty("status").GetString());
        }

        [Fact]
        public void ValueSplitsAtItsFirstEquals()
        {
            // The "==" inside the value must stay part of the enc key.
            var (pushes, _) = Run("web=KEY1\nweb.enc=ENC1==\nweb.monitor_id=1\n");

            Assert.Equal("ENC1==", Assert.Single(pushes)[2]);
        }

        [Fact]
        public void FailedPostIsLoggedWithItsStatusCode()
        {
            var (pushes, log) = Run(Web, path: "/wrong");

            Assert.Empty(pushes);
            Assert.Contains("Failed to post data for monitorid 1. Status code: NotFound", log);
        }

        [Fact]
        public void NoSettingsFilePostsNothing()
        {
            var (pushes, _) = Run(null);

            Assert.Empty(pushes);
        }
    }
}
