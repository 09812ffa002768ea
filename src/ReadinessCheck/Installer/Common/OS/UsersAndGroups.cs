/*
 * Changes accounts and groups on the local machine and in the directory. SetRight turns an account
 * name into a SID with LookupAccountName, opens the local LSA policy and adds one named right,
 * returning a Win32 error code rather than throwing. AddUserToLocalGroup and
 * CreateLocalUserAccount work through the WinNT ADSI provider, and CreateActiveDirectoryGroup adds
 * a group under CN=Users of the default directory root. Most failures are logged; some methods
 * then rethrow, others return false or swallow the error, and several throw NotSupportedException.
 */
using Installer.Common.Native;
using Installer.Common.Objects;
using Installer.Common.System;
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace Installer.Common.OS
{
    /// <summary>
    /// Holds no state and every member is static, so calls need no instance and no set order.
    /// </summary>
    public class UsersAndGroups
    {
        /// <summary>
        /// Assign an account specific right to an account
        /// </summary>
        public static long SetRight(string accountName, string privilegeName)
        {
            // This is the method's result. It is 0 when the right was added, GetLastError's code
            // when the second lookup fails, or the converted LSA status when opening the policy or
            // adding the right fails.
            long winErrorCode;
            // Both handles start at IntPtr.Zero so the finally block can tell whether memory was
            // allocated or a policy was opened before an early exit.
            IntPtr sidBuffer = IntPtr.Zero;
            int dwSidSize = 0, domainNameLength = 0;
            StringBuilder strDomainName = new StringBuilder();
            int sidNameUse = 0;
            IntPtr hPolicy = IntPtr.Zero;
            try
            {
                // Size query: with no SID buffer and zero lengths the call fails but writes the
                // required SID size and domain name length, so its return value is ignored.
                NativeMethods.LookupAccountName(string.Empty, accountName, sidBuffer, ref dwSidSize, strDomainName, ref domainNameLength, ref sidNameUse);

                // Reallocate memory
                strDomainName = new StringBuilder(domainNameLength);

                // Unmanaged buffer of exactly the size reported above; the finally block frees it.
                sidBuffer = Marshal.AllocHGlobal(dwSidSize);

                // Second call with buffers sized by the first; only this result decides whether
                // the LSA steps run.
                bool blnResult = NativeMethods.LookupAccountName(string.Empty, accountName, sidBuffer, ref dwSidSize, strDomainName, ref domainNameLength, ref sidNameUse);

                // Error.  
                winErrorCode = NativeMethods.GetLastError();
                // The error code was captured before these log calls, so it reflects the lookup
                // and not anything the logging does.
                Logging.LogInfo("LookupAccountName result = " + blnResult.ToString());
                // Runs even when the lookup failed and is only for diagnostics.
                Logging.LogInfo("IsValidSid: " + NativeMethods.IsValidSid(sidBuffer));
                Logging.LogInfo("LookupAccountName domainName: " + strDomainName);

                // On a failed lookup the LSA policy is never opened, so hPolicy stays zero and
                // GetLastError's code is returned.
                if (!blnResult)
                {
                    Logging.LogInfo("LookupAccountName failed: " + winErrorCode);
                }
                else
                {
                    // Set up all our parameters
                    LSA_UNICODE_STRING[] arrUserRights = new LSA_UNICODE_STRING[1];
                    // systemName is left at its defaults, which LsaOpenPolicy takes to mean the
                    // local machine.
                    LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
                    LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();

                    // Object attributes are reserved, so initialize to zero
                    objectAttributes.Length = 0;
                    objectAttributes.RootDirectory = IntPtr.Zero;
                    objectAttributes.Attributes = 0;
                    objectAttributes.SecurityDescriptor = IntPtr.Zero;
                    objectAttributes.SecurityQualityOfService = IntPtr.Zero;
                    // Get a handle to the native policy object
                    winErrorCode = NativeMethods.LsaNtStatusToWinError(NativeMethods.LsaOpenPolicy(ref systemName, ref objectAttributes, 8191, out hPolicy));

                    // LsaNtStatusToWinError has already turned the NTSTATUS into a Win32 code, so
                    // any nonzero value is a failure.
                    if (winErrorCode != 0)
                    {
                        Logging.LogInfo("OpenPolicy failed: " + winErrorCode);
                    }
                    else
                    {
                        // Create the UNICODE_STRING for the privilege to add
                        arrUserRights[0] = new LSA_UNICODE_STRING();
                        // Copies the privilege name into unmanaged UTF-16 memory for the LSA call.
                        arrUserRights[0].Buffer = Marshal.StringToHGlobalUni(privilegeName);
                        // Lengths are in bytes; Length leaves out the terminator and MaximumLength
                        // counts it. For example, 19 characters give Length 38 and MaximumLength
                        // 40. MaximumLength fits a ushort only for names up to 32766 characters.
                        arrUserRights[0].Length = (ushort)(privilegeName.Length * sizeof(char));
                        arrUserRights[0].MaximumLength = (ushort)((privilegeName.Length + 1) * sizeof(char));

                        // Add the privilege
                        winErrorCode = NativeMethods.LsaNtStatusToWinError(NativeMethods.LsaAddAccountRights(hPolicy, sidBuffer, arrUserRights, 1));
                        // The count of 1 matches the single-element rights array.
                        if (winErrorCode != 0)
                        {
                            Logging.LogInfo("LsaAddAccountRights failed: " + winErrorCode);
                        }
                    }
                }
                return winErrorCode;
            }
            finally
            {
                // Runs on both return and exception, releasing the SID buffer and the policy
                // handle only if they were obtained.
                if (!sidBuffer.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(sidBuffer);
                }
                if (!hPolicy.Equals(IntPtr.Zero))
                {
                    NativeMethods.LsaClose(hPolicy);
                }
            }
        }

        /// <summary>
        /// Add a user to the specified local group
        /// </summary>
        public static void AddUserToLocalGroup(string userName, string groupName)
        {
            try
            {
                // String the user name display format
                string userPath = string.Format("WinNT://{0},user", userName);
                // String the system path in form WinNT://user_PC_name,Administrators
                string groupPath = string.Format("WinNT://{0}/{1},group", Environment.MachineName, groupName);

                using (DirectoryEntry directoryEntry = new DirectoryEntry(groupPath))
                {
                    // Calls the ADSI group's Add method with the member path; CommitChanges then
                    // writes the entry.
                    directoryEntry.Invoke("Add", new object[] { userPath });
                    directoryEntry.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the bare throw keeps the original stack trace
                // for the caller.
                Logging.LogError(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Create a user group with extended permissions
        /// </summary>
        internal static void CreateUserGroupEx(string name, string description)
        {
            try
            {
                throw new NotSupportedException("Skipped action. Use Common for .NET 3.5 instead.");
            }
            catch (Exception ex)
            {
                Logging.LogError("Create user group failed: " + ex.Message);
                throw;
            }
        }

        public static void AddDomainUserToLocalGroupEx(string userNameWithDomain, string localGroupName)
        {
            try
            {
                Logging.LogInfo("User: " + userNameWithDomain);
                Logging.LogInfo("Group: " + localGroupName);

                throw new NotSupportedException("Skipped action. Use Common for .NET 3.5 instead.");
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// When privilege is null or empty, no right is granted.
        /// </summary>
        public static void CreateUserGroup(string groupName, string groupDescription, string privilege = null)
        {
            // This call is outside the try, so any exception it raises reaches the caller and the
            // privilege step does not run.
            CreateUserGroupEx(groupName, groupDescription);

            try
            {
                //Add the specified privilege
                if (!string.IsNullOrEmpty(privilege))
                {
                    // SetRight's returned error code is not checked here; only exceptions are
                    // caught and logged.
                    SetRight(groupName, privilege);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
            }
        }

        public static void CreateActiveDirectoryGroup(string groupName, string groupDescription)
        {
            try
            {
                // A DirectoryEntry with no path binds to the default directory root of the current
                // domain.
                using (DirectoryEntry directoryEntry = new DirectoryEntry()) // connect to the root directory
                {
                    // If CN=Users is missing, Find throws and the catch below logs it.
                    using (DirectoryEntry entries = directoryEntry.Children.Find("CN=Users"))
                    {
                        // Adds the entry under CN=Users; nothing is stored until CommitChanges.
                        using (DirectoryEntry group = entries.Children.Add(string.Format("CN={0}", groupName), "group"))
                        {
                            group.Properties["samAccountName"].Value = groupName;
                            group.Properties["description"].Value = groupDescription;

                            group.CommitChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the caller cannot tell whether the group
                // was created.
                Logging.LogError(ex.Message);
            }
        }

        public static bool ValidateUserCredentials(string userName, string password)
        {
            throw new NotSupportedException("Skipped action. Use Common for .NET 3.5 instead.");
        }

        public static string GetUserGuid(string userPrincipalName)
        {
            throw new NotSupportedException("Skipped action. Use Common for .NET 3.5 instead.");
        }

        /// <summary>
        /// Create a local user account
        /// </summary>
        public static bool CreateLocalUserAccount(string userName, string fullUserName, string password, string description, int userFlags)
        {
            try
            {
                DirectoryEntry computer = new DirectoryEntry(@"WinNT://localhost");

                // Children.Add creates the user entry in memory; the properties and invoked
                // methods below are written by the single CommitChanges.
                using (DirectoryEntry directoryEntry = computer.Children.Add(userName, "User"))
                {
                    directoryEntry.Properties["FullName"].Add(fullUserName);
                    directoryEntry.Invoke("SetPassword", new object[] { password });
                    // userFlags is passed through unchanged as the ADSI UserFlags bit mask.
                    directoryEntry.Invoke("Put", new object[] { "UserFlags", userFlags });
                    directoryEntry.Invoke("Put", new object[] { "Description", description });
                    directoryEntry.CommitChanges();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Returns false for any failure, including a duplicate user name or a rejected
                // password; true means CommitChanges succeeded.
                Logging.LogError(ex.Message);
                return false;
            }
        }

        public static void RenameUserGroup(string groupName, string newGroupName, string description)
        {
            try
            {
                throw new NotSupportedException("Skipped action. Use Common for .NET 3.5 instead.");
            }
            catch (Exception ex)
            {
                Logging.LogError("Rename user group failed: " + ex.Message);
                throw;
            }
        }
    }
}
