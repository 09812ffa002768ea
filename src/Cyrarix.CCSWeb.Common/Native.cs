/*
 * Wraps Windows security calls: resolving an account or group name to its string SID, and testing
 * a user name and password by a network logon whose token is closed at once. Both methods log
 * failures. GetSidForUserOrGroup turns any failure after its argument check into an empty string,
 * while CheckUsernameAndPassword returns false for most failures but throws when the password is
 * expired or must be changed.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Helpers.Native;

namespace Cyrarix.CCSWeb.Common
{
    public static class Native
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Error codes that CheckUsernameAndPassword treats as a password needing change, throwing
        /// instead of returning false.
        /// </summary>
        private const uint ERROR_PASSWORD_EXPIRED = 1330;
        private const uint ERROR_PASSWORD_MUST_CHANGE = 1907;
        private const uint NERR_PasswordExpired = 2242;

        /// <summary>
        /// Gets the sid for user or group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Returns a valid SID for the specified username or group name. Or string.empty.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static string GetSidForUserOrGroup(string name)
        {
            Logger.Trace("GetSidForUserOrGroup...");

            // This check sits outside the try, so an empty name reaches the caller as
            // ArgumentNullException rather than as an empty string.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var psidSid = IntPtr.Zero;

            try
            {
                uint cchSid = 0;
                uint cchDomainName = 0;
                int peSidNameUse = 0;
                StringBuilder domainName = new StringBuilder();
                string szSID = string.Empty;

                // The first call passes no buffers, so the API reports the sizes it needs in
                // cchSid and cchDomainName; it is expected to fail with last error 0x7A, and any
                // other last error is treated as failure.
                Advapi32.LookupAccountName(null, name, psidSid, out cchSid, domainName, out cchDomainName, out peSidNameUse);
                var nError = Marshal.GetLastWin32Error();
                if (nError != 0x7A)
                {
                    throw new Exception(new Win32Exception(nError).Message);
                }

                // The second call uses buffers of exactly the reported sizes.
                domainName = new StringBuilder((int)cchDomainName);
                psidSid = Marshal.AllocHGlobal((int)cchSid);

                if (!Advapi32.LookupAccountName(null, name, psidSid, out cchSid, domainName, out cchDomainName, out peSidNameUse))
                {
                    nError = Marshal.GetLastWin32Error();
                    throw new Exception(new Win32Exception(nError).Message);
                }

                if (!Advapi32.ConvertSidToStringSid(psidSid, ref szSID))
                {
                    nError = Marshal.GetLastWin32Error();
                    throw new Exception(new Win32Exception(nError).Message);
                }

                return szSID;
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the exceptions built from Win32
                // messages, is logged and reported as an empty string.
                Logger.ErrorException(string.Empty, ex);
                return string.Empty;
            }
            finally
            {
                // Frees the SID buffer on every path once it was allocated, including after an
                // exception.
                if (!psidSid.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(psidSid);
                }
            }
        }

        /// <summary>
        /// Checks the username and password by logging on as the user and then sudenttly closing the handle.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>Returns true if the user was able to log on. Otherwise false.</returns>
        /// <exception cref="Cyrarix.Common.ExceptionHandling.WindowsPasswordException">The result of the LogonUser-Windows.Interop call indicated that the users password is expired.</exception>
        public static bool CheckUsernameAndPassword(string username, string password)
        {
            Logger.Trace("CheckUsernameAndPassword...");

            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            IntPtr userToken = IntPtr.Zero;

            try
            {
                Logger.InfoFormat("Logon as user '{0}'.", username);

                // LogonUser results: https://msdn.microsoft.com/en-us/library/windows/desktop/aa378184(v=vs.85).aspx
                bool loginAsUserSuccessful = Advapi32.LogonUser(username, string.Empty, password, Advapi32.LogonType.Network, Advapi32.ProviderType.Default50, out userToken);
                if (!loginAsUserSuccessful)
                {
                    // Read right after the failed call, before another call can overwrite the last
                    // error.
                    int loginAsUserResult = Marshal.GetLastWin32Error();

                    Logger.Error(string.Format("Logon failed for user '{0}' with error {1}.", username, loginAsUserResult));

                    // Expired or must-change passwords throw WindowsPasswordException, unlike
                    // wrong credentials and every other error code, which return false.
                    if (loginAsUserResult == ERROR_PASSWORD_EXPIRED ||
                        loginAsUserResult == ERROR_PASSWORD_MUST_CHANGE ||
                        loginAsUserResult == NERR_PasswordExpired)
                    {
                        throw new WindowsPasswordException(WindowsPasswordException.ErrorCodes.PasswordMustChange);
                    }

                    return false;
                }

                // A reported success without a token still counts as a failed check.
                if (userToken == IntPtr.Zero)
                {
                    Logger.Error(string.Format("Logon failed for user '{0}'. The user token is null.", username));
                    return false;
                }
            }
            finally
            {
                // The token only proves the logon worked, so it is closed on every path, including
                // the early returns and the thrown password exception; a failure to close is
                // logged and not rethrown.
                if (userToken != IntPtr.Zero)
                {
                    try
                    {
                        Kernel32.CloseHandle(userToken);
                    }
                    catch (Exception e1)
                    {
                        Logger.ErrorException(string.Empty, e1);
                    }
                    userToken = IntPtr.Zero;
                }
            }

            // Reached only when the logon succeeded and produced a token.
            return true;
        }
    }
}
