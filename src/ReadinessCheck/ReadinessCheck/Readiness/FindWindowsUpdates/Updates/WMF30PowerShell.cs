using System;
using Caliburn.Micro;
using Microsoft.Win32;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Updates {
    /// <summary>
    ///     Class used to check if the PC has Windows Management Framework 3.0 installed
    /// </summary>
    public class WMF30PowerShell : ReadinessBase {
        /// <summary>
        ///     Constructor to create new instance of <see cref="WMF30PowerShell" /> helper class
        /// </summary>
        public WMF30PowerShell([NotNull] ILoggingTool loggingTool, IEventAggregator eventAggregator) : base(
            loggingTool, eventAggregator) { }

        /// <summary>
        ///     Checks if the PC has Windows Management Framework 3.0 (or higher) by checking the version number of the local
        ///     PowerShell installation.
        /// </summary>
        protected override void Check() {
            using RegistryKey powerShellKey =
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\PowerShell");
            if (powerShellKey == null) {
                SetErrorState();
                return;
            }

            // The key is disposed when Check returns, so the engine subkey is opened while it is
            // still open.
            OpenPowerShellRegistryEntryAt(powerShellKey);
        }

        /// <summary>
        ///     Opens the PowerShellEngine entry of the given registry key
        /// </summary>
        /// <param name="registryKey">The registry entry at which the engine entry resides (normally the PowerShell key)</param>
        private void OpenPowerShellRegistryEntryAt(RegistryKey registryKey) {
            using RegistryKey powerShellEngineKey = registryKey.OpenSubKey("3\\PowerShellEngine");
            // Only the "3" branch is read, so a machine that registers only an older engine fails
            // here.
            if (powerShellEngineKey == null) {
                SetErrorState();
                return;
            }

            CheckPowerShellVersionAtKey(powerShellEngineKey);
        }

        /// <summary>
        ///     Checks the installed version of PowerShell by reading the given registry key
        /// </summary>
        /// <param name="registryKey">The registry key containing the version number of the PowerShell installation</param>
        private void CheckPowerShellVersionAtKey(RegistryKey registryKey) {
            string value = registryKey.GetValue("PowerShellVersion").ToString();
            // An empty version string counts as not installed and is never parsed.
            if (value == string.Empty) {
                SetErrorState();
                return;
            }

            var version = Version.Parse(value);

            // Only the major part is compared: "5.1.19041.1" gives 5 and passes, "3.0" passes,
            // "2.0" fails.
            if (version.Major >= 3)
                ReadinessState = ReadinessState.Ready;
            else
                SetErrorState();
        }

        /// <summary>
        ///     Sets the current state (and all subsequent values) of this <see cref="WMF30PowerShell" /> class to Error.
        /// </summary>
        private void SetErrorState() {
            // Every failing path ends here once, so the notice is added a single time per check.
            ReadinessState = ReadinessState.Error;
            AddErrorMessageElement(Localization.TP_UPDATESMISSING_INFO_WMF3);
            AddInfoMessageElement(Localization.TP_RTB_HEADER_IMPORTANT, true);
            // The leading newline puts the notice and its download link below the header.
            AddInfoMessageElement(
                $"\n{Localization.TP_UPDATESMISSING_INFO_WMF3}\n{Localization.TP_UPDATESMISSING_INFO_WMF3_URL}");
        }
    }
}
