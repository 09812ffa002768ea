using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DalroTo.PowerShell.Tests
{
    /// <summary>
    /// Starts stubs/webhost/start.sh (002 at /CCREST) on free ports and its own run folder, stops it
    /// after the tests, and runs PowerShell 7 (the repository's dotnet tool) with the module imported.
    /// </summary>
    public sealed class WebHostFixture : IDisposable
    {
        private readonly Dictionary<string, string> environment;
        private readonly string root;

        public WebHostFixture()
        {
            root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "CCS.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            var port = FreePort();
            environment = new Dictionary<string, string>
            {
                ["WEBHOST_PORT"] = port.ToString(),
                ["WEBHOST_FCGI_PORT"] = FreePort().ToString(),
                ["WEBHOST_RUN_DIR"] = Path.Combine(Path.GetTempPath(), "dalroto-ps-tests-" + port)
            };
            var started = Run("bash", "stubs/webhost/start.sh start");
            Assert.True(started.ExitCode == 0, started.Output);
            Url = $"http://127.0.0.1:{port}/";
        }

        public string Url { get; }

        /// <summary>
        /// Runs the commands in one pwsh process after importing the module; stdout and stderr together.
        /// </summary>
        public string Pwsh(string commands)
        {
            var module = Path.Combine(root, "009_DalroToPowerShell", "src", "bin", "Debug", "DalroTo.PowerShell.dll");
            var script = $"$PSStyle.OutputRendering = 'PlainText'; Import-Module '{module}'; $c = New-Object PSCredential('DALROTO\\admin', (ConvertTo-SecureString 'secret' -AsPlainText -Force)); {commands}";
            return Run("dotnet", "pwsh -NoProfile -NonInteractive -Command \"" + script.Replace("\"", "\\\"") + "\"").Output;
        }

        public void Dispose()
        {
            Run("bash", "stubs/webhost/start.sh stop");
        }

        private (int ExitCode, string Output) Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = root };
            foreach (var variable in environment)
            {
                info.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output.Result + errors);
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
    }
}
