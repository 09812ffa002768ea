using Cyrarix.Common.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using static Cyrarix.Common.Helpers.Native.Advapi32;

namespace Cyrarix.Common.Helpers
{
    [Serializable]
    public class WmiCredentials : ICloneable
    {
        #region Constructors

        public WmiCredentials()
        {
            // Setting ServerName to empty also sets Localhost to true through the setter.
            this.ServerName = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;
        }

        public WmiCredentials(string serverName, string userName, string password)
        {
            this.ServerName = serverName;
            this.UserName = userName;
            this.Password = password;
        }

        public WmiCredentials(string serverName, string userName, string password, bool useLogonNewCredentials)
        {
            this.ServerName = serverName;
            this.UserName = userName;
            this.Password = password;

            // Only this constructor can set UseLogonNewCredentials because the property has no
            // setter; the other constructors leave it false.
            this.UseLogonNewCredentials = useLogonNewCredentials;
        }

        #endregion

        #region Members

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        // Thread safe list of UserImpersonations
        private static readonly object userImpersonationsLock = new object();
        /// <summary>
        /// Backing field for ServerName, whose setter keeps Localhost in step with it.
        /// </summary>
        private string serverName;

        /// <summary>
        /// The list is created once for the type, so every WmiCredentials instance shares it.
        /// </summary>
        static WmiCredentials()
        {
            UserImpersonations = new List<UserImpersonationEx>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Derived whenever ServerName is set, but it has its own setter, so a direct assignment
        /// can disagree with ServerName until ServerName is set again.
        /// </summary>
        public bool Localhost { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public string ServerName
        {
            get
            { return this.serverName; }
            set
            {
                this.serverName = value;
                this.Localhost = string.IsNullOrEmpty(this.ServerName);
            }
        }

        public string ServerNameOrLocalMachineName
        {
            get
            {
                // Falls back to this machine's name when ServerName is null or empty.
                return string.IsNullOrEmpty(this.ServerName) ? Environment.MachineName : this.ServerName;
            }
        }

        public string DomainName
        {
            get
            {
                if (string.IsNullOrEmpty(this.UserName))
                {
                    return string.Empty;
                }

                int indexOfBackslash = this.UserName.IndexOf(@"\", StringComparison.Ordinal);

                if (indexOfBackslash == -1)
                {
                    return string.Empty;
                }
                else
                {
                    return this.UserName.Substring(0, indexOfBackslash);
                }
            }
        }

        public string UserNameWithoutDomain
        {
            get
            {
                if (string.IsNullOrEmpty(this.UserName))
                {
                    return string.Empty;
                }

                // Counterpart of DomainName. For "a\b\c" this returns "b\c", since only the first
                // backslash splits.
                int indexOfBackslash = this.UserName.IndexOf(@"\", StringComparison.Ordinal);

                if (indexOfBackslash == -1)
                {
                    return this.UserName;
                }
                else
                {
                    return this.UserName.Substring(indexOfBackslash + 1);
                }
            }
        }

        /// <summary>
        /// Private and static, and changed only inside the userImpersonationsLock sections below.
        /// </summary>
        private static List<UserImpersonationEx> UserImpersonations { get; }
        public bool UseLogonNewCredentials { get; }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        #region Public Methods       

        public WmiCredentials Clone()
        {
            // Shallow copy: the fields are strings and booleans, so the copy shares the same
            // string values, and the static impersonation list is not part of the copy.
            return (WmiCredentials) this.MemberwiseClone();
        }

        /// <summary>
        /// Impersonates the user if needed.
        /// </summary>
        public void ImpersonateUserIfNeeded()
        {
            logger.Trace("ImpersonateUserIfNeeded...");

            try
            {
                // An empty UserName keeps the current identity, and nothing is added to the list.
                if (!string.IsNullOrEmpty(this.UserName))
                {
                    logger.Info(string.Format("User impersonation needed. CurrentWindowsUserName: '{0}'",
                                               WindowsIdentity.GetCurrent().Name));

                    // Check current thread id
                    int threadId = Thread.CurrentThread.ManagedThreadId;

                    UserImpersonationEx userImpersonation = null;

                    // Lookup, removal and replacement run under one lock, so two threads never
                    // change the shared list at the same time.
                    lock (userImpersonationsLock)
                    {
                        // Existing user for current thread?
                        foreach (UserImpersonationEx impersonationEx in UserImpersonations)
                        {
                            if (impersonationEx.ThreadId == threadId)
                            {
                                userImpersonation = impersonationEx;
                                break;
                            }
                        }


                        if (userImpersonation != null)
                        {
                            // Dispose existing instance
                            UserImpersonations.Remove(userImpersonation);
                            // Undoes this thread's earlier impersonation before the new logon, so
                            // impersonations on one thread do not stack.
                            userImpersonation.Dispose();
                        }

                        // Create a new user impersonation instance
                        if (this.UseLogonNewCredentials)
                        {
                            // NEW_CREDENTIALS with the WINNT50 provider is used when requested at
                            // construction; otherwise the interactive defaults apply.
                            userImpersonation = new UserImpersonationEx(this.UserName, this.UserNameWithoutDomain, this.DomainName, this.Password,                                                                                                        
                                                                        LogonType.LOGON32_LOGON_NEW_CREDENTIALS,                                                                                                       ProviderType.LOGON32_PROVIDER_WINNT50);
                        }
                        else
                        {
                            userImpersonation = new UserImpersonationEx(this.UserName, this.UserNameWithoutDomain, this.DomainName, this.Password);
                        }

                        // The entry is added before Impersonate runs, and Impersonate is called
                        // outside the lock. If the logon throws, the entry stays in the list until
                        // the next impersonate or undo call on this thread disposes it.
                        UserImpersonations.Add(userImpersonation);
                    }

                    // Start impersonation
                    userImpersonation.Impersonate();
                }
                else
                {
                    logger.Info("No user impersonation needed.");
                }
            }
            finally
            {
                logger.Trace("ImpersonateUserIfNeeded...finished.");
            }
        }

        public void UndoImpersonateUserIfNeeded()
        {
            logger.Trace("UndoImpersonateUserIfNeeded...");

            try
            {
                // Check current thread id
                int threadId = Thread.CurrentThread.ManagedThreadId;

                UserImpersonationEx userImpersonation = null;

                // The entry is found and removed under the lock but disposed after leaving it. Any
                // entry for this thread is removed, whichever WmiCredentials instance added it.
                lock (userImpersonationsLock)
                {
                    // Existing user for current thread?
                    foreach (UserImpersonationEx impersonationEx in UserImpersonations)
                    {
                        if (impersonationEx.ThreadId == threadId)
                        {
                            userImpersonation = impersonationEx;
                            break;
                        }
                    }

                    // Nothing was impersonated on this thread, or it was already undone; returning
                    // from inside the lock releases the lock as well.
                    if (userImpersonation == null)
                    {
                        logger.Info("No user undo impersonation needed.");
                        return;
                    }

                    // Remove existing instance
                    UserImpersonations.Remove(userImpersonation);
                }

                // Undo impersonation and dispose
                userImpersonation.Dispose();
            }
            finally
            {
                logger.Trace("UndoImpersonateUserIfNeeded...finished.");
            }
        }

        #endregion
    }
}
