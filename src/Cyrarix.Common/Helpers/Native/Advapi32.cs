/*
 * Win32 logon and SID lookup calls from advapi32. Each sets the last error, so after a false
 * return Marshal.GetLastWin32Error gives the cause.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Cyrarix.Common.Helpers.Native
{
    /// <summary>
    /// advapi32.dll declarations. The enums carry both the Win32 names (used here and by 002) and
    /// the short names 003 uses; each pair has one value.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class Advapi32
    {
        public enum LogonType
        {
            LOGON32_LOGON_INTERACTIVE = 2,
            LOGON32_LOGON_NETWORK = 3,
            /// <summary>
            /// Network is an alias of value 3, so either name passes the same logon type.
            /// </summary>
            Network = LOGON32_LOGON_NETWORK,
            LOGON32_LOGON_BATCH = 4,
            LOGON32_LOGON_NEW_CREDENTIALS = 9
        }

        public enum ProviderType
        {
            LOGON32_PROVIDER_DEFAULT = 0,
            LOGON32_PROVIDER_WINNT50 = 3,
            /// <summary>
            /// Default50 is an alias of value 3.
            /// </summary>
            Default50 = LOGON32_PROVIDER_WINNT50
        }

        /// <summary>
        /// On success phToken holds a token handle that the caller must release with
        /// Kernel32.CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            LogonType dwLogonType, ProviderType dwLogonProvider, out IntPtr phToken);

        /// <summary>
        /// cchName and cchReferencedDomainName pass in the buffer sizes in characters; when a
        /// buffer is too small the call fails and they return the sizes needed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LookupAccountSid(string lpSystemName, [MarshalAs(UnmanagedType.LPArray)] byte[] sid,
            StringBuilder lpName, ref uint cchName, StringBuilder referencedDomainName, ref uint cchReferencedDomainName,
            out SID_NAME_USE peUse);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LookupAccountName(string lpSystemName, string lpAccountName, IntPtr sid, out uint cbSid,
            StringBuilder referencedDomainName, out uint cchReferencedDomainName, out int peUse);

        /// <summary>
        /// pSid points to a native SID; its text form comes back through strSid.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ConvertSidToStringSid(IntPtr pSid, ref string strSid);
    }
}
