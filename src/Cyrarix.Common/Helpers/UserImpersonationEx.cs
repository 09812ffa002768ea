/*
 * Logs a Windows account on through the native LogonUser call, impersonates it on the current
 * thread, and later releases the impersonation context, identity and token again. Credentials and
 * the logon and provider types are fixed at construction. The constructing thread's managed id is
 * kept in ThreadId so callers can find the instance for that thread. Impersonate starts the
 * impersonation. UndoImpersonateIfNeeded, also reached through Dispose, reverses whichever parts
 * were set up and can safely run again.
 */
using Cyrarix.Common.Helpers.Native;
using Cyrarix.Common.Logging;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using static Cyrarix.Common.Helpers.Native.Advapi32;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// This class enables to impersonate a specific user to allow access to resources with higher privileges.
    /// For example: Logon and start / stop a windows service, that is not possible with a normal user.
    /// </summary>
    public class UserImpersonationEx : IDisposable
    {
        #region Members

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        // The user token
        private IntPtr userToken = IntPtr.Zero;

        // The windows identity when calling logon user
        private WindowsIdentity windowsIdentity = null;

        // The impersonation context
        private WindowsImpersonationContext windowsImpersonationContext = null;

        #endregion

        #region Constructors       

        /// <summary>
        /// Uses an interactive logon with the default provider; the other constructor lets the
        /// caller choose, for example NEW_CREDENTIALS with WINNT50.
        /// </summary>
        public UserImpersonationEx(string userName, string userNameWithoutDomain, string domainName, string password)
        {
            this.UserName = userName;
            this.UserNameWithoutDomain = userNameWithoutDomain;
            this.DomainName = domainName;
            this.Password = password;
            // Records the creating thread, not the thread that later calls Impersonate.
            // WmiCredentials creates and impersonates on the same thread, so there the two match.
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;

            this.LogonType = LogonType.LOGON32_LOGON_INTERACTIVE;
            this.ProviderType = ProviderType.LOGON32_PROVIDER_DEFAULT;
        }

        public UserImpersonationEx(string userName, string userNameWithoutDomain, string domainName, string password,
                                   LogonType logonType, ProviderType providerType)
        {
            this.UserName = userName;
            this.UserNameWithoutDomain = userNameWithoutDomain;
            this.DomainName = domainName;
            this.Password = password;
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;

            this.LogonType = logonType;
            this.ProviderType = providerType;
        }

        #endregion

        #region Members

        private string UserName { get; }
        private string UserNameWithoutDomain { get; }
        private string DomainName { get; }
        private string Password { get; }
        /// <summary>
        /// The only value exposed publicly. WmiCredentials uses it as the key for finding the
        /// current thread's instance.
        /// </summary>
        public int ThreadId { get; private set; }

        #endregion

        private LogonType LogonType { get; }

        private ProviderType ProviderType { get; }

        #region IDisposable

        /// <summary>
        /// Disposes the impersonation.
        /// </summary>
        public void Dispose()
        {
            logger.Trace("Dispose...");

            try
            {
                // All cleanup is delegated here, so disposing an instance that never impersonated,
                // or disposing twice, does nothing beyond logging.
                this.UndoImpersonateIfNeeded();

                logger.Info("Disposed UserImpersonation.");
            }
            finally
            {
                logger.Trace("Dispose...finished.");
            }
        }

        #endregion

        #region Public Methods

        public void Impersonate()
        {
            logger.Trace("Impersonate...");

            try
            {
                string domainName = this.DomainName;
                if (string.IsNullOrEmpty(domainName))
                {
                    // An empty domain is normalised to null before the native call.
                    domainName = null;
                }

                logger.InfoFormat("Logon type: {0}", this.LogonType);
                logger.InfoFormat("Provider type: {0}", this.ProviderType);
                logger.InfoFormat("Logon as user '{0}'.", this.UserName);

                // logon as user
                if (!Advapi32.LogonUser(this.UserNameWithoutDomain, domainName, this.Password,
                                        this.LogonType, this.ProviderType, out this.userToken))
                {
                    // The last Win32 error is read right after the failed call and turned into the
                    // system's message text, which goes into both the log and the thrown
                    // exception.
                    string systemErrorMessage = GetSystemErrorMessage(Marshal.GetLastWin32Error());

                    string message = string.Format("Logon failed for user '{0}'. SystemMessage: {1}",
                                                    this.UserName, systemErrorMessage);

                    logger.Error(message);

                    throw new Exception(message);
                }

                // A successful result that still returns a zero token is treated as a failure,
                // since WindowsIdentity is built from this token next.
                if (this.userToken == IntPtr.Zero)
                {
                    string message = string.Format("Logon failed for user '{0}'. The user token is null.",
                                                    this.UserName);
                    logger.Error(message);

                    throw new Exception(message);
                }

                // impersonate the user
                logger.InfoFormat("Initialize WindowsIdentity for user token '{0}'.", this.UserName);
                // If this constructor or Impersonate throws, the token already stored in userToken
                // is still closed later by UndoImpersonateIfNeeded, which checks each resource on
                // its own.
                this.windowsIdentity = new WindowsIdentity(this.userToken);
                logger.InfoFormat("Impersonate user '{0}'.", this.UserName);
                // The context is kept because calling Undo on it is what ends the impersonation.
                this.windowsImpersonationContext = this.windowsIdentity.Impersonate();
            }
            finally
            {
                // Runs on both success and failure. After a successful call it logs the
                // impersonated account; after a failure it logs the original one.
                logger.InfoFormat("CurrentWindowsUserName: '{0}'", WindowsIdentity.GetCurrent().Name);
                logger.Trace("Impersonate...finished.");
            }
        }


        /// <summary>
        /// Releases resources in reverse order of creation: it ends the impersonation, then
        /// disposes the identity, then closes the token. Each step catches and logs its own
        /// exception and clears its field regardless, so one failure does not leave later resources
        /// open, and a repeated call skips what is already gone.
        /// </summary>
        public void UndoImpersonateIfNeeded()
        {
            logger.Trace("UndoImpersonateIfNeeded...");

            try
            {
                // restore to self
                if (this.windowsImpersonationContext != null)
                {
                    try
                    {
                        logger.InfoFormat("Undo impersonate user '{0}'.", this.UserName);
                        this.windowsImpersonationContext.Undo();
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException(string.Empty, ex);
                        // ignore if not allowed
                    }
                    try
                    {
                        this.windowsImpersonationContext.Dispose();
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException(string.Empty, ex);
                        // ignore if not allowed
                    }
                    // Cleared even after an exception, so a later call does not attempt Undo
                    // again.
                    this.windowsImpersonationContext = null;
                }
                // close the WindowsIdentity
                if (this.windowsIdentity != null)
                {
                    try
                    {
                        this.windowsIdentity.Dispose();
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException(string.Empty, ex);
                        // ignore if not allowed
                    }
                    this.windowsIdentity = null;
                }
                // close the user token
                if (this.userToken != IntPtr.Zero)
                {
                    try
                    {
                        // The raw handle from LogonUser is closed separately from the
                        // WindowsIdentity that was built from it.
                        Kernel32.CloseHandle(this.userToken);
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException(string.Empty, ex);
                        // ignore if not allowed
                    }
                    this.userToken = IntPtr.Zero;
                }
            }
            finally
            {
                logger.InfoFormat("CurrentWindowsUserName: '{0}'", WindowsIdentity.GetCurrent().Name);
                logger.Trace("UndoImpersonateIfNeeded...finished.");
            }
        }

        public static string GetSystemErrorMessage(int systemErrorCode)
        {
            // Win32Exception looks up the system message text for the given error code.
            return new System.ComponentModel.Win32Exception(systemErrorCode).Message;
        }

        #endregion
    }
}
