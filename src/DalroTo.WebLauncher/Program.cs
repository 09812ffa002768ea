using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DalroTo.WebLauncher
{
    internal enum LaunchTargetType
    {
        Unknown = 0,
        TpLicMmc,
        PowerShell
    }

    /// <summary>
    /// Web Launcher application to launch MMC and Powershell.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            var targetType = GetLaunchTargetType(args);
            switch (targetType)
            {
                // Unknown requests end the program without starting anything and without any
                // message.
                case LaunchTargetType.Unknown:
                    break;
                case LaunchTargetType.TpLicMmc:
                    LaunchTpLicMmc();
                    break;
                case LaunchTargetType.PowerShell:
                    LaunchPowershell();
                    break;
                default:
                    // Only reached if a new enum member is added without a case here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Determines the launch target based on the first argument
        /// passed to the launcher
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <returns>Target type</returns>
        internal static LaunchTargetType GetLaunchTargetType(string[] args)
        {
            // Only the first argument is examined; a null or empty array gives Unknown.
            var firstArg = args.FirstOrDefault();
            if (firstArg == null)
            {
                return LaunchTargetType.Unknown;
            }

            // The prefix check is case-sensitive and culture-sensitive, while the target names
            // below are compared ordinal and case-insensitive.
            if (!firstArg.StartsWith("tplaunch"))
            {
                return LaunchTargetType.Unknown;
            }

            try
            {
            // Skips "tplaunch" plus one separator character, so "tplaunch:powershell" yields
            // "powershell". Input that is exactly "tplaunch" throws here, and the catch turns that
            // into Unknown.
            var targetName = firstArg.Substring("tplaunch".Length + 1);

            if (string.Compare(targetName, "tplicmmc", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return LaunchTargetType.TpLicMmc;
            }

            if (string.Compare(targetName, "powershell", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return LaunchTargetType.PowerShell;
            }

            return LaunchTargetType.Unknown;
            }
            catch (Exception)
            {
                return LaunchTargetType.Unknown;
            }
        }

        /// <summary>
        /// Launches the MSC file - of the License Server.
        /// </summary>
        private static void LaunchTpLicMmc()
        {
            var mscPath = GetMscPath();

            // Passing the .msc path to explorer.exe lets the file association open it in MMC. The
            // path is quoted, so a folder name with spaces reaches explorer.exe as one argument.
            StartProcess("explorer.exe", $"\"{mscPath}\"", false, false, out _);
        }

        /// <summary>
        /// Launches Powershell script
        /// </summary>
        private static void LaunchPowershell()
        {
            var powershellPath = GetPowershellPath();
            // The argument string is built by hand and the script path is quoted because the
            // common Program Files folder usually contains spaces.
            var args = $"-NoExit –ExecutionPolicy Bypass -File \"{GetPsScriptPath()}\"";

            // Shell execution is used here, so the console window opens and this call does not
            // wait for PowerShell to exit.
            Process.Start(powershellPath, args);
        }

        /// <summary>
        /// Returns the path to the PS Scrpt
        /// </summary>
        /// <returns>PS File path, otherwise empty string</returns>
        private static string GetPsScriptPath()
        {
            try
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                    "DalroTo\\TPPowershellConsole.ps1"); 
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Retrives the path of the MSC file of the License Server
        /// </summary>
        /// <returns>File path, if successful otherwiese empty string</returns>
        private static string GetMscPath()
        {
            try
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                    "DalroTo\\LicenseManager.msc");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the path of the powershell v1.0
        /// </summary>
        /// <returns>Path</returns>
        private static string GetPowershellPath()
        {
            try
            {
                return Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.System),
                    "WindowsPowerShell\\v1.0\\powershell.exe");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Starts a process.
        /// </summary>
        /// <param name="application">File name.</param>
        /// <param name="commandLine">Command line arguments.</param>
        /// <param name="silent">Don't open a window for process.</param>
        /// <param name="wait">Wait for process exit.</param>
        /// <param name="stdOutput">output of process</param>
        private static void StartProcess(string application, string commandLine, bool silent, bool wait, out string stdOutput)
        {
            Process process = new Process();

            stdOutput = string.Empty;

            try
            {
                process.StartInfo.FileName = application;
                process.StartInfo.Arguments = commandLine;
                process.StartInfo.ErrorDialog = true;
                // UseShellExecute must be false for RedirectStandardOutput to be allowed;
                // ErrorDialog has no effect in this mode.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;

                if (silent)
                {
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                process.Start();

                // ReadToEnd blocks until the child closes its standard output, so this returns
                // only after the process ends or releases the stream, even when wait is false.
                stdOutput = process.StandardOutput.ReadToEnd();

                if (wait)
                {
                    process.WaitForExit();
                }
            }
            finally
            {
                // Close releases the process handle without ending the child process, so the
                // launched program keeps running.
                process.Close();
                process.Dispose();
            }
        }
    }
}
