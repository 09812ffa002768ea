/*
 * Named values for Win32 calls covering registry, token, service control, CryptoAPI, certificate
 * encoding and HTTP.sys configuration, plus fixed strings such as object identifiers and a
 * registry path. Keeping them in one place means callers in this namespace share a single
 * definition.
 */
using System;

namespace Installer.Common.Native
{
    /// <summary>
    /// Constants that are used for WinAPI calls
    /// </summary>
    class Constants
    {
        /// <summary>
        /// Predefined registry root handle, stored as UIntPtr so it is pointer-sized in both 32-bit
        /// and 64-bit processes when passed to registry calls.
        /// </summary>
        internal static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        internal static uint STANDARD_RIGHTS_READ = 0x00020000;
        internal static uint TOKEN_QUERY = 0x0008;
        /// <summary>
        /// This is static rather than const, so it is computed at type initialization from the two
        /// fields above, in textual order: 0x00020000 | 0x0008 = 0x00020008. If it were moved above
        /// them, it would combine zeros.
        /// </summary>
        internal static uint TOKEN_READ = STANDARD_RIGHTS_READ | TOKEN_QUERY;
        /// <summary>
        /// Registry access flag that selects the 64-bit registry view; OR it into the access mask.
        /// </summary>
        internal const uint KEY_WOW64_64KEY = 0x0100;
        internal const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004;
        internal const uint SDDL_REVISION_1 = 1;
        internal const uint STANDARD_RIGHTS_WRITE = 0x00020000;
        internal const string DISM_ONLINE_IMAGE = "DISM_{53BFAE52-B167-4E2F-A258-0A37B57FF845}";
        internal const int NOERROR = 0;
        internal const int ERROR_ALREADY_EXISTS = 183;
        internal const uint PRINTER_ATTRIBUTE_SHARED = 0x00000008;
        internal const uint CERT_X500_NAME_STR = 3;
        internal const uint X509_ASN_ENCODING = 0x00000001;
        internal const string XCN_OID_SUBJECT_ALT_NAME2 = "2.5.29.17";
        internal const string XCN_OID_RSASHA256RSA = "1.2.840.113549.1.1.11";
        internal const string XCN_OID_TPMS_SERVER = "1.3.6.1.4.1.20697.2.3";
        internal const string XCN_OID_TPMS_CLIENT = "1.3.6.1.4.1.20697.2.4";
        /// <summary>
        /// The c_Crypt flags form separate groups whose values overlap (c_CryptNewkeyset and
        /// c_CryptUpdateKey are both 0x8), so combine a flag only with others from the same call's
        /// set.
        /// </summary>
        internal const uint c_CryptNewkeyset = 0x00000008;
        internal const uint c_CryptDeletekeyset = 0x00000010;
        internal const uint c_CryptMachineKeyset = 0x00000020;
        internal const uint c_CryptSilent = 0x00000040;
        internal const uint c_CryptExportable = 0x00000001;
        internal const uint c_CryptUserProtected = 0x00000002;
        internal const uint c_CryptCreateSalt = 0x00000004;
        internal const uint c_CryptUpdateKey = 0x00000008;
        internal const uint c_AtKeyexchange = 1;
        internal const uint c_AtSignature = 2;
        internal const ulong c_X509CertCrlToBeSigned = 3;
        internal const ulong c_X509CertRequestToBeSigned = 4;
        internal const ulong c_X509CertToBeSigned = 2;
        internal const ulong c_X509KeygenRequestToBeSigned = 21;
        internal const string StrongCryptographicProvider = "Microsoft Strong Cryptographic Provider";
        internal const uint HTTP_INITIALIZE_CONFIG = 0x00000002;
        internal const uint HTTP_SERVICE_CONFIG_SSL_FLAG_USE_DS_MAPPER = 0x00000001;
        internal const uint HTTP_SERVICE_CONFIG_SSL_FLAG_NEGOTIATE_CLIENT_CERT = 0x00000002;
        internal const uint HTTP_SERVICE_CONFIG_SSL_FLAG_NO_RAW_FILTER = 0x00000004;
        internal const uint SERVICE_QUERY_CONFIG = 0x00000001;
        internal const uint SC_MANAGER_ALL_ACCESS = 0x000F003F;
        internal const uint SC_MANAGER_CONNECT = 0x00000001;
        internal const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        /// <summary>
        /// Passed in a service configuration field to leave that setting as it is; as a uint it has
        /// every bit set.
        /// </summary>
        internal const uint SERVICE_NO_CHANGE = 0xffffffff;
        /// <summary>
        /// This path has no hive prefix, so it must be opened beneath a root key; uacRegistryValue
        /// names the value inside it.
        /// </summary>
        internal const string uacRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
        internal const string uacRegistryValue = "EnableLUA";
    }
}
