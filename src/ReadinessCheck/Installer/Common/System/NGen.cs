/*
 * Drives the NGen tool through one ProcessHandling instance per NGen object. Each operation first
 * overwrites the shared Arguments property and then launches the executable; a zero exit code
 * counts as success. The static helpers split a delimited DLL list and queue each DLL for install
 * or uninstall. They then run executeQueuedItems, so queuing must come before execution on the
 * same instance.
 */
using System;
using System.IO;

namespace Installer.Common.System
{
    public class NGen
    {
        /// <summary>
        /// Full path of the tool; it is split into directory and file name for ProcessHandling,
        /// which joins them again with a backslash.
        /// </summary>
        private string NGenPath { get; set; }
        private ProcessHandling ProcessHandling { get; set; }

        public NGen(string nGenPath)
        {
            NGenPath = nGenPath;
            // One process launcher is reused for every call, so only its Arguments change between
            // operations.
            ProcessHandling = new ProcessHandling(Path.GetDirectoryName(NGenPath), Path.GetFileName(NGenPath));
        }

        public bool QueueInstallNGen(string pathToDLL)
        {
            try
            {
                // Arguments is shared state on the launcher, so concurrent calls on one instance
                // would overwrite each other's command line.
                ProcessHandling.Arguments = $"install /queue \"{pathToDLL}\"";

                string errorMessage;
                string infoMessage;
                // The captured output text is discarded; only the exit code decides the result. A
                // missing executable throws inside the launcher, and the catch below turns that
                // into false.
                var ret = ProcessHandling.LaunchAnExecutable(out errorMessage, out infoMessage);
                return ret.Equals(0);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        public bool QueueUninstallNGen(string pathToDLL)
        {
            try
            {
                // Unlike install, this command carries no /queue flag.
                ProcessHandling.Arguments = $"uninstall \"{pathToDLL}\"";

                string errorMessage;
                string infoMessage;
                var ret = ProcessHandling.LaunchAnExecutable(out errorMessage, out infoMessage);
                return ret.Equals(0);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        public bool ExecuteQueuedItems(bool waitForExit)
        {
            try
            {
                ProcessHandling.Arguments = "executeQueuedItems";

                string errorMessage;
                string infoMessage;
                // With waitForExit false, the launcher returns 0 right after starting the process,
                // so true then only means the process started.
                var ret = ProcessHandling.LaunchAnExecutable(out errorMessage, out infoMessage, waitForExit);
                return ret.Equals(0);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        public static bool QueueInstallAndExecuteNGen(
            string nGenPath, 
            string dllFileList, 
            char delimiter, 
            bool ignoreError, 
            bool waitForExit)
        {
            // Queue every dll
            NGen nGen = new NGen(nGenPath);
            // Empty entries are dropped. For example, "a.dll;;b.dll" split on ';' queues two DLLs,
            // and an empty list goes straight to executeQueuedItems.
            foreach (string pathToDLL in dllFileList.Split(new char[] { delimiter }, StringSplitOptions.RemoveEmptyEntries))
            {
                Logging.LogInfo($"Queue DLL: {pathToDLL}");
                if (nGen.QueueInstallNGen(pathToDLL))
                {
                    Logging.LogInfo("Successfully");
                }
                else
                {
                    Logging.LogError("Failed");
                    if (!ignoreError)
                    {
                        // An early return skips executeQueuedItems, so the DLLs queued so far are
                        // not executed by this call.
                        return false;
                    }
                }
            }

            return nGen.ExecuteQueuedItems(waitForExit);
        }

        /// <summary>
        /// Unlike the install helper, this one defaults to ignoring per-DLL failures and to waiting
        /// for the tool to exit.
        /// </summary>
        public static bool QueueUninstallAndExecuteNGen(
            string nGenPath, 
            string dllFileList, 
            char delimiter,
            bool ignoreError = true,
            bool waitForExit = true)
        {
            // Queue every dll
            NGen nGen = new NGen(nGenPath);
            foreach (string pathToDLL in dllFileList.Split(new char[] { delimiter }, StringSplitOptions.RemoveEmptyEntries))
            {
                Logging.LogInfo($"Queue DLL: {pathToDLL}");
                if (nGen.QueueUninstallNGen(pathToDLL))
                {
                    Logging.LogInfo("Successfully");
                }
                else
                {
                    Logging.LogError("Failed");
                    if (!ignoreError)
                    {
                        return false;
                    }
                }
            }

            return nGen.ExecuteQueuedItems(waitForExit);
        }
    }
}
