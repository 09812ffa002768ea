/*
 * Runs the launcher executable under Mono in a throwaway folder where explorer.exe and
 * WindowsPowerShell\v1.0\powershell.exe are shell scripts. The test then reads which of them ran
 * and with what arguments. Each script writes its arguments to a file named after itself with
 * .called added, so a missing file means that program was never started.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DalroTo.WebLauncher.Tests
{
    /// <summary>
    /// Runs the launcher as Windows would for a tplaunch: URL, in a working folder laid out like
    /// Windows' (see stubs/windows-shell/tplaunch.sh), with explorer.exe and powershell.exe
    /// replaced by scripts that record their arguments.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, since xUnit builds one instance per test. Dispose
        /// removes the folder with all its recordings.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "tplaunch-" + Guid.NewGuid().ToString("N"));

        public LauncherTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "WindowsPowerShell", "v1.0"));
            WriteRecorder("explorer.exe");
            WriteRecorder(Path.Combine("WindowsPowerShell", "v1.0", "powershell.exe"));
        }

        public void Dispose() => Directory.Delete(folder, true);

        private void WriteRecorder(string name)
        {
            var path = Path.Combine(folder, name);
            // $0 is the script's own path, so the recording lands beside it. The loop puts each
            // argument on its own line, which keeps arguments that contain spaces whole.
            File.WriteAllText(path, "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > \"$0.called\"\n");
            // The script must be executable for the launcher to start it. WaitForExit keeps any
            // launch from happening before chmod is done.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
        }

        private void Launch(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalroTo.WebLauncher.exe");
            // The arguments are joined with spaces, so an empty string passes no argument at all.
            var info = new ProcessStartInfo("mono", $"\"{exe}\" {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                WorkingDirectory = folder
            };
            // The folder comes first on PATH, so explorer.exe resolves to the recording script.
            info.EnvironmentVariables["PATH"] = folder + ":" + Environment.GetEnvironmentVariable("PATH");
            // Mono then maps backslashes and letter case in paths, so Windows-style paths find the
            // scripts.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                // Every case must exit with 0, whether the target is known or not.
                Assert.Equal(0, process.ExitCode);
            }
            // powershell.exe is started without waiting for it.
            System.Threading.Thread.Sleep(500);
        }

        private string[] Called(string name)
        {
            var path = Path.Combine(folder, name + ".called");
            // null means the script never ran.
            return File.Exists(path) ? File.ReadAllLines(path) : null;
        }

        [Fact]
        public void TpLicMmcHandsTheConsoleFileToExplorerInAnyCase()
        {
            Launch("tplaunch:TpLicMmc");

            var args = Called("explorer.exe");
            Assert.NotNull(args);
            Assert.EndsWith("LicenseManager.msc", Assert.Single(args));
            Assert.Null(Called(Path.Combine("WindowsPowerShell", "v1.0", "powershell.exe")));
        }

        [Fact]
        public void PowerShellRunsTheConsoleScriptWithoutExiting()
        {
            Launch("tplaunch:powershell");

            var args = Called(Path.Combine("WindowsPowerShell", "v1.0", "powershell.exe"));
            Assert.Equal(new[] { "-NoExit", "–ExecutionPolicy", "Bypass", "-File", "DalroTo\\TPPowershellConsole.ps1" }, args);
            Assert.Null(Called("explorer.exe"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("tplaunch")]
        [InlineData("other:powershell")]
        [InlineData("tplaunch:notepad")]
        public void NoArgumentOrAnUnknownTargetStartsNothing(string arg)
        {
            Launch(arg);

            Assert.Null(Called("explorer.exe"));
            Assert.Null(Called(Path.Combine("WindowsPowerShell", "v1.0", "powershell.exe")));
        }
    }
}
