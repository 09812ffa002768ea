/*
 * Owns a block of unmanaged memory from Marshal.AllocHGlobal and frees it with FreeHGlobal when
 * the handle is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using Exception = System.Exception;
namespace ReadinessCheck
{
    internal class SafeGlobalMemoryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeGlobalMemoryHandle()
            : base(true)
        {
        }

        internal SafeGlobalMemoryHandle(byte[] data)
            : base(true)
        {
            // Allocates exactly data.Length bytes, so a null array throws before any memory is
            // taken.
            handle = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, handle, data.Length);
        }

        private SafeGlobalMemoryHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override bool ReleaseHandle()
        {
            // The base class calls this only for a handle other than zero or minus one.
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }

}
