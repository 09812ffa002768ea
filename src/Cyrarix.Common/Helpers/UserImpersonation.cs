using System;
using System.Security.Principal;
using System.Web;
using Cyrarix.Common.Logging;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// Impersonates the user who logged on to the web service. The logon handle is the one the
    /// Auth service keeps in the session; a zero handle means no impersonation.
    /// </summary>
    public class UserImpersonation
    {
        /// <summary>
        /// The session key under which the logon handle of the signed-in user is kept.
        /// </summary>
        private const string userHandleSessionKey = "CCSUserHandle";

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Impersonates the user of the given logon handle. Returns null (nothing to undo) for a
        /// zero handle.
        /// </summary>
        public static WindowsImpersonationContext ImpersonateAsLogedOnUser(IntPtr sessionHandle)
        {
            if (sessionHandle == IntPtr.Zero)
            {
                return null;
            }

            logger.Trace("ImpersonateAsLogedOnUser...");
            return WindowsIdentity.Impersonate(sessionHandle);
        }

        /// <summary>
        /// Impersonates the user whose logon handle the request's session holds. Returns null when
        /// there is no session or no handle in it.
        /// </summary>
        public static WindowsImpersonationContext ImpersonateAsLogedOnUser(HttpContext httpContext)
        {
            var handle = httpContext?.Session?[userHandleSessionKey];
            return handle is IntPtr sessionHandle ? ImpersonateAsLogedOnUser(sessionHandle) : null;
        }

        /// <summary>
        /// Reverts an impersonation; null (no impersonation) is allowed.
        /// </summary>
        public static void UnImpersonate(WindowsImpersonationContext context)
        {
            if (context == null)
            {
                return;
            }

            context.Undo();
            context.Dispose();
        }
    }
}
