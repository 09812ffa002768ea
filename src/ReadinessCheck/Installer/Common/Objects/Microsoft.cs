/*
 * Declares value types laid out for native Windows calls: a SYSTEMTIME-shaped date record,
 * certificate and crypto blobs that own unmanaged buffers, and an HTTP API version pair. The blob
 * types pair a length with a pointer and release the pointer in Dispose, so whoever fills a
 * pointer owns the single Dispose call for it. CERT_EXTENSION nests a CRYPTOAPI_BLOB, and its
 * Dispose releases that blob before its own object id.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using ReadinessCheck;

namespace Installer.Common.Objects
{
    /// <summary>
    /// The fields keep the Win32 SYSTEMTIME order, with wDayOfWeek before wDay. C# structs default
    /// to sequential layout, so reordering the fields would misplace every later field when the
    /// struct is marshaled.
    /// </summary>
    public struct SYSTEM_TIME
    {
        public UInt16 wYear;
        public UInt16 wMonth;
        public UInt16 wDayOfWeek;
        public UInt16 wDay;
        public UInt16 wHour;
        public UInt16 wMinute;
        public UInt16 wSecond;
        public UInt16 wMilliseconds;

        public SYSTEM_TIME(DateTime dt)
        {
            wYear = (UInt16)dt.Year;
            wMonth = (UInt16)dt.Month;
            wDay = (UInt16)dt.Day;
            // DayOfWeek casts to its enum number, Sunday 0 through Saturday 6, so a Wednesday
            // stores 3.
            wDayOfWeek = (UInt16)dt.DayOfWeek;
            wHour = (UInt16)dt.Hour;
            wMinute = (UInt16)dt.Minute;
            wSecond = (UInt16)dt.Second;
            wMilliseconds = (UInt16)dt.Millisecond;
        }
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa378142(v=vs.85).aspx
    // typedef struct _CERT_NAME_BLOB {
    //   DWORD cbData;
    //   BYTE  *pbData;
    // } CERT_NAME_BLOB, CERT_RDN_VALUE_BLOB, *PCERT_NAME_BLOB, *PCERT_RDN_VALUE_BLOB;
    internal struct CERT_NAME_BLOB : IDisposable
    {
        internal int _cbData;
        // copied to unmanaged memory
        internal SafeGlobalMemoryHandle _pbData;

        internal CERT_NAME_BLOB(int cb, SafeGlobalMemoryHandle handle)
        {
            _cbData = cb;
            _pbData = handle;
        }

        /// <summary>
        /// The length is taken from the same array, so after this call _cbData matches the bytes
        /// just wrapped.
        /// </summary>
        internal void CopyData(byte[] encodedName)
        {
            _pbData = new SafeGlobalMemoryHandle(encodedName);
            _cbData = encodedName.Length;
        }

        public void Dispose()
        {
            // Nulling the field after disposal makes a repeat call on the same variable do
            // nothing; a copied struct still holds its own reference.
            if (_pbData != null)
            {
                _pbData.Dispose();
                _pbData = null;
            }
        }
    }

    internal struct LSA_UNICODE_STRING : IDisposable
    {
        public UInt16 Length;
        public UInt16 MaximumLength;
        // copied to unmanaged memory
        public IntPtr Buffer;

        public void Dispose()
        {
            // Buffer must come from Marshal.AllocHGlobal; FreeHGlobal ignores a zero pointer.
            Marshal.FreeHGlobal(Buffer);
        }
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa381414(v=vs.85).aspx
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CRYPTOAPI_BLOB : IDisposable
    {
        internal UInt32 cbData;
        // copied
        internal IntPtr pbData;

        public void Dispose()
        {
            // free pbData
            Marshal.FreeHGlobal(pbData);
        }
    }

    //https://msdn.microsoft.com/en-us/library/windows/desktop/aa378067(v=vs.85).aspx
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CERT_EXTENSION : IDisposable
    {
        internal IntPtr pszObjId;
        internal bool fCritical;
        internal CRYPTOAPI_BLOB Value;

        public void Dispose()
        {
            // dispose Value
            Value.Dispose();

            // free objId
            Marshal.FreeHGlobal(pszObjId);
        }
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa376026(v=vs.85).aspx
    internal struct CERT_EXTENSIONS : IDisposable
    {
        internal UInt32 cExtension;
        // a few copies
        internal IntPtr rgExtension;

        /// <summary>
        /// Only the array block is released here. The CERT_EXTENSION entries inside it are not
        /// disposed, so their object ids and value buffers need freeing separately.
        /// </summary>
        public void Dispose()
        {
            // free rgExtension
            Marshal.FreeHGlobal(rgExtension);
        }
    }

    /// <summary>
    /// Pack = 2 keeps the two 16-bit fields in one four-byte block, matching the native version
    /// struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct HTTPAPI_VERSION
    {
        internal UInt16 HttpApiMajorVersion;
        internal UInt16 HttpApiMinorVersion;

        internal HTTPAPI_VERSION(UInt16 majorVersion, UInt16 minorVersion)
        {
            HttpApiMajorVersion = majorVersion;
            HttpApiMinorVersion = minorVersion;
        }
    }
}
