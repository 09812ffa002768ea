using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;

namespace Installer.Common.Native
{
    using Installer.Common.Objects;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// NativeMethods for Win32 API calls
    /// </summary>
    public partial class NativeMethods
    {
        /// <summary>
        /// Names the CryptoAPI certificate library. CertStrToName, both
        /// CertCreateSelfSignCertificate overloads, CertOpenStore,
        /// CertGetCertificateContextProperty and CryptSignAndEncodeCertificate spell "Crypt32.dll"
        /// out directly, so changing this constant moves none of them. Windows matches module names
        /// without regard to case, so "Crypt32.dll" and "crypt32.dll" load the same file.
        /// CertStrToName and CertGetCertificateContextProperty are meant to be called twice. The
        /// first call passes a null or empty buffer to learn the byte count in the size argument.
        /// The second call passes a buffer of that size. A failed call returns false or a null
        /// handle, and the reason is read with Marshal.GetLastWin32Error because these imports set
        /// SetLastError.
        /// </summary>
        private const string Crypt32 = "Crypt32.dll";

        private const string Advapi32 = "advapi32.dll";

        /// <summary>
        /// Names the kernel library for the LocalAlloc import. GetVersionEx, MoveFileEx,
        /// GetProductInfo and GetLastError spell "kernel32.dll" out directly, so editing this
        /// constant does not affect them. Memory returned by LocalAlloc belongs to the caller and
        /// is released with LocalFree, not Marshal.FreeHGlobal semantics assumed by other code. A
        /// zero return means the allocation failed. GetVersionEx reads only as many fields as the
        /// size member of the passed structure announces, so that member must be set to the
        /// marshalled size of OSVERSIONINFOEX before the call. For imports declared with
        /// SetLastError = true, read the error with Marshal.GetLastWin32Error. The runtime may make
        /// its own native calls between the import and a later call to the GetLastError import
        /// above, which can replace the value.
        /// </summary>
        private const string Kernel32 = "kernel32.dll";

        /// <summary>
        /// Names the Windows Installer library. These imports return a Win32 error code as their
        /// result instead of through the thread's last error, so compare the return value itself
        /// with zero (ERROR_SUCCESS). Buffer sizes for MsiGetProductInfo, MsiGetPatchInfoEx and
        /// MsiRecordGetString are counted in characters, not bytes. On input the count includes
        /// room for the terminating null. On output it excludes the null. When the buffer is too
        /// small, the call returns ERROR_MORE_DATA and sets the count to the needed length without
        /// the null. For example, if the reply is 38 characters, the StringBuilder needs a capacity
        /// of at least 39 on the retry. MsiEnumRelatedProducts writes a product code into
        /// lpProductBuf, so that buffer needs room for 38 characters plus the null. Call it with
        /// index 0, 1, 2 and so on until it returns ERROR_NO_MORE_ITEMS. MsiQueryFeatureState
        /// returns an INSTALLSTATE directly and sets no error code.
        /// </summary>
        private const string Msi = "msi.dll";

        /// <summary>
        /// Names the HTTP Server API library. HttpInitialize must succeed before
        /// HttpSetServiceConfiguration or HttpDeleteServiceConfiguration is called. Each successful
        /// HttpInitialize is matched by an HttpTerminate that passes the same flags. Each of these
        /// calls returns its error code as the result, zero on success, so the result is what to
        /// check. For the two configuration calls, the length argument is the byte size of the
        /// unmanaged structure pConfigInformation points at, normally Marshal.SizeOf of the
        /// matching config type. That structure and any strings or blobs it points to must stay
        /// pinned or allocated until the call returns.
        /// </summary>
        private const string Http = "httpapi.dll";

        /// <summary>
        /// Names the user interface library for ExitWindowsEx. A true return means only that the
        /// request was started; the restart or shutdown then happens asynchronously, so code after
        /// the call may still run. Restarting or shutting down requires the calling process to hold
        /// the shutdown privilege, enabled on its token, or the call fails and
        /// Marshal.GetLastWin32Error reports access denied. The lowercase constant name is the one
        /// the import refers to, so a rename must change both.
        /// </summary>
        private const string user32 = "user32.dll";

        /// <summary>
        /// Names the spooler library; its file extension is .drv, not .dll, and the loader needs it
        /// spelled as written. Most spooler imports below use Unicode, but SetPrinter is bound to
        /// the ANSI entry point SetPrinterA. Any strings inside a structure passed through its
        /// pPrinter pointer must therefore be ANSI, while structures handed to AddPrinter or
        /// GetPrinter use Unicode strings. EnumPrinters, EnumPorts and GetPrinter follow the
        /// two-call pattern. First call with a zero buffer and zero size; it fails with
        /// ERROR_INSUFFICIENT_BUFFER and sets pcbNeeded. Then allocate that many bytes and call
        /// again. The count returned in pcReturned says how many fixed-size structures begin the
        /// buffer; the strings they point to sit later in the same block, so the block must outlive
        /// every read of those strings. OpenPrinter handles are closed with ClosePrinter, and
        /// DeletePrinter only marks the printer for deletion; it disappears once its last open
        /// handle is closed.
        /// </summary>
        private const string winspool = "winspool.drv";

        /// <summary>
        /// The GetVersionEx function obtains extended information about the version of the operating system that is currently running.
        /// </summary>
        /// <param name="osVersionInfo">Reference to OSVERSIONINFOEX class</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport("kernel32.dll")]
        internal static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Moves an existing file or a directory, including its children.
        /// </summary>
        /// <param name="lpExistingFileName">Name of the existing file</param>
        /// <param name="lpNewFileName">New name of the file</param>
        /// <param name="dwFlags">Flags</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// The GetProductInfo function retrieves the product type for the operating system on the local computer, and maps the type to the product types supported by the specified operating system
        /// </summary>
        /// <param name="dwOSMajorVersion">The major version of the operating system</param>
        /// <param name="dwOSMinorVersion">The minor version of the operating system</param>
        /// <param name="dwSpMajorVersion">The major version of the service pack installed on the system. For more information, see OSVERSIONINFOEX</param>
        /// <param name="dwSpMinorVersion">The minor version of the service pack installed on the system. For more information, see OSVERSIONINFOEX</param>
        /// <param name="pdwReturnedProductType">Pointer to a variable that receives the product type</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport("kernel32.dll")]
        internal static extern bool GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, out int pdwReturnedProductType);

        /// <summary>
        /// Retrieves the calling thread's last-error code value. The last-error code is maintained on a per-thread basis. Multiple threads do not overwrite each other's last-error code.
        /// </summary>
        /// <returns>The calling thread's last-error code</returns>
        [DllImport("kernel32.dll")]
        internal static extern int GetLastError();

        /// <summary>
        /// The LocalAlloc function allocates the specified number of bytes from the heap.
        /// </summary>
        /// <param name="uFlags">Allocation flags</param>
        /// <param name="sizetdwBytes">Size, in bytes, to allocate</param>
        /// <returns>If successful, returns the pointer</returns>
        [DllImport(Kernel32, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr LocalAlloc([In] uint uFlags, [In] IntPtr sizetdwBytes);

        /// <summary>
        /// The ConvertStringSecurityDescriptorToSecurityDescriptor function converts a string-format 
        /// security descriptor into a valid, functional security descriptor. This function
        /// can also obtain a pointer to and the size of the security descriptor.
        /// </summary>
        /// <param name="stringSecurityDescriptor">string-formatted security descriptor.</param>
        /// <param name="stringSdRevision">The revision level of the StringSecurityDescriptor string.</param>
        /// <param name="securityDescriptor">A pointer to a variable that receives a pointer to the converted security descriptor.</param>
        /// <param name="securityDescriptorSize">A pointer to a variable that receives the size, in bytes, of the converted security descriptor. This parameter can be IntPtr.Zero if it is not required.</param>
        /// <returns>true indicates success.  false indicates an error.</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(
            string stringSecurityDescriptor,
            uint stringSdRevision,
            out IntPtr securityDescriptor,
            out uint securityDescriptorSize);

        /// <summary>
        /// The OpenSCManager function establishes a connection to the service control manager on the specified computer and opens the specified service control manager database.
        /// </summary>
        /// <param name="lpMachineName">Name of the target computer</param>
        /// <param name="lpDatabaseName">Name of the service control manager database. This parameter should be set to SERVICES_ACTIVE_DATABASE</param>
        /// <param name="dwDesiredAccess">Access to the service control manager</param>
        /// <returns>The return value is a handle to the specified service control manager database.</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

        /// <summary>
        /// Opens an existing service.
        /// </summary>
        /// <param name="hScManager">Handle to the service control manager database</param>
        /// <param name="lpServiceName">Name of the service to open</param>
        /// <param name="dwDesiredAccess">Access to the service</param>
        /// <returns>The return value is a handle to the service.</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr OpenService(IntPtr hScManager, string lpServiceName, uint dwDesiredAccess);

        /// <summary>
        /// The ChangeServiceConfig function changes the configuration parameters of a service.
        /// </summary>
        /// <param name="hService">Pointer to the handle of the service</param>
        /// <param name="dwServiceType">Type of service </param>
        /// <param name="dwStartType">When to start the service</param>
        /// <param name="dwErrorControl">Severity of the error, and action taken, if the service fails to start</param>
        /// <param name="lpBinaryPathName">Path to the service binary file</param>
        /// <param name="lpLoadOrderGroup">Pointer to a null-terminated string that names the load ordering group of which this service is a member</param>
        /// <param name="lpdwTagId">Pointer to a variable to receive a tag value</param>
        /// <param name="lpDependencies">Pointer to a double null-terminated array of null-separated names of services</param>
        /// <param name="lpServiceStartName">Pointer to a null-terminated string that specifies the name of the account under which the service should run</param>
        /// <param name="lpPassword">Pointer to a null-terminated string that contains the password for the account name specified</param>
        /// <param name="lpDisplayName">Pointer to a null-terminated string to be used by user interface programs to identify the service</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool ChangeServiceConfig(
            IntPtr hService,
            uint dwServiceType,
            uint dwStartType,
            uint dwErrorControl,
            string lpBinaryPathName,
            string lpLoadOrderGroup,
            IntPtr lpdwTagId,
            string lpDependencies,
            string lpServiceStartName,
            string lpPassword,
            string lpDisplayName);

        /// <summary>
        /// Closes a handle to a service control manager or service object.
        /// </summary>
        /// <param name="hScObject">Pointer to the handle of the service</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CloseServiceHandle(IntPtr hScObject);

        /// <summary>
        /// The LookupAccountName function accepts the name of a user and retrieves a security identifier (SID) for that user, as well as other information used in auditing.
        /// </summary>
        /// <param name="lpSystemName">Specifies the name of the computer on which to look up the account name.</param>
        /// <param name="lpAccountName">Pointer to a null-terminated character string that specifies the account name of the user to look up</param>
        /// <param name="psid">Pointer to a variable that receives a SID for the user</param>
        /// <param name="cbsid">Pointer to a variable that specifies the size, in bytes, of the buffer pointed to by the Sid parameter</param>
        /// <param name="domainName">Pointer to a buffer that receives the name of the domain in which the user account was found</param>
        /// <param name="cbdomainLength">Pointer to a variable that specifies the size, in bytes, of the buffer pointed to by the referencedDomainName parameter</param>
        /// <param name="use">Pointer to a variable that receives a SID_NAME_USE value that indicates the type of the account</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LookupAccountName(
            string lpSystemName,
            string lpAccountName,
            IntPtr psid,
            ref int cbsid,
            StringBuilder domainName,
            ref int cbdomainLength,
            ref int use);

        /// <summary>
        /// Validates the SID.
        /// </summary>
        /// <param name="pSid">Pointer to the SID structure to validate</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = false)]
        internal static extern bool IsValidSid(IntPtr pSid);

        /// <summary>
        /// The LsaOpenPolicy function opens a handle to the Policy object on a local or remote system. The handle returned is used in subsequent calls to Local Security Authority (LSA) functions which require a Policy object handle.
        /// </summary>
        /// <param name="systemName">Pointer to an LSA_UNICODE_STRING structure specifying the name of the target system</param>
        /// <param name="objectAttributes">Pointer to an initialized LSA_OBJECT_ATTRIBUTES structure that specifies the attributes to apply to the Policy object, and the SQoS information to apply to the security tracking mode</param>
        /// <param name="desiredAccess">ACCESS_MASK that specifies the requested access rights for the handle to the Policy object.</param>
        /// <param name="policyHandle">Pointer to an LSA_HANDLE structure which receives the Policy object handle</param>
        /// <returns>An NTSTATUS code</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = false)]
        internal static extern uint LsaOpenPolicy(
            ref LSA_UNICODE_STRING systemName, 
            ref LSA_OBJECT_ATTRIBUTES objectAttributes, 
            int desiredAccess, 
            out IntPtr policyHandle);

        /// <summary>
        /// Translates an NTSTATUS code returned by any of the LSA functions to a value returned by the GetLastError function. 
        /// </summary>
        /// <param name="status">NTSTATUS code that specifies the error condition</param>
        /// <returns>The corresponding Win32-based error code</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = false)]
        internal static extern uint LsaNtStatusToWinError(uint status);

        /// <summary>
        /// Adds an account to a user right.
        /// </summary>
        /// <param name="policyHandle">LSA_HANDLE structure that specifies the Policy object.</param>
        /// <param name="accountSid">Pointer to the SID structure that identifies the account</param>
        /// <param name="userRights">Pointer to an LSA_UNICODE_STRING structure that specifies the user right to assign to the accounts</param>
        /// <param name="countOfRights">Count of LSA_UNICODE_STRING structures pointed to by the userRights parameter</param>
        /// <returns>An NTSTATUS code</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint LsaAddAccountRights(
            IntPtr policyHandle, 
            IntPtr accountSid,
            LSA_UNICODE_STRING[] userRights,
            uint countOfRights);

        /// <summary>
        /// Closes an LSA policy handle.
        /// </summary>
        /// <param name="objectHandle">LSA_HANDLE structure returned by a previous call to the LsaOpenPolicy function</param>
        /// <returns>An NTSTATUS code</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = false)]
        internal static extern uint LsaClose(IntPtr objectHandle);

        /// <summary>
        /// The FreeSid function frees a security identifier (SID) previously allocated by using the AllocateAndInitializeSid function.
        /// </summary>
        /// <param name="pSid">Pointer to the SID structure to free</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = false)]
        internal static extern IntPtr FreeSid(IntPtr pSid);

        /// <summary>
        /// Unmanaged function used to get a handle for a container within a Cryptographic Service Provider (CSP).
        /// </summary>
        /// <param name="hProv">A pointer to a variable that receives a handle of a CSP.</param>
        /// <param name="pszContainer">A pointer to a null-terminated string that names the key container requested.</param>
        /// <param name="pszProvider">A pointer to a null-terminated string that contains the name of the requested cryptographic service provider (CSP). If this parameter is null, the user's default CSP is used. </param>
        /// <param name="dwProvType">Specifies the provider type of the CSP to be acquired. Use the CryptEnumProviders function to enumerate the available types and names of the installed CSP.</param>
        /// <param name="dwFlags">A bit flag that specifies options for the acquisition.</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CryptAcquireContext(
            ref IntPtr hProv,
            [MarshalAs(UnmanagedType.LPWStr)] string pszContainer,
            [MarshalAs(UnmanagedType.LPWStr)] string pszProvider,
            uint dwProvType,
            uint dwFlags);

        /// <summary>
        /// Unmanaged function used to release a handle to a provider.
        /// </summary>
        /// <param name="providerContext">Specifies a CSP handle in the form of an HCRYPTPROV.</param>
        /// <param name="flags">Currently not used and should be set to zero.</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CryptReleaseContext(IntPtr providerContext, int flags);

        /// <summary>
        /// The CryptEnumProviders function retrieves the first or next cryptographic service provider (CSP) that is available on the local computer. The function can also retrieve the first or next CSP that is installed in any operating system smart card.
        /// </summary>
        /// <param name="dwIndex">Enumeration index of the first or next CSP to retrieve</param>
        /// <param name="pdwReserved">Reserved by Microsoft</param>
        /// <param name="dwFlags">Action to be taken</param>
        /// <param name="pdwProvType">Pointer to the variable to receive the CSP's provider type</param>
        /// <param name="pszProvName">Pointer to a buffer that receives the name of the enumerated CSP</param>
        /// <param name="pcbProvName">Pointer to a DWORD value that specifies the size, in bytes, of the buffer pointed to by the pszProvName parameter</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CryptEnumProviders(int dwIndex, IntPtr pdwReserved, int dwFlags, ref int pdwProvType, StringBuilder pszProvName, ref int pcbProvName);

        /// <summary>
        /// The PrintUIEntry function performs tasks related to printers and print drivers. 
        /// </summary>
        /// <param name="hwnd">Window handle</param>
        /// <param name="hinst">Instance handle</param>
        /// <param name="lpszCmdLine">Pointer to a null-terminated ANSI or Unicode string</param>
        /// <param name="nCmdShow">Command-display type</param>
        /// <returns>Return value</returns>
        [DllImport("printui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int PrintUIEntry(IntPtr hwnd, IntPtr hinst, string lpszCmdLine, int nCmdShow);

        /// <summary>
        /// The InstHelper function performs tasks related to printers and installing drivers. 
        /// </summary>
        /// <param name="hwnd">Window handle</param>
        /// <param name="hinst">Instance handle</param>
        /// <param name="lpszCmdLine">Pointer to a null-terminated ANSI or Unicode string</param>
        /// <param name="nCmdShow">Command-display type</param>
        [DllImport("TPWPMon.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void InstHelper(IntPtr hwnd, IntPtr hinst, string lpszCmdLine, int nCmdShow);

        /// <summary>
        /// The MsiQueryFeatureState function is used to query the state of a single advertised feature of a product.
        /// </summary>
        /// <param name="szProdcutCode">String that contains the package product code or package patch code of the component.</param>
        /// <param name="szFeature">String that specifies the name of the feature. This string can contain up to 38 characters, including string terminating character.</param>
        /// <returns>The following return values are valid, although not every value can be returned under all circumstances.</returns>
        [DllImport(Msi, CharSet = CharSet.Unicode)]
        internal static extern INSTALLSTATE MsiQueryFeatureState(string szProdcutCode, string szFeature);

        /// <summary>
        /// The MsiEnumRelatedProducts function enumerates the products with a specified upgrade code.
        /// </summary>
        /// <param name="lpUpgradeCode">Pointer to a null-terminated string that contains the GUID of the related products to be enumerated.</param>
        /// <param name="dwReserved">Reserved; must be zero.</param>
        /// <param name="iProductIndex">Index of the product to be returned</param>
        /// <param name="lpProductBuf">Pointer to a buffer that receives product codes.</param>
        /// <returns>If the function succeeds, the return value is ERROR_SUCCESS.</returns>
        [DllImport(Msi, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int MsiEnumRelatedProducts(string lpUpgradeCode, int dwReserved, int iProductIndex, StringBuilder lpProductBuf);

        /// <summary>
        /// The MsiRecordGetString function returns the character data in a record field.
        /// </summary>
        /// <param name="hRecord">Handle to a record.</param>
        /// <param name="iField">Index of field in record.</param>
        /// <param name="szValueBuf">Pointer to buffer in which to return the field character data.</param>
        /// <param name="pcchValueBuf">Number of characters including the null terminating character for the buffer returned.</param>
        /// <returns>If successful, the return value is ERROR_SUCCESS.</returns>
        [DllImport(Msi, CharSet = CharSet.Unicode)]
        internal static extern int MsiRecordGetString(uint hRecord, int iField, StringBuilder szValueBuf, ref int pcchValueBuf);

        /// <summary>
        /// The MsiGetProductInfo function returns product information for an advertised product or a product that is completely installed.
        /// </summary>
        /// <param name="product">Pointer to a null-terminated string that contains the product code or product patch code of the product to be queried.</param>
        /// <param name="property">Name of the property for which to retrieve information.</param>
        /// <param name="valueBuf">Pointer to a buffer that receives the requested property's value.</param>
        /// <param name="cchValueBuf">On input, the size, in characters, of the buffer specified in the valueBuf parameter. On output, the size of the returned property value, not including the terminating null character.</param>
        /// <returns>The following return values are possible.</returns>
        [DllImport(Msi, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref int cchValueBuf);

        /// <summary>
        /// The MsiGetPatchInfoEx function obtains information about a patch that is applied to a managed product, and retrieves information about a patch or an upgrade code for a squished patch or MSI that is applied to a managed product using Windows Installer 5.0 or later versions.
        /// </summary>
        /// <param name="szPatchCode">String that contains the product patch code or upgrade code to query.</param>
        /// <param name="szProductCode">String that contains the product code of a specific product instance to query.</param>
        /// <param name="szUserSid">This parameter is reserved and must be NULL.</param>
        /// <param name="dwContext">A bit-field value that specifies whether the product code is for a per-user managed installation, a per-machine managed installation, or a user unmanaged installation.</param>
        /// <param name="szProperty">Name of the property to be returned for the specified patch or upgrade code.</param>
        /// <param name="lpValue">Pointer to a buffer that receives the requested property value.</param>
        /// <param name="pcchValue">On entry, this parameter contains a pointer to the size, in characters, of the buffer specified in the valueBuf parameter.</param>
        /// <returns>If the function succeeds, the return value is ERROR_SUCCESS.</returns>
        [DllImport(Msi, CharSet = CharSet.Unicode)]
        internal static extern int MsiGetPatchInfoEx(
            string szPatchCode,
            string szProductCode,
            string szUserSid,
            int dwContext,
            string szProperty,
            [Out]StringBuilder lpValue,
            ref int pcchValue);

        /// <summary>
        /// Adds a printer
        /// </summary>
        /// <param name="pName">Pointer to a null-terminated string that specifies the server on which the printer is to be installed. </param>
        /// <param name="level">Value that specifies the structure type in the buffer that the pPrinter parameter points to.</param>
        /// <param name="pPrinter">Pointer to a buffer that specifies a PRINTER_INFO_2 structure that identifies the settings associated with a printer.</param>
        /// <returns>If the function succeeds, the return value is a handle to the printer.</returns>
        [DllImport(winspool, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr AddPrinter(string pName, uint level, [In] ref PrinterInfo pPrinter);

        /// <summary>
        /// Closes the specified printer object.
        /// </summary>
        /// <param name="hPrinter">Handle to the printer object to be closed.</param>
        /// <returns>If the function succeeds, the return value is nonzero.</returns>
        [DllImport(winspool)]
        internal static extern int ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// The GetPrinter function retrieves information about a specified printer.
        /// </summary>
        /// <param name="hPrinter">Handle identifying the printer object.</param>
        /// <param name="dwLevel">Specifies the version of the printer information structure that the buffer pointed to by the pPrinter parameter is to receive.</param>
        /// <param name="pPrinter">Pointer to a buffer that receives a structure that identifies the printer.</param>
        /// <param name="dwBuf">Specifies the size, in bytes, of the buffer pointed to by the pPrinter parameter.</param>
        /// <param name="dwNeeded">Pointer to a value that receives the number of bytes copied if the structure returned successfully. </param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(winspool, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool GetPrinter(IntPtr hPrinter, uint dwLevel, IntPtr pPrinter, uint dwBuf, ref uint dwNeeded);

        /// <summary>
        /// The OpenPrinter function retrieves a handle identifying the specified printer, print server, or print job object.
        /// </summary>
        /// <param name="pPrinterName">Pointer to a null-terminated string that specifies the name of the printer, print server, or print job object to retrieve a handle for.</param>
        /// <param name="phPrinter">Points to a variable that receives the handle, whose type depends on the value of the pPrinterName parameter.</param>
        /// <param name="pDefault">Pointer to a PRINTER_DEFAULTS structure containing the data type, device mode, and desired access for the printer or print server specified by the pPrinterName parameter.</param>
        /// <returns>If the function succeeds, the return value is nonzero.</returns>
        [DllImport(winspool, EntryPoint = "OpenPrinter", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, PRINTER_DEFAULTS pDefault);

        /// <summary>
        /// The EnumPorts function enumerates the available ports.
        /// </summary>
        /// <param name="pName">Pointer to a null-terminated string that specifies the name of the local machine.</param>
        /// <param name="level">Specifies the type of port structure that is being enumerated. </param>
        /// <param name="lpbPorts">Pointer to an output buffer that the function fills with an array of structures each containing port information.</param>
        /// <param name="cbBuf">Size, in bytes, of the pPorts buffer. If this input value is too small to fit the requested information, the function fails, and the GetLastError function reports ERROR_INSUFFICIENT_BUFFER.</param>
        /// <param name="pcbNeeded">Pointer to a value that the function sets to the number of bytes the function requires to return the requested information.</param>
        /// <param name="pcReturned">Pointer to a value that receives the number, or count, of PORT_INFO_1 or PORT_INFO_2 structures returned in the output buffer.</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool EnumPorts(string pName, uint level, IntPtr lpbPorts, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        /// <summary>
        /// The EnumPrinters function enumerates available printers, print servers, domains, or print providers.
        /// </summary>
        /// <param name="Flags">Specifies the types of print objects that the function should enumerate. </param>
        /// <param name="Name">Pointer to a null-terminated string that specifies the name of the object to be enumerated.</param>
        /// <param name="Level">Specifies the type of printer information structure that is being enumerated.</param>
        /// <param name="pPrinterEnum">Pointer to an output buffer that the function fills with an array of structures each containing printer information.</param>
        /// <param name="cbBuf">Specifies the size, in bytes, of the buffer pointed to by the pPrinterEnum parameter.</param>
        /// <param name="pcbNeeded">Pointer to a value that the function sets to the number of bytes that the function requires to return all of the requested printer information.</param>
        /// <param name="pcReturned">Pointer to a value that the function sets to the number of PRINTER_INFO_4 structures that it returns.</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool EnumPrinters(PrinterEnumFlags Flags, string Name, uint Level, IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        /// <summary>
        /// The DeletePrinter function marks a printer object for deletion.
        /// </summary>
        /// <param name="hPrinter">Handle identifying the printer object to be marked for deletion.</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(winspool, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool DeletePrinter(IntPtr hPrinter);

        /// <summary>
        /// The SetPrinter function sets the data for a specified printer, or it pauses, resumes, or deletes a printer queue.
        /// </summary>
        /// <param name="hPrinter">Handle identifying the printer object.</param>
        /// <param name="Level">Specifies the version of the printer information structure.</param>
        /// <param name="pPrinter">Pointer to a buffer for a printer information structure.</param>
        /// <param name="Command">Specifies the actions to be performed when the printer's settings are set.</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport(winspool, EntryPoint = "SetPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetPrinter(
            IntPtr hPrinter,
            uint Level,
            IntPtr pPrinter,
            uint Command);

        /// <summary>
        /// Callback for DISM operations about progress in percentage
        /// </summary>
        /// <param name="current">Current progress counter</param>
        /// <param name="total">Total counter for expected progress</param>
        /// <param name="userData">User data (optional)</param>
        public delegate void DismProgressCallback(UInt32 current, UInt32 total, IntPtr userData);

        /// <summary>
        /// Enable a DISM optional feature
        /// </summary>
        /// <param name="session">DISM session handle opened from DismOpenSession</param>
        /// <param name="featureName">Feature name to enable</param>
        /// <param name="identifier">If enabling a feature from a specific package, the identifier of the package containing the feature to enable</param>
        /// <param name="packageIdentifier">Package identifier from DismPackageIdentifier enumeration</param>
        /// <param name="limitAccess">Whether or not to limit Windows Update access</param>
        /// <param name="sourcePaths">Optional source paths where the CAB files or servicing stack update can be found. Defaults to the Windows Update path.</param>
        /// <param name="sourcePathCount">Count of source paths if provided</param>
        /// <param name="enableAll">Whether to enable all parent features for a child feature</param>
        /// <param name="cancelEvent">Optional event handle to cancel the operation</param>
        /// <param name="progress">Optional callback function to indicate progress</param>
        /// <param name="userData">User data (optional) to pass to callback function</param>
        /// <returns>The Win32 error code returned by the function. If successful, this value will be zero. This value must not be used on Windows PE. For Windows PE, use S_OK to indicate success. </returns>
        [DllImport("DismApi", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern Int32 DismEnableFeature(
            uint session,
            string featureName,
            string identifier,
            DismPackageIdentifier packageIdentifier,
            bool limitAccess,
            string[] sourcePaths,
            uint sourcePathCount,
            bool enableAll,
            SafeWaitHandle cancelEvent,
            DismProgressCallback progress,
            IntPtr userData);

        /// <summary>
        /// Opens a DISM session against the specified target operating system
        /// </summary>
        /// <param name="imagePath">Path to the root directory of the specified offline image</param>
        /// <param name="windowsDirectory">Windows directory to configure (optional)</param>
        /// <param name="systemDrive">System drive to configure (optional)</param>
        /// <param name="session">The target session (if successful, if not null, you must call DismCloseSession)</param>
        /// <returns>The Win32 error code returned by the function. If successful, this value will be zero. This value must not be used on Windows PE. For Windows PE, use S_OK to indicate success. </returns>
        [DllImport("DismApi", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern Int32 DismOpenSession(
            string imagePath,
            string windowsDirectory,
            string systemDrive,
            out uint session);

        /// <summary>
        /// Closes a session previously opened by DismOpenSession. No operations are cancelled by DismCloseSession.
        /// </summary>
        /// <param name="session">The DISM session handle opened from calling DismOpenSession</param>
        /// <returns>The Win32 error code returned by the function. If successful, this value will be zero. This value must not be used on Windows PE. For Windows PE, use S_OK to indicate success. </returns>
        [DllImport("DismApi", CharSet = CharSet.Unicode)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern Int32 DismCloseSession(uint session);

        /// <summary>
        /// Initializes DISM API for use. This function also loads the optional log parameter and overrides the DISM default log location with the passed-in value. Call DismShutdown after all DISM operations have been completed to ensure resources are released. 
        /// </summary>
        /// <param name="logLevel">Indicates the maximum output level to be logged.</param>
        /// <param name="logFilePath">Specifies the full path and file name that will be used to log DISM actions. You can use relative paths such as file.log. You can specify the same log file name in subsequent calls to DismInitialize to create additional log files.If you do not provide an argument for logFilePath, the logs will be saved to the log file location for the current DISM.exe instance. For more information, see .Log Files. </param>
        /// <param name="scratchDirectory">Specifies the full path to the scratch directory that you want to use while using the DISM API. This scratch directory is a temporary working directory where all temporary files will be extracted during the current DismApi.dll session. This can be helpful especially while servicing a mounted image. If you do not provide the path to the scratch directory, the API will automatically load TMP/TEMP environment variables into the scratch directory. If you specify a junction, DISM will convert it to a full path.Additionally, if you specify a relative path, the Scratch directory will be relative to the current working directory. Having a large scratch directory improves performance. The default scratch directory when servicing a Windows image is %WINDIR%%LOCALAPPDATA%Temp. When servicing a WinPE image, it is the X:\Windows\Tempdirectory. A custom scratch directory is typically used on systems without a writable OS, when there is limited space on X:, or to improve Update performance.</param>
        /// <returns>The Win32 error code returned by the function. If successful, this value will be zero. This value must not be used on Windows PE. For Windows PE, use S_OK to indicate success. </returns>
        [DllImport("DismApi", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern Int32 DismInitialize(
            DismLogLevel logLevel,
            string logFilePath,
            string scratchDirectory);

        /// <summary>
        /// Gets the error message encountered since the last API call was made. This error message will have detailed information regarding the encountered error.
        /// </summary>
        /// <param name="errorMessage">Allocated string containing the error message (if successful, must be deallocated with DismDeleteErrorMessage)</param>
        /// <returns>The Win32 error code returned by the function. If successful, this value will be zero. This value must not be used on Windows PE. For Windows PE, use S_OK to indicate success. </returns>
        [DllImport("DismApi", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern Int32 DismGetLastErrorMessage(
            out IntPtr errorMessage);

        /// <summary>
        /// Cleans up and frees any DISM internal resources. When you call DismInitialize, any interactions with DISM open temporary directories and memory that need to be cleaned up. Applications should call DismShutdown once when the application is finished using any of the DISM APIs.
        /// </summary>
        /// <returns>Returns the Win32 error code returned by the function. If successful, this value will be zero. This value must not be used on Windows PE. For Windows PE, use S_OK to indicate success.</returns>
        [DllImport("DismApi", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern Int32 DismShutdown();

        /// <summary>
        /// Translates a certificate X500 string to a CERT_NAME_BLOB structure
        /// </summary>
        /// <param name="dwCertEncodingType">The certificate encoding type</param>
        /// <param name="pszX500">The certificate string</param>
        /// <param name="dwStrType">The string type</param>
        /// <param name="pvReserved">This parameter is reserved and must be NULL</param>
        /// <param name="pbEncoded">A pointer to a structure that receives the encoded name</param>
        /// <param name="pcbEncoded">A pointer to a DWORD value that specifies the number of bytes in the buffer pointed to by the pbEncoded parameter</param>
        /// <param name="other">Other parameters (optional)</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport("Crypt32.dll", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CertStrToName(
            uint dwCertEncodingType,
            string pszX500,
            uint dwStrType,
            IntPtr pvReserved,
            [In, Out] byte[] pbEncoded,
            ref uint pcbEncoded,
            IntPtr other);

        /// <summary>
        /// Creates a self-signed certificate
        /// </summary>
        /// <param name="hProv">Crypto provider</param>
        /// <param name="pSubjectIssuerBlob">Reference to CERT_NAME_BLOB class</param>
        /// <param name="dwFlagsm">Flags (optional)</param>
        /// <param name="pKeyProvInfo">Reference to CRYPT_KEY_PROV_INFO class (optional)</param>
        /// <param name="pSignatureAlgorithm">Reference to CRYPT_ALGORITHM_IDENTIFIER class</param>
        /// <param name="pStartTime">Start time for the certificate</param>
        /// <param name="pEndTime">End time for the certificate</param>
        /// <param name="other">Other parameters (optional)</param>
        /// <returns>Handle to the certificate</returns>
        [DllImport("Crypt32.dll", SetLastError = true)]
        internal static extern IntPtr CertCreateSelfSignCertificate(
            IntPtr hProv,
            ref CERT_NAME_BLOB pSubjectIssuerBlob,
            uint dwFlagsm,
            ref CRYPT_KEY_PROV_INFO pKeyProvInfo,
            ref CRYPT_ALGORITHM_IDENTIFIER pSignatureAlgorithm,
            ref SYSTEM_TIME pStartTime,
            ref SYSTEM_TIME pEndTime,
            IntPtr other);

        /// <summary>
        /// The CertOpenStore function opens a certificate store using a specified store provider type.
        /// </summary>
        /// <param name="storeProvider">The store provider type.</param>
        /// <param name="encodingType">The certificate encoding type.</param>
        /// <param name="hcryptProv">The cryptographic service provider (CSP).</param>
        /// <param name="flags">The flags used to specify the type of the cryptographic context for the CSP.</param>
        /// <param name="pvPara">
        /// A pointer to the name of a physical, registry- or file-based certificate store.
        /// <para>If the storeProvider parameter is CERT_STORE_PROV_FILENAME, pvPara is a pointer to a string that contains the name of a file.</para>
        /// </param>
        /// <returns>
        /// If the function succeeds, the function returns a handle to the certificate store with all flags and properties that were specified in dwFlags.
        /// <para>If the function fails, NULL is returned.</para>
        /// <para>For extended error information, call the GetLastError function.</para>
        /// </returns>
        [DllImport("Crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern IntPtr CertOpenStore(
            int storeProvider,
            int encodingType,
            int hcryptProv,
            int flags,
            string pvPara);

        /// <summary>
        /// Unmanaged function to create a self-signed certificate.
        /// </summary>
        /// <param name="providerHandle">Provider Handle</param>
        /// <param name="subjectIssuerBlob">Reference type CRYPTOAPI_BLOB</param>
        /// <param name="flags">Flags (optional)</param>
        /// <param name="keyProviderInformation">Reference type CRYPT_KEY_PROV_INFO (optional)</param>
        /// <param name="signatureAlgorithm">Signature Algorithm (optional)</param>
        /// <param name="startTime">Certificate start date</param>
        /// <param name="endTime">Certificate end date</param>
        /// <param name="extensions">Extensions (optional)</param>
        /// <returns>Pointer to the certificate</returns>
        [DllImport("Crypt32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern IntPtr CertCreateSelfSignCertificate(
            IntPtr providerHandle, 
            [In] ref CRYPTOAPI_BLOB subjectIssuerBlob, 
            int flags, 
            [In] ref CRYPT_KEY_PROV_INFO keyProviderInformation, 
            IntPtr signatureAlgorithm, 
            [In] ref SYSTEM_TIME startTime, 
            [In] ref SYSTEM_TIME endTime, 
            IntPtr extensions);

        /// <summary>
        /// The CertGetCertificateContextProperty function retrieves the property size of an existing archived certificate
        /// </summary>
        /// <param name="pCertContext">Certificate context IntPtr</param>
        /// <param name="dwPropId">The certificate property ID</param>
        /// <param name="pvData">Empty buffer IntPtr</param>
        /// <param name="pcbData">Reference type DWORD</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport("Crypt32.dll", SetLastError = true)]
        internal static extern bool CertGetCertificateContextProperty(
            IntPtr pCertContext,
            uint dwPropId,
            IntPtr pvData,
            ref uint pcbData);

        /// <summary>
        /// The CryptSignAndEncodeCertificate function signs and returns encoded certificate data. It also can be used to create an RSA key pair.
        /// </summary>
        /// <param name="hCryptProvOrNCryptKey">Pointer to the associated cryptographic service provider (CSP)</param>
        /// <param name="dwKeySpec">Indicates which key in the CSP to use to sign the certificate</param>
        /// <param name="dwCertEncodingType">Certificate encoding type</param>
        /// <param name="lpszStructType">Pointer to a string that contains the type of structure to be encoded</param>
        /// <param name="pvStructInfo">Pointer to a structure containing the string to be encoded and signed</param>
        /// <param name="pSignatureAlgorithm">Pointer to a CRYPT_ALGORITHM_IDENTIFIER structure that identifies the signature algorithm to be used when signing</param>
        /// <param name="pvHashAuxInfo">Pointer to an auxiliary structure that is dependent on the type of signature to be applied</param>
        /// <param name="pbEncoded">Pointer to the buffer that receives the encoded, signed bytes</param>
        /// <param name="pcbEncoded">Pointer to a DWORD that contains the size, in bytes, of the buffer pointed to by the pbEncoded parameter</param>
        /// <returns>Whether the function succeeded</returns>
        [DllImport("Crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CryptSignAndEncodeCertificate(
            IntPtr hCryptProvOrNCryptKey,
            uint dwKeySpec,
            uint dwCertEncodingType,
            IntPtr lpszStructType,
            IntPtr pvStructInfo,
            ref CRYPT_ALGORITHM_IDENTIFIER pSignatureAlgorithm,
            IntPtr pvHashAuxInfo,
            byte[] pbEncoded,
            ref uint pcbEncoded);

        /// <summary>
        /// The HttpInitialize function initializes the Hypertext Transfer Protocol (HTTP) Server API driver, and specifies the version of the driver that the calling application is using.
        /// </summary>
        /// <param name="Version">Specifies the version of the HTTP Server API that the calling application is going to use.</param>
        /// <param name="Flags">This parameter can be zero.</param>
        /// <param name="pReserved">The pReserved parameter is reserved and must be NULL.</param>
        /// <returns>If this function succeeds, it returns NO_ERROR. If this function fails, it returns one of the error codes.</returns>
        [DllImport(Http, SetLastError = true)]
        internal static extern uint HttpInitialize(HTTPAPI_VERSION Version, uint Flags, IntPtr pReserved);

        /// <summary>
        /// Globally affects the HTTP.sys configuration settings.
        /// </summary>
        /// <param name="ServiceIntPtr">Not used in version 1.0 of the HTTP API. Must be null.</param>
        /// <param name="ConfigId">The HTTP_SERVICE_CONFIG_ID enumeration that indicates which global configuration settings to set.</param>
        /// <param name="pConfigInformation">A pointer to a structure. The format of the structure depends on the value of the ConfigId parameter.</param>
        /// <param name="ConfigInformationLength">Specifies the length, in bytes, of the pConfigInformation structure.</param>
        /// <param name="pOverlapped">Not used in version 1.0 of the HTTP API. Must be null.</param>
        /// <returns>If this function succeeds, it returns HTTP_STATUS_OK. If this function fails, it returns one of the error codes.</returns>
        [DllImport(Http, SetLastError = true)]
        internal static extern uint HttpSetServiceConfiguration(
            IntPtr ServiceIntPtr, 
            HTTP_SERVICE_CONFIG_ID ConfigId,
            IntPtr pConfigInformation,
            int ConfigInformationLength,
            IntPtr pOverlapped);

        /// <summary>
        /// Deletes HTTP.sys configuration settings.
        /// </summary>
        /// <param name="ServiceIntPtr">Reserved. Must be null.</param>
        /// <param name="ConfigId">The HTTP_SERVICE_CONFIG_ID enumeration that indicates which configuration settings to delete.</param>
        /// <param name="pConfigInformation">A pointer to a structure. The format of the structure depends on the value of the ConfigId parameter.</param>
        /// <param name="ConfigInformationLength">Specifies the length, in bytes, of the pConfigInformation structure.</param>
        /// <param name="pOverlapped">Reserved. Must be null.</param>
        /// <returns>If this function succeeds, it returns NO_ERROR. If this function fails, it returns one of the error codes.</returns>
        [DllImport(Http, SetLastError = true)]
        internal static extern uint HttpDeleteServiceConfiguration(
            IntPtr ServiceIntPtr,
            HTTP_SERVICE_CONFIG_ID ConfigId,
            IntPtr pConfigInformation,
            int ConfigInformationLength,
            IntPtr pOverlapped);

        /// <summary>
        /// The HttpTerminate function terminates HTTP.sys and cleans up any resources allocated in HttpInitialize.
        /// </summary>
        /// <param name="Flags">The Flags parameter must be zero or one of the HTTP_INITIALIZE_CONFIG or HTTP_INITIALIZE_SERVER values.</param>
        /// <param name="pReserved">The pReserved parameter is reserved and must be NULL.</param>
        /// <returns>If this function succeeds, it returns NO_ERROR. If this function fails, it returns one of the system error code.</returns>
        [DllImport(Http, SetLastError = true)]
        internal static extern uint HttpTerminate(uint Flags, IntPtr pReserved);

        /// <summary>
        /// May be called by client to restart, shut down, or log off the system.
        /// </summary>
        /// <param name="uFlags">The shutdown type</param>
        /// <param name="dwReason">The reason for initiating the shutdown</param>
        /// <returns>if the function succeeds, the return value is nonzero.</returns>
        [DllImport(user32, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ExitWindowsEx(ExitWindows uFlags, ShutdownReason dwReason);
    }

    /// <summary>
    /// The PRINTER_DEFAULTS structure specifies default data type, device mode, and access for a printer. 
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class PRINTER_DEFAULTS
    {
        /// <summary>
        /// Pointer to a null-terminated string that specifies the data type to use with the printer.
        /// </summary>
        public IntPtr pDatatype;

        /// <summary>
        /// Pointer to a DEVMODE structure describing the default device configuration of the printer. 
        /// </summary>
        public IntPtr pDevMode;

        /// <summary>
        /// Specifies the access permissions desired for the printer object.
        /// </summary>
        public ACCESS_MASK DesiredAccess;
    }
}
