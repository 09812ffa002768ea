using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace CCSAdminFramework.Tests
{
    /// <summary>
    /// Starts the web host (stubs/webhost/start.sh) on free ports with its own run folder, and
    /// stops it afterwards. The tests talk to /fw over HTTP, without following redirects.
    /// </summary>
    public sealed class WebHostFixture : IDisposable
    {
        public static readonly string Root = FindRoot();

        private readonly string runDir = Path.Combine(Path.GetTempPath(), "fw-tests-" + Guid.NewGuid().ToString("N"));

        public WebHostFixture()
        {
            var port = FreePort();
            RunScript("start", port, FreePort());
            BaseUrl = $"http://127.0.0.1:{port}/fw/";
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
            {
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        public string BaseUrl { get; }

        public HttpClient Client { get; }

        public void Dispose()
        {
            Client.Dispose();
            RunScript("stop", 0, 0);
            Directory.Delete(runDir, true);
        }

        private void RunScript(string command, int port, int fcgiPort)
        {
            var info = new ProcessStartInfo(Path.Combine(Root, "stubs", "webhost", "start.sh"), command)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["WEBHOST_RUN_DIR"] = runDir;
            if (port != 0)
            {
                info.EnvironmentVariables["WEBHOST_PORT"] = port.ToString();
                info.EnvironmentVariables["WEBHOST_FCGI_PORT"] = fcgiPort.ToString();
            }

            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"start.sh {command} failed: {output.Result}{error}");
                }
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "CCS.sln")))
            {
                dir = dir.Parent;
            }

            return dir.FullName;
        }
    }
}
