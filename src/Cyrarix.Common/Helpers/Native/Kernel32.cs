/*
 * Declares kernel32's CloseHandle for releasing native handles such as logon tokens.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyrarix.Common.Helpers.Native
{
    /// <summary>
    /// kernel32.dll declarations.
    /// </summary>
    public static class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
