/*
 * Wraps a native certificate library that ships as three DLL builds, and routes every call to the
 * one build chosen for the process. Each wrapper method checks its arguments, fills a sequential,
 * size-stamped parameter struct, and calls the chosen export through a switch on opMode. A nonzero
 * return becomes a CCCryptException, and native results, either linked lists or byte buffers, are
 * copied into managed objects. Buffers the wrapper hands in are AllocHGlobal blocks freed in
 * finally blocks, while buffers handed back are released through the matching Free export of the
 * same DLL build. The wrappers that switch on opMode call UpdateOperationMode first, because
 * opMode starts null and is read through .Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Cyrarix.Common.Native
{
    /// <summary>
    /// Static holder for the interop layouts, the three-way DllImport sets and the managed
    /// wrappers; it has no instance state, and the only mutable static field is opMode.
    /// </summary>
    public static class CCCrypt
    {
        /// <summary>
        /// One node of a native singly linked list of certificate names; GetStoresAndCertificates
        /// reads nodes with PtrToStructure and follows pNext, so Pack = 4 and the Unicode charset
        /// must match the native layout exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct CERTIFICATE
        {
            /// <summary>
            /// Marshalled from a native UTF-16 string pointer; reading the node with PtrToStructure
            /// produces a managed string copy that stays valid after the native list is freed.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCertificateName;

            /// <summary>
            /// Address of the next node; IntPtr.Zero ends the walk in GetStoresAndCertificates.
            /// </summary>
            public IntPtr pNext;
        }
        
        /// <summary>
        /// Cast to uint and stored in Createcertparam.dwKeyType; CreateCertificate rejects any
        /// value that Enum.IsDefined does not recognise, so only 1 and 2 reach native code.
        /// </summary>
        public enum KeyType : uint
        {
            AtKeyexchange = 1,
            AtSignature = 2
        }
        
        /// <summary>
        /// Copied into Createcertparam.eAlgorithm as an int-sized enum; CreateCertificate rejects
        /// values other than the two defined here.
        /// </summary>
        public enum SignatureAlgorithm
        {
            Md5 = 1,
            Sha1 = 2
        }
        
        /// <summary>
        /// Node of the native service list walked by GetServices; the two names are copied out
        /// before FreeServiceList releases the nodes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct SERVICE
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszServiceName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszDisplayName;

            public IntPtr pNext;
        }

        /// <summary>
        /// Managed copy of one SERVICE node; the empty-string defaults are always overwritten by
        /// GetServices with the marshalled native strings.
        /// </summary>
        public class Service
        {
            public string displayName = string.Empty;
            public string serviceName = string.Empty;
        }
        
        /// <summary>
        /// Node of the native store list; each store carries the head of its own nested CERTIFICATE
        /// list, so GetStoresAndCertificates runs one loop inside another.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Certificatestore
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszStoreName;

            public IntPtr pFirstCertificate;

            public IntPtr pNext;
        }

        /// <summary>
        /// Managed result for one store, with certificate names in the order the native list gave
        /// them; the list is empty when pFirstCertificate was IntPtr.Zero.
        /// </summary>
        public class CertificateStore
        {
            public string storeName = string.Empty;
            public List<string> certificates = new List<string>();
        }
        
        /// <summary>
        /// Marshalled as an int in every parameter struct; Service is the one location for which
        /// GetStoresAndCertificates demands a non-empty service name.
        /// </summary>
        public enum CertificateLocation
        {
            CurrentUser = 0,
            LocalMachine = 1,
            Service = 2
        };
        
        /// <summary>
        /// Purpose flags are separate bits combined with |, and Allpurposes is the value with no
        /// bit set; CreateCertificate rejects any byte above the OR of all five flags, which is 31,
        /// so for example ServerAuthentication|CodeSigning = 5 passes and 32 is refused.
        /// </summary>
        public const byte Allpurposes = 0;
        public const byte ServerAuthentication = 1;
        public const byte ClientAuthentication = 2;
        public const byte CodeSigning = 4;
        public const byte EmailProtection = 8;
        public const byte TimeStamping = 16;
        
        /// <summary>
        /// In/out block for GetStoreAndCertificateList: the caller sets location, service name and
        /// the listing flag, the native side fills pFirstCertStore, and the same struct must be
        /// passed back to FreeStoreAndCertificateList.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Certlistparam
        {
            /// <summary>
            /// Stamped with Marshal.SizeOf of this struct before the call, as every wrapper does
            /// for its parameter block.
            /// </summary>
            public uint dwSize;
            public CertificateLocation eLocation;
    
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszServiceName;

            /// <summary>
            /// UnmanagedType.Bool marshals as a 4-byte Win32 BOOL; GetStoresAndCertificates copies
            /// noCertificateList here, and a store with no certificates simply yields an empty
            /// certificates list.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool fDontListCerts;
    
            /// <summary>
            /// Output head of the store list; the wrapper zeroes it first so its finally block
            /// frees only a list the native call actually produced.
            /// </summary>
            public IntPtr pFirstCertStore;   
        }
        
        /// <summary>
        /// fExists and fIsValid are outputs; CertificateExistsAndIsValid reads them only after a
        /// zero return.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Checkcertparam
        {
            public uint dwSize;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCertName;
    
            public CertificateLocation eCertLocation;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCertStore;
    
            [MarshalAs(UnmanagedType.Bool)]
            public bool fExists;
    
            [MarshalAs(UnmanagedType.Bool)]
            public bool fIsValid;
        }
        
        /// <summary>
        /// Parameter block for CreateCertificate: InitializeCreateCertificateParams fills it first,
        /// the wrapper then overwrites the caller-controlled fields, and pCertificate with
        /// dwCertificateLength come back as a native buffer freed through FreeCertificateMemory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Createcertparam
        {
            public uint dwSize;
            
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCertificateName;

            public uint dwKeyType;
    
            public SignatureAlgorithm eAlgorithm;
    
            /// <summary>
            /// CreateCertificate writes only year, month, day and day of week here, so the
            /// time-of-day fields keep what InitializeCreateCertificateParams put there.
            /// </summary>
            public Systemtime stValidityEnd;
    
            public byte bPurposes;
    
            [MarshalAs(UnmanagedType.Bool)]
            public bool fIsSelfSigned;
    
            /// <summary>
            /// Position in the list returned by GetCryptographicProviders, as computed by
            /// GetStrongCryptographicProviderIndex; CreateCertificate passes -1 by default and
            /// refuses anything lower.
            /// </summary>
            public int nProviderNum;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszIssuerCertThumbPrint;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszIssuerStore;
            
            public CertificateLocation eIssuerCertLocation;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszPassword;
            
            /// <summary>
            /// Native output buffer; its byte count is dwCertificateLength, and CreateCertificate
            /// copies it before freeing it.
            /// </summary>
            public IntPtr pCertificate;
            
            public uint dwCertificateLength;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCrlDistPointUrl;
        }
        
        /// <summary>
        /// CSR request: six input strings, and two native output buffers with their lengths that
        /// CreateCertificateSigningRequest copies and then frees.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Createcsrparam
        {
            public uint dwSize;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCountryName;
            
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszStateName;
            
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCityName;
            
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszOrganizationName;
            
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszOrganizationUnitName;
            
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszCertificateName;
            
            public IntPtr pCsrContent;
            public uint dwCsrContentLen;
            public IntPtr pPrivateKeyContent;
            public uint dwPrivateKeyContentLen;
        }

        /// <summary>
        /// Mixed ownership: pPemContent and pPrivateKeyContent are AllocHGlobal blocks owned by the
        /// wrapper and freed with FreeHGlobal, while pPfxContent is returned by native code and
        /// freed with FreeCertificateMemory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Createpfxfromcsrparam
        {
            public uint dwSize;

            public IntPtr pPemContent;
            public uint dwPemContentLen;
            public IntPtr pPrivateKeyContent;
            public uint dwPrivateKeyContentLen;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszPfxPassword;

            public IntPtr pPfxContent;
            public uint dwPfxContentLen;
        }
        
        /// <summary>
        /// Node of the native provider list; GetCryptographicProviders takes only the name and
        /// pNext, and a name's position in that list is what callers use as a provider index.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Cryptprovider
        {
            public uint dwIndex;
    
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszProvider;
    
            public IntPtr pNext;
        }
        
        /// <summary>
        /// pFirstProvider is the output list head, freed by passing this same struct to
        /// FreeCryptographicProviderList.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Getcryptproviderparam
        {
            public uint dwSize;
    
            public IntPtr pFirstProvider;
        }
        
        /// <summary>
        /// pFirstService is the output list head, freed by passing this same struct to
        /// FreeServiceList.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Getserviceparam
        {
            public uint dwSize;        
            public IntPtr pFirstService;
        }
        
        /// <summary>
        /// Import request; pPfxContent is a wrapper-owned AllocHGlobal copy of the caller's bytes
        /// and dwContentLen is its byte count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct Importcertparam
        {
            public uint dwSize;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszMachineName;
            
            public IntPtr pPfxContent;
            public uint dwContentLen;
    
            public CertificateLocation eDestinationLocation;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszDestinationStore;
            
            [MarshalAs(UnmanagedType.Bool)]
            public bool fPrivateKeyExportable;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszPassword;
        }
        
        /// <summary>
        /// Field order follows the Win32 SYSTEMTIME layout: eight ushorts, 16 bytes with no
        /// padding, so Pack = 4 changes nothing here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct Systemtime
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }
        
        /// <summary>
        /// Parameter block for AddCertificateToCRL; the wrapper marshals it into its own HGlobal
        /// buffer and passes a raw pointer, and pCCCRLEntries points at a contiguous array of
        /// dwCCCRLEntryCount TagCccrlentry records.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct TagAddCertToCrLparams
        {
            public uint dwSize;
            public IntPtr pIssuerThumbPrint;
            public uint dwIssuerThumbPrintLen;
            public CertificateLocation eCertLocation;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszStoreName;
            
            public uint dwCCCRLEntryCount;
            public IntPtr pCCCRLEntries;
            public uint dwValidityPeriod;
        }
        
        /// <summary>
        /// One revoked certificate: pSerial is a separate AllocHGlobal block per entry, which is
        /// why AddCertificateToCrl keeps a managed copy of every entry in order to free each
        /// serial.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct TagCccrlentry
        {
            public uint dwSize;
            public uint dwSerialLen;
            public IntPtr pSerial;
            public Systemtime stCertValidUntil;
            public Systemtime stRevocationDate;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct TagGetCrlDecodedParams
        {
            public uint dwSize;
            public IntPtr pIssuerThumbPrint;
            public uint dwIssuerThumbPrintLen;
            public CertificateLocation eCertLocation;

            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pszStoreName;
            public uint dwCCCRLEntryCount;
            public IntPtr pCCCRLEntries;
        }
        
        /// <summary>
        /// Parameter block for GetCRL; pEncodedCRL with dwEcodedCRLLen come back as a native buffer
        /// that GetCrl copies and then releases with FreeCertificateMemory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct TagGetCrlParams
        {
            public uint dwSize;
            public IntPtr pIssuerThumbPrint;
            public uint dwIssuerThumbPrintLen;
            public CertificateLocation eCertLocation;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszStoreName;
            public uint dwValidityPeriod;
            /// <summary>
            /// Without a MarshalAs attribute a bool field in a struct still marshals as a 4-byte
            /// Win32 BOOL, the same width as the attributed flags elsewhere.
            /// </summary>
            public bool fRefreshCrl;
            public IntPtr pEncodedCRL;
            public uint dwEcodedCRLLen;
        }

        /// <summary>
        /// Every native export is declared three times: against cccrypt.dll under its own name, and
        /// against cccrypt32.dll and cccrypt64.dll through EntryPoint; opMode decides which of the
        /// three a wrapper calls.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetCustomMemoryFunctions(IntPtr pfnAlloc, IntPtr pfnFree);

        /// <summary>
        /// Only the two bitness-specific variants of this export are called, by
        /// UpdateOperationMode, as a probe for which DLL loads.
        /// </summary>
        [DllImport("cccrypt32.dll", EntryPoint = "SetCustomMemoryFunctions", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetCustomMemoryFunctions32(IntPtr pfnAlloc, IntPtr pfnFree);
        
        [DllImport("cccrypt64.dll", EntryPoint = "SetCustomMemoryFunctions", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetCustomMemoryFunctions64(IntPtr pfnAlloc, IntPtr pfnFree);

        /// <summary>
        /// Fills pParam.pFirstProvider; the wrappers treat a zero return as success and anything
        /// else as an error code.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCryptographicProviderList(ref Getcryptproviderparam pParam);

        [DllImport("cccrypt32.dll", EntryPoint = "GetCryptographicProviderList", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCryptographicProviderList32(ref Getcryptproviderparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "GetCryptographicProviderList", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCryptographicProviderList64(ref Getcryptproviderparam pParam);

        /// <summary>
        /// Must receive the same struct that the matching Get call filled, so that it can find the
        /// list head to release.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeCryptographicProviderList(ref Getcryptproviderparam pParam);

        [DllImport("cccrypt32.dll", EntryPoint = "FreeCryptographicProviderList", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeCryptographicProviderList32(ref Getcryptproviderparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "FreeCryptographicProviderList", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeCryptographicProviderList64(ref Getcryptproviderparam pParam);

        /// <summary>
        /// Fills pParam.pFirstService on a zero return.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetServiceList(ref Getserviceparam pParam);

        [DllImport("cccrypt32.dll", EntryPoint = "GetServiceList", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetServiceList32(ref Getserviceparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "GetServiceList", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetServiceList64(ref Getserviceparam pParam);

        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeServiceList(ref Getserviceparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "FreeServiceList", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeServiceList32(ref Getserviceparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "FreeServiceList", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeServiceList64(ref Getserviceparam pParam);

        /// <summary>
        /// Fills pParam.pFirstCertStore, nesting certificate lists inside store nodes unless
        /// fDontListCerts is set.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetStoreAndCertificateList(ref Certlistparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "GetStoreAndCertificateList", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetStoreAndCertificateList32(ref Certlistparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "GetStoreAndCertificateList", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetStoreAndCertificateList64(ref Certlistparam pParam);

        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeStoreAndCertificateList(ref Certlistparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "FreeStoreAndCertificateList", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeStoreAndCertificateList32(ref Certlistparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "FreeStoreAndCertificateList", CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeStoreAndCertificateList64(ref Certlistparam pParam);

        /// <summary>
        /// Prepares a Createcertparam before CreateCertificate reads it; the wrapper calls it after
        /// setting dwSize and before overwriting its own fields.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void InitializeCreateCertificateParams(ref Createcertparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "InitializeCreateCertificateParams", CallingConvention = CallingConvention.StdCall)]
        public static extern void InitializeCreateCertificateParams32(ref Createcertparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "InitializeCreateCertificateParams", CallingConvention = CallingConvention.StdCall)]
        public static extern void InitializeCreateCertificateParams64(ref Createcertparam pParam);

        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateCertificate(ref Createcertparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "CreateCertificate", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateCertificate32(ref Createcertparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "CreateCertificate", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateCertificate64(ref Createcertparam pParam);
        
        /// <summary>
        /// Private because only the wrappers hold the native buffers it releases: certificate, CSR,
        /// private key, PFX and encoded CRL outputs.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void FreeCertificateMemory(IntPtr pCertMem);
        
        [DllImport("cccrypt32.dll", EntryPoint = "FreeCertificateMemory", CallingConvention = CallingConvention.StdCall)]
        private static extern void FreeCertificateMemory32(IntPtr pCertMem);
        
        [DllImport("cccrypt64.dll", EntryPoint = "FreeCertificateMemory", CallingConvention = CallingConvention.StdCall)]
        private static extern void FreeCertificateMemory64(IntPtr pCertMem);

        /// <summary>
        /// Receives the PFX bytes through pParam.pPfxContent; this function returns no buffer to
        /// release.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ImportCertificate(ref Importcertparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "ImportCertificate", CallingConvention = CallingConvention.StdCall)]
        public static extern int ImportCertificate32(ref Importcertparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "ImportCertificate", CallingConvention = CallingConvention.StdCall)]
        public static extern int ImportCertificate64(ref Importcertparam pParam);

        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CertificateExistsAndIsValid(ref Checkcertparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "CertificateExistsAndIsValid", CallingConvention = CallingConvention.StdCall)]
        public static extern int CertificateExistsAndIsValid32(ref Checkcertparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "CertificateExistsAndIsValid", CallingConvention = CallingConvention.StdCall)]
        public static extern int CertificateExistsAndIsValid64(ref Checkcertparam pParam);
        
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateCertificateSigningRequest(ref Createcsrparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "CreateCertificateSigningRequest", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateCertificateSigningRequest32(ref Createcsrparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "CreateCertificateSigningRequest", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateCertificateSigningRequest64(ref Createcsrparam pParam);

        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreatePfxCertificateFromCsr(ref Createpfxfromcsrparam pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "CreatePfxCertificateFromCsr", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreatePfxCertificateFromCsr32(ref Createpfxfromcsrparam pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "CreatePfxCertificateFromCsr", CallingConvention = CallingConvention.StdCall)]
        public static extern int CreatePfxCertificateFromCsr64(ref Createpfxfromcsrparam pParam);

        /// <summary>
        /// Takes a raw pointer instead of ref because AddCertificateToCrl lays the struct out in
        /// its own HGlobal buffer with StructureToPtr.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int AddCertificateToCRL(IntPtr pParam);
        
        [DllImport("cccrypt32.dll", EntryPoint = "AddCertificateToCRL", CallingConvention = CallingConvention.StdCall)]
        private static extern int AddCertificateToCRL32(IntPtr pParam);
        
        [DllImport("cccrypt64.dll", EntryPoint = "AddCertificateToCRL", CallingConvention = CallingConvention.StdCall)]
        private static extern int AddCertificateToCRL64(IntPtr pParam);
        
        /// <summary>
        /// Private; GetCrl is the only caller and frees the returned pEncodedCRL.
        /// </summary>
        [DllImport("cccrypt.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int GetCRL(ref TagGetCrlParams param);

        [DllImport("cccrypt32.dll", EntryPoint = "GetCRL", CallingConvention = CallingConvention.StdCall)]
        private static extern int GetCRL32(ref TagGetCrlParams param);

        [DllImport("cccrypt64.dll", EntryPoint = "GetCRL", CallingConvention = CallingConvention.StdCall)]
        private static extern int GetCRL64(ref TagGetCrlParams param);

        /// <summary>
        /// Identifies which DLL binding is used: the unsuffixed DLL, or the explicit 32-bit or
        /// 64-bit build.
        /// </summary>
        private enum OperationMode {UseCCCrypt, UseCCCrypt32, UseCCCrypt64}
        /// <summary>
        /// Shared by every wrapper and set by UpdateOperationMode on first use; reading .Value
        /// while it is still null throws InvalidOperationException.
        /// </summary>
        private static OperationMode? opMode = null;

        /// <summary>
        /// Carries the native error code; the message text is resolved from messageFromNumber both
        /// in the base message and on every ErrorMessage read.
        /// </summary>
        public class CCCryptException : ApplicationException
        {
            private int errorCode;
            /// <summary>
            /// The dictionary indexer throws KeyNotFoundException for a code with no entry, and the
            /// catch maps that to a fixed text; for example, -3 yields "memory allocation failed"
            /// and 7 yields "unknown error code".
            /// </summary>
            private static string GetErrorMessage(int errorCode)
            {
                string errorMessage = string.Empty;
                try
                {
                    errorMessage = messageFromNumber[errorCode];
                }
                catch
                {
                    errorMessage = "unknown error code";
                }
                return errorMessage;
            }

            /// <summary>
            /// Raw value the native function returned, e.g. -10 for a missing CRL.
            /// </summary>
            public int ErrorCode 
            {
                get
                {
                    return errorCode;
                }
            }

            /// <summary>
            /// Recomputed on each read rather than stored, so it always agrees with
            /// messageFromNumber.
            /// </summary>
            public string ErrorMessage
            {
                get
                {
                    return GetErrorMessage(errorCode);
                }
            }

            /// <summary>
            /// The base message embeds both code and text, so error code -10 produces "The CCCrypt
            /// function failed with error '-10'. Message: 'crl not found'".
            /// </summary>
            public CCCryptException(int errorCode) : base(string.Format("The CCCrypt function failed with error '{0}'. Message: '{1}'", errorCode, GetErrorMessage(errorCode)))
            {
                this.errorCode = errorCode;
            }

            /// <summary>
            /// The keys are the Cccrypterr constants. A new native code needs both a constant and
            /// an entry here to get a readable message.
            /// </summary>
            private static Dictionary<int, string> messageFromNumber = new Dictionary<int, string>
            {
                {CccrypterrInvalidParams, "a parameter is invalid"},
                {CccrypterrAccessError, "a system resource like a registry key is inaccessible"},
                {CccrypterrNoMemory, "memory allocation failed"},
                {CccrypterrNoProviders, "no cryptographic providers found"},
                {CccrypterrConversionError, "conversion operation failed"},
                {CccrypterrEncodingError, "encoding of certificate content failed"},
                {CccrypterrDecodingError, "decoding of certificate content failed"},
                {CccrypterrCertError, "invalid certificate was specified"},
                {CccrypterrKeygenError, "key generation failed"},
                {CccrypterrCrlNotFound, "crl not found"},
                {CccrypterrCertStoreError, "open cert store failed"},
                {CccrypterrCertKeyError, "failed to retrieve private key"},
                {CccrypterrCrlSignError, "failed to sign or encode crl"},
                {CccrypterrAddCrlToStore, "failed to add crl to store"}
            };
        }

        /// <summary>
        /// Native failures are negative; the wrappers treat only 0 as success, so any positive
        /// return also throws and gets the unknown-code text.
        /// </summary>
        public const int CccrypterrInvalidParams = -1; 
        public const int CccrypterrAccessError = -2; 
        public const int CccrypterrNoMemory = -3; 
        public const int CccrypterrNoProviders = -4; 
        public const int CccrypterrConversionError = -5; 
        public const int CccrypterrEncodingError = -6;
        public const int CccrypterrDecodingError = -7;
        public const int CccrypterrCertError = -8;
        public const int CccrypterrKeygenError = -9;
        public const int CccrypterrCrlNotFound = -10;
        public const int CccrypterrCertStoreError = -11;
        public const int CccrypterrCertKeyError = -12;
        public const int CccrypterrCrlSignError = -13;
        public const int CccrypterrAddCrlToStore = -14;

        /// <summary>
        /// Matched case-insensitively against provider names by
        /// GetStrongCryptographicProviderIndex.
        /// </summary>
        public const string StrongCryptographicProvider = "Microsoft Strong Cryptographic Provider";

        /// <summary>
        /// Returns provider names in native list order; the strings are copied into a managed array
        /// before the finally block hands the native list back.
        /// </summary>
        public static string[] GetCryptographicProviders()
        {
            UpdateOperationMode();
            int errNum = 0;

            Getcryptproviderparam param = new Getcryptproviderparam();
            try
            {
                // Zeroed explicitly so the finally block can tell whether the native call left a
                // list that must be freed.
                param.pFirstProvider = System.IntPtr.Zero;
                param.dwSize = (uint)Marshal.SizeOf(typeof(Getcryptproviderparam));

                // There is no default branch; UpdateOperationMode always leaves opMode at one of
                // the three listed values.
                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        errNum = GetCryptographicProviderList(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        errNum = GetCryptographicProviderList32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        errNum = GetCryptographicProviderList64(ref param);
                        break;
                }

                // On failure pFirstProvider may still have been set, and the finally block frees
                // it in that case as well.
                if (errNum == 0)
                {
                    var providerPtr = param.pFirstProvider;
                    List<string> providers = new List<string>();
                    // Each node is copied with PtrToStructure and the walk moves through pNext
                    // until IntPtr.Zero; an empty list gives an empty array rather than null.
                    while (providerPtr != IntPtr.Zero)
                    {
                        Cryptprovider provider = (Cryptprovider)Marshal.PtrToStructure(providerPtr, typeof(Cryptprovider));
                        providers.Add(provider.pszProvider);
                        providerPtr = provider.pNext;
                    }
                    return providers.ToArray();
                }
                else
                {
                    throw new CCCryptException(errNum);
                }
            }
            finally
            {
                // Runs after the return array is built or after the exception is created, so the
                // native list is always released before control leaves.
                if (param.pFirstProvider != IntPtr.Zero)
                {
                    // do not re-raise exception in this finally block
                    try
                    {
                        switch (opMode.Value)
                        {
                            case OperationMode.UseCCCrypt:
                                FreeCryptographicProviderList(ref param);
                                break;
                            case OperationMode.UseCCCrypt32:
                                FreeCryptographicProviderList32(ref param);
                                break;
                            case OperationMode.UseCCCrypt64:
                                FreeCryptographicProviderList64(ref param);
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Scans the provider list front to back and returns the first case-insensitive match; for
        /// example, ["A", the name in lower case] yields 1, and no match yields -1, which is also
        /// CreateCertificate's default provider index.
        /// </summary>
        public static int GetStrongCryptographicProviderIndex()
        {
            var cryptoProviders = GetCryptographicProviders();
            for(int i=0; i<cryptoProviders.Length; i++)
            {
                if (string.Compare(cryptoProviders[i], StrongCryptographicProvider, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same pattern as GetCryptographicProviders: fill via GetServiceList, copy both strings of
        /// every node into a new Service, then free the native list in finally.
        /// </summary>
        public static List<Service> GetServices()
        {
            UpdateOperationMode();
            int errNum = 0;
            var services = new List<Service>();

            Getserviceparam param = new Getserviceparam();
            try
            {
                param.pFirstService = System.IntPtr.Zero;
                param.dwSize = (uint)Marshal.SizeOf(typeof(Getserviceparam));

                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        errNum = GetServiceList(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        errNum = GetServiceList32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        errNum = GetServiceList64(ref param);
                        break;
                }

                if (errNum == 0)
                {
                    var servicePtr = param.pFirstService;
                    while (servicePtr != IntPtr.Zero)
                    {
                        // A fresh Service per node, because the returned list holds references and
                        // reusing one object would leave every element pointing at the last node.
                        Service service = new Service();
                        SERVICE svc = (SERVICE)Marshal.PtrToStructure(servicePtr, typeof(SERVICE));
                        service.displayName = svc.pszDisplayName;
                        service.serviceName = svc.pszServiceName;
                        services.Add(service);
                        servicePtr = svc.pNext;
                    }
                    return services;
                }
                else
                {
                    throw new CCCryptException(errNum);
                }
            }
            finally
            {
                if (param.pFirstService != IntPtr.Zero)
                {
                    // do not re-raise exception in this finally block
                    try
                    {
                        switch (opMode.Value)
                        {
                            case OperationMode.UseCCCrypt:
                                FreeServiceList(ref param);
                                break;
                            case OperationMode.UseCCCrypt32:
                                FreeServiceList32(ref param);
                                break;
                            case OperationMode.UseCCCrypt64:
                                FreeServiceList64(ref param);
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Validates the location first: Enum.IsDefined rejects cast values such as
        /// (CertificateLocation)5, and Service without a name is refused before any native call.
        /// </summary>
        public static List<CertificateStore> GetStoresAndCertificates(CertificateLocation location, string strServiceName = "", bool noCertificateList = false)
        {
            UpdateOperationMode();
            if (!Enum.IsDefined(typeof(CertificateLocation), location))
            {
                throw new ArgumentException("Invalid store location defined.");
            }
            if (location == CertificateLocation.Service && string.IsNullOrEmpty(strServiceName))
            {
                throw new ArgumentException("Service name cannot be empty for store location 'Service'.");
            }
            int errNum = 0;
            var stores = new List<CertificateStore>();
            
            // The struct is filled outside the try because nothing has been allocated yet; the
            // finally block only needs to release the native store list.
            Certlistparam param = new Certlistparam();
            param.dwSize = (uint)Marshal.SizeOf(typeof(Certlistparam));
            param.fDontListCerts = noCertificateList;
            // The service name is passed for every location; it defaults to the empty string,
            // which the check above allows except for Service.
            param.pszServiceName = strServiceName;
            param.pFirstCertStore = IntPtr.Zero;
            param.eLocation = location;

            try
            {
                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        errNum = GetStoreAndCertificateList(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        errNum = GetStoreAndCertificateList32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        errNum = GetStoreAndCertificateList64(ref param);
                        break;
                }

                if (errNum == 0)
                {
                    // Outer loop over stores and inner loop over each store's certificates; all
                    // strings are copied before FreeStoreAndCertificateList releases the whole
                    // tree in finally.
                    var storePtr = param.pFirstCertStore;
                    while (storePtr != IntPtr.Zero)
                    {
                        Certificatestore store = (Certificatestore)Marshal.PtrToStructure(storePtr, typeof(Certificatestore));
                        CertificateStore certStore = new CertificateStore();
                        certStore.storeName = store.pszStoreName;
                        var certPtr = store.pFirstCertificate;
                        while (certPtr != IntPtr.Zero)
                        {
                            CERTIFICATE cert = (CERTIFICATE)Marshal.PtrToStructure(certPtr, typeof(CERTIFICATE));
                            certStore.certificates.Add(cert.pszCertificateName);
                            certPtr = cert.pNext;
                        }
                        stores.Add(certStore);
                        storePtr = store.pNext;
                    }
                    return stores;
                }
                else
                {
                    throw new CCCryptException(errNum);
                }
            }
            finally
            {
                if (param.pFirstCertStore != IntPtr.Zero)
                {
                    // do not re-raise exception in this finally block
                    try
                    {
                        switch (opMode.Value)
                        {
                            case OperationMode.UseCCCrypt:
                                FreeStoreAndCertificateList(ref param);
                                break;
                            case OperationMode.UseCCCrypt32:
                                FreeStoreAndCertificateList32(ref param);
                                break;
                            case OperationMode.UseCCCrypt64:
                                FreeStoreAndCertificateList64(ref param);
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds a certificate in native code and returns its bytes: it validates the arguments,
        /// lets InitializeCreateCertificateParams prefill the struct, overwrites the
        /// caller-controlled fields, calls CreateCertificate, copies dwCertificateLength bytes and
        /// frees the native buffer in finally.
        /// </summary>
        public static byte[] CreateCertificate(string certName, KeyType keyType, SignatureAlgorithm sigAlgorithm, DateTime validityEndTime, byte nPurposes = Allpurposes, bool isSelfsigned = true, int nProviderIndex = -1, string password = null, string issuerCertificateThumbprint = null, string issuerStoreName = null, CertificateLocation issuerLocation = CertificateLocation.LocalMachine, string pszCrlDistPointUrl = null)
        {
			UpdateOperationMode();
			byte[] content = null;

            if (string.IsNullOrEmpty(certName))
            {
                throw new ArgumentException("Certificate name cannot be empty.");
            }
            if (!Enum.IsDefined(typeof(KeyType), keyType))
            {
                throw new ArgumentException("Key type is invalid.");
            }
            if (!Enum.IsDefined(typeof(SignatureAlgorithm), sigAlgorithm))
            {
                throw new ArgumentException("Signature algorithm is invalid.");
            }
            // Rejects any end time that is not later than the current DateTime.UtcNow reading.
            if (validityEndTime <= DateTime.UtcNow)
            {
                throw new ArgumentException("Validity end time cannot be in the past.");
            }
            // Numeric bound check: since the five flags occupy bits 0 to 4, any byte at or below
            // 31 uses only known bits, e.g. EmailProtection|TimeStamping = 24 passes.
            if (nPurposes > (ServerAuthentication|ClientAuthentication|CodeSigning|EmailProtection|TimeStamping))
            {
                throw new ArgumentException("Invalid purposes bitmask specified.");
            }
            // -1 is the "no index" default, so only values below it are refused.
            if (nProviderIndex < -1)
            {
                throw new ArgumentException("Invalid purposes bitmask specified.");
            }
            // A certificate that is not self-signed needs an issuer, identified by thumbprint and
            // store; the issuer location falls back to LocalMachine.
            if (!isSelfsigned)
            {
                if (string.IsNullOrEmpty(issuerCertificateThumbprint) || string.IsNullOrEmpty(issuerStoreName))
                {
                    throw new ArgumentException("The issuer certificate thumbprint and store name cannot be empty.");
                }
            }

            int errNum = 0;

    		Createcertparam param = new Createcertparam();
            try
            {
                // dwSize is stamped before the initializer call, so the struct reaches native code
                // already carrying its managed size.
                param.dwSize = (uint)Marshal.SizeOf(typeof(Createcertparam));
                // Must run before the assignments below: fields this method never sets, such as
                // the time-of-day parts of stValidityEnd, keep the initializer's values.
                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        InitializeCreateCertificateParams(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        InitializeCreateCertificateParams32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        InitializeCreateCertificateParams64(ref param);
                        break;
                }
                param.bPurposes = nPurposes;
                param.fIsSelfSigned = isSelfsigned;
                param.nProviderNum = nProviderIndex;
                param.pszCertificateName = certName;
                param.pszIssuerCertThumbPrint = issuerCertificateThumbprint;
                param.pszIssuerStore = issuerStoreName;
                param.dwKeyType = (uint) keyType;
                param.eAlgorithm = sigAlgorithm;
                param.eIssuerCertLocation = issuerLocation;
                param.pszPassword = password;
                // Only the date is transferred; for example, 2030-03-15 14:00 gives wYear 2030,
                // wMonth 3, wDay 15 and wDayOfWeek 5 (Friday), while the 14:00 is dropped.
                param.stValidityEnd.wDay = (ushort)validityEndTime.Day;
                param.stValidityEnd.wDayOfWeek = (ushort)validityEndTime.DayOfWeek;
                param.stValidityEnd.wMonth = (ushort)validityEndTime.Month;
                param.stValidityEnd.wYear = (ushort)validityEndTime.Year;
                param.pszCrlDistPointUrl = pszCrlDistPointUrl;

                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        errNum = CreateCertificate(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        errNum = CreateCertificate32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        errNum = CreateCertificate64(ref param);
                        break;
                }

                if (errNum == 0)
                {
                    // Copies exactly dwCertificateLength bytes into a managed array before the
                    // finally block frees pCertificate.
                    content = new byte[param.dwCertificateLength];
                    Marshal.Copy(param.pCertificate, content, 0, (int)param.dwCertificateLength);
                    return content;
                }
                else
                {
                    throw new CCCryptException(errNum);
                }
            }
            finally
            {
                // Checked against zero because a failed call may return no buffer; the buffer is
                // released on both the success and the error path.
                if (param.pCertificate != System.IntPtr.Zero)
                {
                    // do not re-raise exception in this finally block
                    try
                    {
                        switch (opMode.Value)
                        {
                            case OperationMode.UseCCCrypt:
                                FreeCertificateMemory(param.pCertificate);
                                break;
                            case OperationMode.UseCCCrypt32:
                                FreeCertificateMemory32(param.pCertificate);
                                break;
                            case OperationMode.UseCCCrypt64:
                                FreeCertificateMemory64(param.pCertificate);
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Copies the caller's bytes into an HGlobal block, passes it with the destination store,
        /// location, optional machine name and password, and frees the block in finally whether or
        /// not the import succeeded.
        /// </summary>
        public static void ImportCertificate(byte[] certificate, CertificateLocation location, string storeName, bool isPrivateKeyExportable, string serverName = null, string password = null)
        {
            UpdateOperationMode();
            int errNum = 0;
            // Only null is refused; an empty array passes and is handed over with dwContentLen 0.
            if (certificate == null)
            {
                throw new ArgumentException("Certificate content cannot be null.");
            }
            if (string.IsNullOrEmpty(storeName) || !Enum.IsDefined(typeof(CertificateLocation), location))
            {
                throw new ArgumentException("Invalid store name or location defined.");
            }

            Importcertparam param = new Importcertparam();
            param.dwSize = (uint)Marshal.SizeOf(typeof(Importcertparam));
            param.fPrivateKeyExportable = isPrivateKeyExportable;
            param.pszDestinationStore = storeName;
            param.dwContentLen = (uint)certificate.Length;
            param.eDestinationLocation = location;
            // A null serverName or password marshals as a null string pointer.
            param.pszMachineName = serverName;
            param.pszPassword = password;
            try
            {
                // The allocation sits inside the try, so if it throws, pPfxContent is still
                // IntPtr.Zero and FreeHGlobal on a zero pointer does nothing.
                param.pPfxContent = Marshal.AllocHGlobal(certificate.Length);
                Marshal.Copy(certificate, 0, param.pPfxContent, certificate.Length);
                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        errNum = ImportCertificate(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        errNum = ImportCertificate32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        errNum = ImportCertificate64(ref param);
                        break;
                }
                if (errNum != 0)
                {
                    throw new CCCryptException(errNum);
                }
            }
            finally
            {
                // Unconditional, because this block is owned by the wrapper and not by the native
                // library.
                Marshal.FreeHGlobal(param.pPfxContent);
            }
        }

        /// <summary>
        /// Returns a single bool from two native flags; no native buffer comes back, so there is no
        /// try/finally here.
        /// </summary>
        public static bool CertificateExistsAndIsValid(string certName, string storeName, CertificateLocation location)
        {
            UpdateOperationMode();
            if (string.IsNullOrEmpty(certName))
            {
                throw new ArgumentException("Certificate name cannot be empty.");
            }
            if (!Enum.IsDefined(typeof(CertificateLocation), location))
            {
                throw new ArgumentException("Invalid location specified.");
            }
            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentException("Certificate name cannot be empty.");
            }
            Checkcertparam param = new Checkcertparam();
            param.dwSize = (uint)Marshal.SizeOf(typeof(Checkcertparam));
            param.pszCertName = certName;
            param.pszCertStore = storeName;
            param.eCertLocation = location;

            int errNum = 0;

            switch (opMode.Value)
            {
                case OperationMode.UseCCCrypt:
                    errNum = CertificateExistsAndIsValid(ref param);
                    break;
                case OperationMode.UseCCCrypt32:
                    errNum = CertificateExistsAndIsValid32(ref param);
                    break;
                case OperationMode.UseCCCrypt64:
                    errNum = CertificateExistsAndIsValid64(ref param);
                    break;
            }

            if (errNum == 0)
            {
                // Both flags must be set: a certificate that is found but reported as not valid
                // returns false, exactly like one that is missing.
                return (param.fExists && param.fIsValid);
            }
            else
            {
                throw new CCCryptException(errNum);
            }
        }

        /// <summary>
        /// Requests a CSR and its private key; both out arrays are copied from native buffers that
        /// are freed right after the copy.
        /// </summary>
        public static void CreateCertificateSigningRequest(string countryTwoLetterCode, string stateName, string cityName, string organizationName, string organizationUnitName, string certificateName, out byte[] csrContent, out byte[] csrPrivateKey)
        {
            UpdateOperationMode();
            // Assigned up front so that both out parameters are set on every path, as C# requires
            // before a normal return.
            csrContent = null;
            csrPrivateKey = null;
            
            // The country code must be exactly two characters: "DE" passes, while "D" and "DEU"
            // are refused.
            if (string.IsNullOrEmpty(countryTwoLetterCode) || countryTwoLetterCode.Length != 2)
            {
                throw new ArgumentException("Invalid country code specified.");
            }
            if (string.IsNullOrEmpty(stateName))
            {
                throw new ArgumentException("State name cannot be empty.");
            }
            if (string.IsNullOrEmpty(cityName))
            {
                throw new ArgumentException("City name cannot be empty.");
            }
            if (string.IsNullOrEmpty(organizationName))
            {
                throw new ArgumentException("Organization name cannot be empty.");
            }
            if (string.IsNullOrEmpty(organizationUnitName))
            {
                throw new ArgumentException("Organization name cannot be empty.");
            }
            if (string.IsNullOrEmpty(certificateName))
            {
                throw new ArgumentException("Organization name cannot be empty.");
            }
            
            Createcsrparam param = new Createcsrparam();
            param.dwSize = (uint)Marshal.SizeOf(typeof(Createcsrparam));
            param.pszCountryName = countryTwoLetterCode;
            param.pszStateName = stateName;
            param.pszCityName = cityName;
            param.pszOrganizationName = organizationName;
            param.pszOrganizationUnitName = organizationUnitName;
            param.pszCertificateName = certificateName;
            
            int errNum = 0;

            // Nothing is allocated before this call, so cleanup is needed only in the success
            // branch, where the two native buffers exist.
            switch (opMode.Value)
            {
                case OperationMode.UseCCCrypt:
                    errNum = CreateCertificateSigningRequest(ref param);
                    break;
                case OperationMode.UseCCCrypt32:
                    errNum = CreateCertificateSigningRequest32(ref param);
                    break;
                case OperationMode.UseCCCrypt64:
                    errNum = CreateCertificateSigningRequest64(ref param);
                    break;
            }
            if (errNum == 0)
            {
                try
                {
                    // Array sizes come from the native length fields; a length of 0 gives an empty
                    // array.
                    csrContent = new byte[param.dwCsrContentLen];
                    csrPrivateKey = new byte[param.dwPrivateKeyContentLen];
                    Marshal.Copy(param.pCsrContent, csrContent, 0, csrContent.Length);
                    Marshal.Copy(param.pPrivateKeyContent, csrPrivateKey, 0, csrPrivateKey.Length);
                }
                finally
                {
                    try
                    {
                        // Both native buffers are released with the same bitness-specific
                        // FreeCertificateMemory that matches the DLL that produced them.
                        switch (opMode.Value)
                        {
                            case OperationMode.UseCCCrypt:
                                FreeCertificateMemory(param.pCsrContent);
                                FreeCertificateMemory(param.pPrivateKeyContent);
                                break;
                            case OperationMode.UseCCCrypt32:
                                FreeCertificateMemory32(param.pCsrContent);
                                FreeCertificateMemory32(param.pPrivateKeyContent);
                                break;
                            case OperationMode.UseCCCrypt64:
                                FreeCertificateMemory64(param.pCsrContent);
                                FreeCertificateMemory64(param.pPrivateKeyContent);
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                throw new CCCryptException(errNum);
            }
        }

        /// <summary>
        /// Combines a signed certificate and its private key into PFX bytes: both inputs are copied
        /// into HGlobal blocks, native code returns pPfxContent, and the finally block releases the
        /// two managed blocks and the one native buffer.
        /// </summary>
        public static byte[] CreatePfxCertificateFromCsr(byte[] signedCsr, byte[] privateKey, string pfxPassword)
        {
            UpdateOperationMode();
            // Null and empty arrays are both refused for the signed data, and the private key gets
            // the same check below.
            if (signedCsr == null || signedCsr.Length == 0)
            {
                throw new ArgumentException("Signed CSR cannot be null.");
            }

            if (privateKey == null || privateKey.Length == 0)
            {
                throw new ArgumentException("Signed CSR cannot be null.");
            }

            Createpfxfromcsrparam param = new Createpfxfromcsrparam();
            try

            {
                // Convert.ToUInt32 throws OverflowException instead of wrapping if a size does not
                // fit in a uint.
                param.dwSize = Convert.ToUInt32(Marshal.SizeOf(typeof(Createpfxfromcsrparam)));
                param.pPemContent = Marshal.AllocHGlobal(signedCsr.Length);
                param.pPrivateKeyContent = Marshal.AllocHGlobal(privateKey.Length);
                param.dwPemContentLen = Convert.ToUInt32(signedCsr.Length);
                param.dwPrivateKeyContentLen = Convert.ToUInt32(privateKey.Length);
                // An empty password is sent as a null pointer rather than as an empty string.
                param.pszPfxPassword = string.IsNullOrEmpty(pfxPassword) ? null : pfxPassword;

                Marshal.Copy(signedCsr, 0, param.pPemContent, signedCsr.Length);
                Marshal.Copy(privateKey, 0, param.pPrivateKeyContent, privateKey.Length);

                int errNum = 0;
                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        errNum = CreatePfxCertificateFromCsr(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        errNum = CreatePfxCertificateFromCsr32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        errNum = CreatePfxCertificateFromCsr64(ref param);
                        break;
                }

                // dwPfxContentLen bytes are copied into a managed array before the finally block
                // frees the native buffer.
                if (errNum == 0)
                {
                    byte[] pfxCertificate = new byte[param.dwPfxContentLen];
                    Marshal.Copy(param.pPfxContent, pfxCertificate, 0, pfxCertificate.Length);
                    return pfxCertificate;
                }

                throw new CCCryptException(errNum);
            }
            finally
            {
                // The native PFX buffer goes through FreeCertificateMemory, while the two input
                // blocks go through FreeHGlobal; all three releases sit in one try whose catch
                // discards errors, so the return value or CCCryptException escapes unchanged.
                try
                {
                    if (param.pPfxContent != IntPtr.Zero)
                    {
                        switch (opMode.Value)
                        {
                            case OperationMode.UseCCCrypt:
                                FreeCertificateMemory(param.pPfxContent);
                                break;
                            case OperationMode.UseCCCrypt32:
                                FreeCertificateMemory32(param.pPfxContent);
                                break;
                            case OperationMode.UseCCCrypt64:
                                FreeCertificateMemory64(param.pPfxContent);
                                break;
                        }
                    }

                    if (param.pPemContent != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(param.pPemContent);
                    }

                    if (param.pPrivateKeyContent != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(param.pPrivateKeyContent);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds an issuer thumbprint block and an array of revocation entries in unmanaged
        /// memory, marshals the parameter struct into its own HGlobal buffer, calls
        /// AddCertificateToCRL, and frees every block it allocated in finally.
        /// </summary>
        public static void AddCertificateToCrl(CertificateLocation certLocation, string storeName, X509Certificate2 issuerCertificate, X509Certificate2Collection revokedCertificates, uint crlValidityPeriodInMinutes)
        {
            UpdateOperationMode();

            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentNullException("storeName");
            }

            if (issuerCertificate == null)
            {
                throw new ArgumentNullException("issuerCertificate");
            }

            // A null collection is treated as empty, so the count is 0 and pCCCRLEntries stays
            // IntPtr.Zero.
            if (revokedCertificates == null)
            {
                revokedCertificates = new X509Certificate2Collection();
            }

            // The period is a uint, so this branch runs only for 0; the fallback is 24 * 60 * 365
            // * 2 = 1,051,200 minutes.
            if (crlValidityPeriodInMinutes <= 0)
            {
                crlValidityPeriodInMinutes = 24 * 60 * 365 * 2; /* two years */
            }

            // All pointers start at IntPtr.Zero so the finally block can tell which allocations
            // actually happened.
            TagAddCertToCrLparams param = new TagAddCertToCrLparams();
            var buffer = IntPtr.Zero;
            param.pIssuerThumbPrint = IntPtr.Zero;
            // Managed copies of every entry are kept so that the finally block can reach each
            // entry's pSerial block, which lives outside the entries array.
            TagCccrlentry[] entries = new TagCccrlentry[revokedCertificates.Count];
            param.pCCCRLEntries = IntPtr.Zero;

            try
            {
                param.eCertLocation = certLocation;
                param.pszStoreName = storeName;
                param.dwValidityPeriod = crlValidityPeriodInMinutes;

                // GetCertHash returns the certificate's SHA-1 hash, which is passed with its
                // length as the issuer thumbprint.
                byte[] thumbPrint = issuerCertificate.GetCertHash();
                param.dwIssuerThumbPrintLen = (uint) thumbPrint.Length;
                param.pIssuerThumbPrint = Marshal.AllocHGlobal(thumbPrint.Length);
                Marshal.Copy(thumbPrint, 0, param.pIssuerThumbPrint, thumbPrint.Length);

                param.dwCCCRLEntryCount = (uint) revokedCertificates.Count;
                if (revokedCertificates.Count > 0)
                {
                    // One contiguous block for all entries, sized SizeOf(TagCccrlentry) times the
                    // count.
                    param.pCCCRLEntries = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagCccrlentry))*
                                                               revokedCertificates.Count);
                    // Offsets are computed in Int64 so the same arithmetic works in 32-bit and
                    // 64-bit processes; with Pack = 4 an entry is 48 bytes in a 64-bit process and
                    // 44 in a 32-bit one, so there the second entry starts at base + 48.
                    var entriesPtr = ((IntPtr) param.pCCCRLEntries).ToInt64();

                    for (int i = 0; i < revokedCertificates.Count; i++)
                    {
                        X509Certificate2 cert = revokedCertificates[i];
                        TagCccrlentry entry = new TagCccrlentry();
                        entry.dwSize = (uint) Marshal.SizeOf(typeof(TagCccrlentry));
                        // The expiry date text is parsed back into a DateTime under the current
                        // culture's rules, and every SYSTEMTIME field, including time of day, is
                        // filled from it.
                        DateTime validUntil = DateTime.Parse(cert.GetExpirationDateString());
                        entry.stCertValidUntil.wDay = (ushort) validUntil.Day;
                        entry.stCertValidUntil.wDayOfWeek = (ushort)validUntil.DayOfWeek;
                        entry.stCertValidUntil.wHour = (ushort) validUntil.Hour;
                        entry.stCertValidUntil.wMilliseconds = (ushort) validUntil.Millisecond;
                        entry.stCertValidUntil.wMinute = (ushort) validUntil.Minute;
                        entry.stCertValidUntil.wMonth = (ushort) validUntil.Month;
                        entry.stCertValidUntil.wSecond = (ushort) validUntil.Second;
                        entry.stCertValidUntil.wYear = (ushort) validUntil.Year;

                        byte[] serial = cert.GetSerialNumber();
                        entry.dwSerialLen = (uint) serial.Length;
                        // Each serial gets its own HGlobal block owned by this entry; the entry
                        // copy stored below is what the finally block later uses to free it.
                        entry.pSerial = Marshal.AllocHGlobal(serial.Length);
                        Marshal.Copy(serial, 0, entry.pSerial, serial.Length);
                        entries[i] = entry;

                        IntPtr structPtr = new IntPtr(entriesPtr);
                        // fDeleteOld is false because the target slot is freshly allocated memory
                        // that holds no earlier structure.
                        Marshal.StructureToPtr(entry, structPtr, false);
                        entriesPtr += Marshal.SizeOf(typeof(TagCccrlentry));
                    }
                }

                // dwSize is set last, just before the struct is copied into a buffer of exactly
                // that size, and the native function receives that buffer's address.
                param.dwSize = (uint) Marshal.SizeOf(param);
                buffer = Marshal.AllocHGlobal(Marshal.SizeOf(param));
                Marshal.StructureToPtr(param, buffer, false);

                int ret;
                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        ret = AddCertificateToCRL(buffer);
                        break;
                    case OperationMode.UseCCCrypt32:
                        ret = AddCertificateToCRL32(buffer);
                        break;
                    case OperationMode.UseCCCrypt64:
                        ret = AddCertificateToCRL64(buffer);
                        break;
                    // Covers any OperationMode value not listed above, so ret is always assigned
                    // before it is read.
                    default:
                        throw new NotImplementedException(string.Format("The operation mode '{0}' is not implemented for method call 'AddCertificateToCRL'.", opMode.Value));
                }

                if (ret != 0)
                {
                    throw new CCCryptException(ret);
                }
            }
            finally
            {
                // Releases the entry array, then each entry's serial, then the thumbprint, then
                // the parameter buffer; every step is skipped when its pointer is still zero.
                if (param.pCCCRLEntries != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(param.pCCCRLEntries);
                }

                for (int i = 0; i < entries.Length; i++)
                {
                    TagCccrlentry entry = entries[i];
                    if (entry.pSerial != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(entry.pSerial);
                    }
                }

                if (param.pIssuerThumbPrint != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(param.pIssuerThumbPrint);
                }

                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// Asks native code for the issuer's encoded CRL, with the optional refresh and validity
        /// period, copies the returned bytes, and frees the native buffer and the thumbprint block
        /// in finally.
        /// </summary>
        public static byte[] GetCrl(CertificateLocation certLocation, string storeName, X509Certificate2 issuerCertificate, uint crlValidityPeriodInMinutes, bool refreshCrl)
        {
            UpdateOperationMode();

            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentNullException("storeName");
            }

            if (issuerCertificate == null)
            {
                throw new ArgumentNullException("issuerCertificate");
            }

            // As with AddCertificateToCrl, only 0 hits this branch, and it falls back to 10
            // minutes.
            if (crlValidityPeriodInMinutes <= 0)
            {
                crlValidityPeriodInMinutes = 10; // ten minutes, least time
            }

            TagGetCrlParams param = new TagGetCrlParams();
            param.pIssuerThumbPrint = IntPtr.Zero;

            try
            {
                param.eCertLocation = certLocation;
                param.pszStoreName = storeName;
                param.dwValidityPeriod = crlValidityPeriodInMinutes;
                param.fRefreshCrl = refreshCrl;

                // The issuer is identified the same way as in AddCertificateToCrl: its SHA-1
                // certificate hash is copied into an HGlobal block.
                byte[] thumbPrint = issuerCertificate.GetCertHash();
                param.dwIssuerThumbPrintLen = (uint)thumbPrint.Length;
                param.pIssuerThumbPrint = Marshal.AllocHGlobal(thumbPrint.Length);
                Marshal.Copy(thumbPrint, 0, param.pIssuerThumbPrint, thumbPrint.Length);

                // Unlike AddCertificateToCrl, this struct is passed by ref, so the marshaller
                // copies pEncodedCRL and its length back after the call.
                param.dwSize = (uint)Marshal.SizeOf(param);

                int ret;
                switch (opMode.Value)
                {
                    case OperationMode.UseCCCrypt:
                        ret = GetCRL(ref param);
                        break;
                    case OperationMode.UseCCCrypt32:
                        ret = GetCRL32(ref param);
                        break;
                    case OperationMode.UseCCCrypt64:
                        ret = GetCRL64(ref param);
                        break;
                    default:
                        throw new NotImplementedException(string.Format("The operation mode '{0}' is not implemented for method call 'GetCRL'.", opMode.Value));
                }


                if (ret != 0)
                {
                    throw new CCCryptException(ret);
                }

                // A zero return with an empty length or a null pointer is still a failure, but it
                // raises a plain Exception because no native error code exists.
                if (param.dwEcodedCRLLen == 0)
                {
                    throw new Exception("Encoded CRL length is zero.");
                }

                if (param.pEncodedCRL == IntPtr.Zero)
                {
                    throw new Exception("Encoded CRL pointer is zero.");
                }

                // copy unmanaged buffer to managed buffer
                byte[] encodedCrl = new byte[param.dwEcodedCRLLen];
                // The managed copy is taken before the finally block frees the native buffer.
                Marshal.Copy(param.pEncodedCRL, encodedCrl, 0, encodedCrl.Length);

                return encodedCrl;
            }
            finally
            {
                // The native CRL buffer is freed whenever it was set, including when one of the
                // checks above threw.
                if (param.pEncodedCRL != IntPtr.Zero)
                {
                    switch (opMode.Value)
                    {
                        case OperationMode.UseCCCrypt:
                            FreeCertificateMemory(param.pEncodedCRL);
                            break;
                        case OperationMode.UseCCCrypt32:
                            FreeCertificateMemory32(param.pEncodedCRL);
                            break;
                        case OperationMode.UseCCCrypt64:
                            FreeCertificateMemory64(param.pEncodedCRL);
                            break;
                        default:
                            throw new NotImplementedException(string.Format("The operation mode '{0}' is not implemented for method call 'FreeCertificateMemory'.", opMode.Value));

                    }
                }

                if (param.pIssuerThumbPrint != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(param.pIssuerThumbPrint);
                }
            }
        }

        /// <summary>
        /// Runs its body only while opMode is null, so the first caller fixes the mode for the
        /// whole process.
        /// </summary>
        private static void UpdateOperationMode()
        {
            if (opMode == null)
            {
                try
                {
                    // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, which selects
                    // the matching explicit DLL build.
                    if (IntPtr.Size == 8)
                    {
                        // The call is a probe with zero pointers: its bool result is ignored, and
                        // only whether it throws, for example because the DLL or entry point
                        // cannot be loaded, decides the mode.
                        SetCustomMemoryFunctions64(IntPtr.Zero, IntPtr.Zero);
                        opMode = OperationMode.UseCCCrypt64;
                    }
                    else
                    {
                        SetCustomMemoryFunctions32(IntPtr.Zero, IntPtr.Zero);
                        opMode = OperationMode.UseCCCrypt32;
                    }
                }
                catch (Exception)
                {
                    // Falls back to cccrypt.dll without probing it, so if that DLL is missing the
                    // failure shows up at the first real native call.
                    opMode = OperationMode.UseCCCrypt;
                }
            }
        }
    }
}
