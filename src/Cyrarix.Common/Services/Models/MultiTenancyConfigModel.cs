using System;
using System.Security.Principal;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// Whether the directory is searched across trusts, and the logon handle of the signed-in user
    /// (zero: no impersonation).
    /// </summary>
    public class MultiTenancyConfigModel
    {
        public MultiTenancyConfigModel(bool isMultiTenancy, IntPtr sessionHandle)
        {
            IsMultiTenancy = isMultiTenancy;
            SessionHandle = sessionHandle;
        }

        public bool IsMultiTenancy { get; set; }

        public IntPtr SessionHandle { get; }

        /// <summary>
        /// The SID of the signed-in user's account domain; null without a logon handle.
        /// </summary>
        public string AccountDomainSid
        {
            get
            {
                if (SessionHandle == IntPtr.Zero)
                {
                    return null;
                }

                using (var identity = new WindowsIdentity(SessionHandle))
                {
                    return identity.User?.AccountDomainSid?.Value;
                }
            }
        }
    }
}
