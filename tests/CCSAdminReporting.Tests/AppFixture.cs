using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Castle.Windsor;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services;
using Xunit;

namespace CCSAdminReporting.Tests
{
    /// <summary>
    /// The app's container as its Global builds it, over the settings the start script puts in
    /// place (copied from 002's App_Data when missing) and a fresh AD LDS stand-in
    /// (stubs/adlds/start.sh), which the repository is pointed at; stops the stand-in afterwards.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private readonly string runDir = Path.Combine(Path.GetTempPath(), "adlds-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string root;

        public AppFixture()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); root == null; dir = dir.Parent)
            {
                var candidate = (dir ?? throw new InvalidOperationException("stubs/adlds not found")).FullName;
                root = File.Exists(Path.Combine(candidate, "stubs", "adlds", "start.sh")) ? candidate : null;
            }

            var settings = Path.Combine(ConfigurationService.GetDefaultSettingsPathEx(), "MainConfiguration.xml");
            if (!File.Exists(settings))
            {
                File.Copy(Path.Combine(root, "002_CCSREST", "src", "App_Data", "MainConfiguration.xml"), settings);
            }

            var output = Run("start.sh");
            var port = uint.Parse(output.Split('\n').First(line => line.StartsWith("ADLDS_PORT=")).Substring("ADLDS_PORT=".Length).Trim());

            Container = new Global().Container;
            var repository = Container.Resolve<IRepository>();
            repository.Protocol = "LDAP";
            repository.ServerName = "127.0.0.1";
            repository.ServerPort = port;
            repository.PartitionName = "DC=dalroto,DC=local";
        }

        public IWindsorContainer Container { get; }

        public void Dispose()
        {
            Run("stop.sh", runDir);
        }

        private string Run(string script, string argument = "")
        {
            var start = new ProcessStartInfo("/bin/sh", $"\"{Path.Combine(root, "stubs", "adlds", script)}\" {argument}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["ADLDS_RUN_DIR"] = runDir;
            start.EnvironmentVariables["ADLDS_PORT"] = "";
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, $"{script} failed");
                return output;
            }
        }
    }
}
