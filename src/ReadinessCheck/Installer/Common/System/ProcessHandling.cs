using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Installer.Common.System
{
    public class ProcessHandling
    {
        /// <summary>
        /// Process properties
        /// </summary>
        public Process Process { get; set; }
        /// <summary>
        /// Executable file path
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Executable file name
        /// </summary>
        public string Executable { get; set; }
        /// <summary>
        /// Arguments for process call
        /// </summary>
        public string Arguments { get; set; } = string.Empty;
        /// <summary>
        /// Parameter Verb for process start info.
        /// The shell command to be executed. The default on Windows systems is "open".
        /// </summary>
        public string Verb { get; set; } = string.Empty;
        /// <summary>
        /// Whether the executable should be called via shell
        /// </summary>
        public bool ShellExecute { get; set; }
        /// <summary>
        /// The window style that will be applied
        /// </summary>
        public ProcessWindowStyle Style { get; set; } = ProcessWindowStyle.Hidden;

        public bool CreateNoWindow { get; set; } = true;

        #region constructors

        public ProcessHandling(string path, string executable)
        {
            Path = path;
            Executable = executable;
        }

        public ProcessHandling(string path, string executable, string arguments) : this(path, executable)
        {
            Arguments = arguments;
        }

        public ProcessHandling(string path, string executable, string arguments, bool shellExecute) : this(path, executable, arguments)
        {
            ShellExecute = shellExecute;
        }

        public ProcessHandling(string path, string executable, string arguments, bool shellExecute, string verb) : this(path, executable, arguments, shellExecute)
        {
            Verb = verb;
        }

        public ProcessHandling(string path, string executable, string arguments, bool shellExecute, string verb, ProcessWindowStyle style) : this(path, executable, arguments, shellExecute, verb)
        {
            Style = style;
        }

        #endregion

        /// <summary>
        /// Launch the executable.
        /// Example:
        /// ProcessHandling ph = new ProcessHandling(@"C:\temp\InstallFramework.cmd", " /l");
        /// int ret = ph.LaunchAnExecutable();
        /// </summary>
        /// <param name="errorMessage">ErrorMessage from the ProcessReader</param>
        /// <param name="infoMessage">InfoMessage from the ProcessReader</param>
        /// <param name="waitForExit">Wait for process end and return the exit code</param>
        /// <param name="checkFileExists">Throw exception is the file does not exist</param>
        /// <returns></returns>
        public int LaunchAnExecutable(out string errorMessage, out string infoMessage, bool waitForExit = true, bool checkFileExists = true, bool catchException = false, bool logProcessArguments = true)
        {
            // A new Process on each call, disposed in finally, so the Process property points to a
            // disposed object once this returns.
            Process = new Process();
            try
            {
                // Check if file exists
                string executable = String.IsNullOrEmpty(Path) ? Executable : $"{Path}\\{Executable}";
                Logging.LogInfo($"Full path to executable: {executable}");
                if (checkFileExists)
                {
                    if (!File.Exists(executable))
                    {
                        throw new FileNotFoundException($"{executable} does not exist");
                    }
                }

                // Start process
                if (logProcessArguments)
                {
                    Logging.LogInfo($"Process arguments: {Arguments}");
                }
                Process.StartInfo.Arguments = Arguments;
                Process.StartInfo.Verb = Verb;
                StringBuilder output = new StringBuilder();
                StringBuilder error = new StringBuilder();

                using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                {
                    using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                    {
                        // Output can only be redirected without the shell; with ShellExecute no
                        // output is captured and both messages come back empty.
                        if (!ShellExecute && waitForExit)
                        {
                            Process.OutputDataReceived += (sender, e) =>
                            {
                                // A null Data marks the end of that stream. The wait handles are
                                // set here but never waited on, so trailing lines may still be
                                // arriving after WaitForExit.
                                if (e.Data == null)
                                {
                                    outputWaitHandle.Set();
                                }
                                else
                                {
                                    output.AppendLine(e.Data);
                                }
                            };
                            Process.ErrorDataReceived += (sender, e) =>
                            {
                                if (e.Data == null)
                                {
                                    errorWaitHandle.Set();
                                }
                                else
                                {
                                    error.AppendLine(e.Data);
                                }
                            };

                            Process.StartInfo.RedirectStandardError = true;
                            Process.StartInfo.RedirectStandardOutput = true;
                        }

                        Process.StartInfo.FileName = executable;
                        Process.StartInfo.CreateNoWindow = CreateNoWindow;
                        Process.StartInfo.UseShellExecute = ShellExecute;
                        Process.StartInfo.WindowStyle = Style;
                        Process.Start();

                        if (waitForExit)
                        {
                            // Output is only redirected when waiting, so reading starts here.
                            if (Process.StartInfo.RedirectStandardOutput)
                            {
                                Process.BeginOutputReadLine();
                            }

                            if (Process.StartInfo.RedirectStandardError)
                            {
                                Process.BeginErrorReadLine();
                            }

                            Process.WaitForExit();
                            Logging.LogInfo($"Process execute with exit code {Process.ExitCode}");
                        }
                        else
                        {
                            Logging.LogInfo("Process started without waiting for exit code");
                            errorMessage = string.Empty;
                            infoMessage = string.Empty;

                            // Returns 0 without an exit code, so callers cannot tell a started
                            // process from a successful one.
                            return 0;
                        }
                    }
                }

                errorMessage = error.ToString();
                infoMessage = output.ToString();
                return Process.ExitCode;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                // With catchException the caller gets -1 and the full exception text instead of an
                // exception.
                if (catchException)
                {
                    errorMessage = ex.ToString();
                    infoMessage = string.Empty;
                    return -1;
                }

                throw;
            }
            finally
            {
                Process?.Dispose();
            }
        }

        /// <summary>
        /// Check if a given process is running in the backrgound.
        /// The method may be unusable if using some errror handling scripts (i.e. *.cmd) and you only know the name of the script without an executor (i.e. cmd.exe).
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static bool CheckProcessIsRunning(string processName)
        {
            Logging.LogInfo($"Given process name: {processName}");
            try
            {
				Logging.LogInfo($"Listing processes by name...");
                foreach (var p in Process.GetProcessesByName(processName))
                {
                    Logging.LogInfo($"Detected process: {p.ProcessName}");
                    // GetProcessesByName can match case-insensitively; this keeps only the exact,
                    // case-sensitive name.
                    if (string.CompareOrdinal(p.ProcessName, processName) != 0) continue;
                    Logging.LogInfo($"Process found: {p.ProcessName}!");
                    return true;
                }

                Logging.LogInfo($"No process with name {processName} found.");
                return false;
            }
            catch (Exception ex)
            {
				Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Terminate a process by name
        /// </summary>
        /// <param name="processName"></param>
        public static void TerminateProcess(string processName)
        {
            try
            {
                foreach (var process in Process.GetProcessesByName(processName))
                {
                    Logging.LogInfo($"Killing {processName} process.");
                    // Kills every process with the name; the first failure ends the loop and only
                    // gets logged.
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Check if a given file is used by another process
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool CheckIfFileIsInUse(string filePath)
        {
            try
            {
                // Exclusive read/write open fails with IOException when another handle is open.
                // Other failures, such as a denied access, are not caught here and propagate to
                // the caller.
                File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                Logging.LogInfo($"File {filePath} is not used by another process.");
                return false;
            }
            catch (IOException)
            {
                Logging.LogWarn($"File {filePath} is used by another process.");
                return true;
            }
        }
    }
}
