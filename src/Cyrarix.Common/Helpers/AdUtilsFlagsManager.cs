/*
 * Temporarily changes the process-wide default authentication flags used by
 * System.DirectoryServices.ActiveDirectory, and writes the previous value back on Dispose. The
 * parameterless constructor reads the flags from the ADConnectionFlags app setting through
 * GetAdConnectionFlags, and the other constructor takes them directly. Both go through
 * OverwriteFlags, which writes a non-public static field by reflection and records the value it
 * replaced. Wrapping AD calls in a using block therefore limits the change to that block. Because
 * the field is static, the change is seen by every thread while the instance is alive.
 */
using System;
using System.Configuration;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Reflection;

using Cyrarix.Common.Logging;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// ActiveDirectory session helper.
    /// Enables the application to specify AD connection security flags.
    /// The flags are configured in the App.config: "ADConnectionFlags".
    /// </summary>
    public class AdUtilsFlagsManager : IDisposable
    {
        #region Members

        /// <summary>
        /// Key looked up in ConfigurationManager.AppSettings. Its value is a comma-separated list
        /// of AuthenticationTypes names.
        /// </summary>
        private const string AdConnectionFlags = "ADConnectionFlags";

        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        private bool _disposed;
        /// <summary>
        /// Set only after the original value was read successfully. While it is false, Dispose
        /// writes nothing back, so a failed overwrite never restores an unset _originalTypes.
        /// </summary>
        private bool _flagsOverwritten;
        /// <summary>
        /// Value the static field held before this instance overwrote it, and the value Dispose
        /// puts back.
        /// </summary>
        private AuthenticationTypes _originalTypes;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the ad utils flags manager.
        /// </summary>
        public AdUtilsFlagsManager()
        {
            // Unknown flag names make Enum.Parse throw, and nothing catches that here, so the
            // exception leaves the constructor.
            AuthenticationTypes? types = GetAdConnectionFlags();

            // No types defined
            if (!types.HasValue)
            {
                // Without a setting nothing is overwritten, so _flagsOverwritten stays false and
                // Dispose only logs.
                return;
            }

            OverwriteFlags(types.Value);
        }

        /// <summary>
        /// Creates the ad utils flags manager.
        /// </summary>
        public AdUtilsFlagsManager(AuthenticationTypes overwriteTypes)
        {
            OverwriteFlags(overwriteTypes);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the class. 
        /// It restores the initial AD authentication flags.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Logger.Trace("Restoring security flags...");

            // A second Dispose returns here, so the original flags are restored at most once,
            // although the trace above is still written.
            if (_disposed)
            {
                return;
            }

            if (disposing && _flagsOverwritten)
            {
                // Restoring reuses OverwriteFlags, which also replaces _originalTypes with the
                // value it removes; that is harmless because the instance is marked disposed
                // straight after.
                OverwriteFlags(_originalTypes);
            }

            _disposed = true;

            Logger.Trace("Done restoring security flags.");
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Overwrites the specified types.
        /// </summary>
        protected void OverwriteFlags(AuthenticationTypes overwriteTypes)
        {
            Logger.Info("Overwriting security flags...");

            try
            {
                // Utils is internal to the System.DirectoryServices assembly, so it is reached
                // through Domain's assembly and its non-public static DefaultAuthType field is
                // accessed by reflection. If GetType returns null, the GetField call throws and
                // the catch below logs it.
                FieldInfo fieldInfo = typeof(Domain).Assembly
                                                    .GetType("System.DirectoryServices.ActiveDirectory.Utils")
                                                    .GetField("DefaultAuthType", BindingFlags.Static | BindingFlags.NonPublic);

                // Make sure the field was found
                if (fieldInfo != null)
                {
                    object authTypes = fieldInfo.GetValue(null);
                    // Captured before writing so Dispose has the value to put back.
                    _originalTypes = (AuthenticationTypes)authTypes;
                    _flagsOverwritten = true;
                    Logger.Trace(string.Format("Original flags: 0x{0:X}", (int)_originalTypes));

                    // Now overwrite
                    fieldInfo.SetValue(authTypes, overwriteTypes);
                    // Read again so the log shows the value actually in place after SetValue.
                    authTypes = fieldInfo.GetValue(null);

                    Logger.Trace(string.Format("Overwritten flags: 0x{0:X}", (int)authTypes));
                }
                else
                {
                    Logger.Warn("Failed to overwrite flags: Field not found");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and the AD calls continue with whatever flags were
                // already set. _flagsOverwritten tells whether an original value was captured.
                Logger.Error("Exception when overwriting flags: " + ex);
            }

            Logger.Trace("Done overwriting security flags.");
        }

        /// <summary>
        /// Gets the configured ad connection flags.
        /// </summary>
        public static AuthenticationTypes? GetAdConnectionFlags()
        {
            string csvAuthTypes = ConfigurationManager.AppSettings[AdConnectionFlags];

            if (!string.IsNullOrEmpty(csvAuthTypes))
            {
                // Names are trimmed, matched case-sensitively and ORed onto None. Example:
                // "Secure, Signing" gives Secure (0x1) | Signing (0x40) = 0x41. Empty entries are
                // dropped, so "Secure,,Signing" gives the same result and a value of only commas
                // yields None.
                AuthenticationTypes types =
                    csvAuthTypes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(flag => Enum.Parse(typeof(AuthenticationTypes), flag.Trim()))
                                .Cast<AuthenticationTypes>()
                                .Aggregate(AuthenticationTypes.None, (current, flag) => current | flag);

                Logger.Trace(string.Format("ADConnectionFlags = 0x{0:X}", (int)types));

                return types;
            }

            Logger.Warn("No ADConnectionFlags found in configuration. Using default flags.");
            // Returning null instead of None lets callers tell a missing setting apart from one
            // that resolves to None.
            return null;
        }

        #endregion
    }
}
