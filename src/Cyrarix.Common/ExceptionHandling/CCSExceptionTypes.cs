/*
 * Defines the concrete exception families, each a CCSBaseException subclass with its own nested
 * ErrorCodes enum. Every constructor only stores the enum value as the integer ErrorCode and,
 * where given, placeholder elements or an external code; nothing is localized when the exception
 * is created. When Message is read, the base class derives the category from the class name, or
 * from an override, and looks up ERROR_{category} and ERROR_{category}_{code} in the error
 * resources. It also builds ErrorCodeString from the category, code and external code, so
 * renumbering an enum member changes both the message and the code a user sees.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Cyrarix.Common.ExceptionHandling
{
    /// <summary>
    /// Exception types related to the CCS database.
    /// </summary>
    public class DatabaseException : CCSBaseException
    {
        /// <summary>
        /// The integer value of each member, not its name, becomes the resource key suffix and the
        /// second four-digit group of ErrorCodeString. The base class strips the trailing
        /// "Exception" from the class name, so ObjectNotFound looks up ERROR_Database_2 and yields
        /// the group 0002.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            ConnectionFailed = 1,
            ObjectNotFound = 2,
            StoredprocedureFailed = 3
        }

        #region constructors

        /// <summary>
        /// Leaves ErrorElements null, so the placeholder step is skipped and any {0} in the
        /// resource text is shown as written.
        /// </summary>
        public DatabaseException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        /// <summary>
        /// Stores the caller's list object itself, and Message is rebuilt on every read, so later
        /// changes to that list show up in the text. If the resource text has {1}, each element i
        /// replaces {i}; otherwise all elements are joined with ", " into {0}, or replaced by a
        /// fixed notice when there are more than ten.
        /// </summary>
        public DatabaseException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        /// <summary>
        /// Wraps the single element in a new one-item list so it fills {0}; a null element is kept
        /// as a null entry.
        /// </summary>
        public DatabaseException(ErrorCodes code, string element)
        {
            ErrorCode = (int)code;
            ErrorElements = new List<string>() {
                element
            };
        }

        /// <summary>
        /// The given code is replaced only when ex is an SqlException whose Number is 2. For
        /// example, a StoredprocedureFailed request with such an exception becomes ConnectionFailed
        /// and reads ERROR_Database_1. Any other exception, or null, keeps the given code.
        /// </summary>
        public DatabaseException(Exception ex, ErrorCodes code, string element)
        {
            if(null != ex && ex is SqlException)
            {
                // The cast cannot fail here because the enclosing test has already matched
                // SqlException.
                if (((SqlException)ex).Number == 2)
                {
                    code = ErrorCodes.ConnectionFailed;
                }
            }
            ErrorCode = (int)code;
            ErrorElements = new List<string>() {
                element
            };
        }

        /// <summary>
        /// Stores the code and wraps the element in a one-item list, as the (code, element)
        /// constructor does.
        /// </summary>
        public DatabaseException(ErrorCodes code, string element, Exception ex)
        {
            ErrorCode = (int)code;
            ErrorElements = new List<string>() {
                element
            };
        }

        #endregion
    }

    /// <summary>
    /// Exception types related to the communication with CCS configuration.
    /// </summary>
    public class ConfigException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Config", so for example ParameterEmpty reads ERROR_Config_2 and
        /// the resource text for each value must exist under that number.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            ConnectionFailed = 1,
            ParameterEmpty = 2,
            ReadFailed = 3,
            WriteFailed = 4,
            WriteFailedElements = 5,
            CertTpmGenerationFailed = 6,
            MissingElement = 7,
            CouldNotFindFile = 8,
            CouldNotFindFolder = 9,
            MissingAdamInstancePath  = 10,
            NoInternalRegistrationServerUrl = 11,
            NoExternalRegistrationServerUrl = 12,
            NoEmailUserAccount = 13,
            DeviceTypeNotSupported = 14,
            /// <summary>
            /// NecessariesMissing below has the same value 15, so both names read ERROR_Config_15
            /// and give the same code string, and ToString on that value may return either name.
            /// </summary>
            CookieNotSet = 15,
            InvalidHostname = 16,
            ComputernameNotResolvable = 17,
            IPAdressesNotAllowed = 18,
            /// <summary>
            /// Reads ERROR_Config_19; the member's spelling has no effect on the key.
            /// </summary>
            APP_NOT_FOUND = 19,

            /// <summary>
            /// Raised when a needed cookie is missing, so it is the same code as CookieNotSet.
            /// </summary>
            NecessariesMissing = CookieNotSet
        }

        #region constructors

        /// <summary>
        /// Without elements, any {0} in the localized text stays unfilled.
        /// </summary>
        public ConfigException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        /// <summary>
        /// The list is kept by reference; see the placeholder rules of the base class for how one
        /// or many elements are inserted.
        /// </summary>
        public ConfigException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        #endregion
    }

    /// <summary>
    /// Exception types related to the communication with CCS ADAM.
    /// </summary>
    public class AdamException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Adam"; for example PPUseridAlreadyExists reads ERROR_Adam_5.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            ConnectionFailed = 1,
            ObjectNotFound = 2,
            ReadFailed = 3,
            WriteFailed = 4,
            PPUseridAlreadyExists = 5,
            PropertyNotSet = 6
        }
        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public AdamException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public AdamException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types related to the communication with the Active Directory.
    /// </summary>
    public class AdException : CCSBaseException
    {
        /// <summary>
        /// The class name yields the category "Ad", so keys look like ERROR_Ad_7 for
        /// InvalidCredentialsSpecified. FailedFindUser shares the value 2 and therefore reads
        /// ERROR_Ad_2.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            ConnectionFailed = 1,
            ObjectNotFound = 2,
            NoHomedirSpecified = 3,
            CouldNotEnableActiveSync = 4,
            NoMailSpecified = 5,
            NoSamAccountNameSpecified = 6,
            InvalidCredentialsSpecified = 7,

            /// <summary>
            /// No homedrive (drive letter) specified.
            /// </summary>
            NoHomedriveSpecified = 8,
            /// <summary>
            /// Reads ERROR_Ad_9 and adds the group 0009 to the code string.
            /// </summary>
            CANT_VERIFY_IIS_USER = 9,

            /// <summary>
            /// The directory store reports a user it cannot find as ObjectNotFound, so this is the
            /// same code.
            /// </summary>
            FailedFindUser = ObjectNotFound
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public AdException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public AdException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exceptions types related to the mail function.
    /// </summary>
    public class MailException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Mail"; FailedSendingUsers, for example, reads ERROR_Mail_6.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            NotAvailable = 1,
            FailedSending = 2,
            NoOutgoingSmtp = 3,
            NoSenderMailAddress = 4,
            NoMailaddressUser = 5,
            FailedSendingUsers = 6
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public MailException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public MailException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        #endregion
    }

    /// <summary>
    /// Exception types related to IIS
    /// </summary>
    public class IISException : CCSBaseException
    {
        /// <summary>
        /// Stripping "Exception" from "IISException" gives the category "IIS". ErrorCategoryCode,
        /// however, compares the full class name with the ErrorCategories names by exact,
        /// case-sensitive match.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            IISSiteCyrarixDoesNotExist = 1,
            IISApplicationProxyDoesNotExist = 2,
            CreatingIISApplicationFailed = 3,
            CreatingIISVirtualDirectoryFailed = 4,
            InvalidResponse = 5
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public IISException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public IISException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types related to the blacklist handling.
    /// </summary>
    public class BlacklistException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Blacklist"; the only specific case reads ERROR_Blacklist_1.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            GlobalBlacklistAlreadyExists = 1
        }

        #region constructors

        public BlacklistException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public BlacklistException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        #endregion
    }

    /// <summary>
    /// Exception types related to changing windows password.
    /// </summary>
    public class WindowsPasswordException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "WindowsPassword". PasswordMustChange equals
        /// WinPasswordRenewRequest, so both read ERROR_WindowsPassword_1 and give the group 0001.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            WinPasswordRenewRequest = 1,
            WinPasswordChangeNotAuthorized = 2,

            /// <summary>
            /// The password has expired or must be changed at logon: a renew request.
            /// </summary>
            PasswordMustChange = WinPasswordRenewRequest
        }

        #region constructors

        public WindowsPasswordException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public WindowsPasswordException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }
    /// <summary>
    /// Exception types related to the Windows OS.
    /// </summary>
    public class WindowsException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Windows". This is the only family here whose constructors can set
        /// ExternalErrorCode.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            CouldNotCreateSymbolicLink = 1,
            EnumPrinterFailed = 2,
            CouldNotConnectTo = 3,
            CouldNotMoveUserFolder = 4,
            DirectoryAlreadyExist = 5,
            PathTooLong = 6,
            CouldNotMoveToSubdirectory = 7,
            EventlogDeleteFailed = 8,
            ServicesReadFailed = 9,
            WRONG_PARAM = 10
        }

        #region constructors

        /// <summary>
        /// Without an external code, ErrorCodeString holds just the category and code groups, eight
        /// digits for values below 10000.
        /// </summary>
        public WindowsException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        /// <summary>
        /// The external code appears only in ErrorCodeString, not in the resource key. For example,
        /// PathTooLong with externalCode 5 reads ERROR_Windows_6, and the code string ends in
        /// 00060005. An external code of five or more digits is appended in full rather than cut to
        /// four.
        /// </summary>
        public WindowsException(ErrorCodes code, int externalCode)
        {
            ErrorCode = (int)code;
            ExternalErrorCode = externalCode;
        }

        public WindowsException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        /// <summary>
        /// Combines both effects: the external code extends ErrorCodeString, while the elements
        /// fill the placeholders of ERROR_Windows_{code}.
        /// </summary>
        public WindowsException(ErrorCodes code, int externalCode, List<string> elements)
        {
            ErrorCode = (int)code;
            ExternalErrorCode = externalCode;
            ErrorElements = elements;
        }

        #endregion
    }

    /// <summary>
    /// Exception types related to the PublishingService.
    /// </summary>
    public class PublishingServiceException : CCSBaseException
    {
        // Overridden
        public override string ErrorCategory
        {
            // Overriding ErrorCategory changes only the resource keys, for example ERROR_PUBSVC
            // and ERROR_PUBSVC_3 for ConnectionFailed. ErrorCategoryCode still matches the class
            // name PublishingServiceException, so the numeric code string is not affected.
            get
            {
                return "PUBSVC";
            }
        }

        /// <summary>
        /// Values are looked up under the PUBSVC prefix; MoreThanOnePrimary, for example, reads
        /// ERROR_PUBSVC_6.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            MissingObject = 1,
            NotAvailable = 2,
            ConnectionFailed = 3,
            TimedOut = 4,
            NoActiveFound = 5,
            MoreThanOnePrimary = 6,
            NoPrimary = 7,
            NoGlobalFound = 8
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public PublishingServiceException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public PublishingServiceException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types related to Powershell.
    /// </summary>
    public class PowerShellException : CCSBaseException
    {
        // Overridden
        public override string ErrorCategory
        {
            // Resource keys use the prefix PS instead of the class-derived "PowerShell". The
            // numeric category still comes from the class name.
            get
            {
                return "PS";
            }
        }

        /// <summary>
        /// With Unknown as the only member, every instance reads ERROR_PS_0, so instances differ in
        /// text only through their elements.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public PowerShellException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public PowerShellException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types cyrarix password management.
    /// </summary>
    public class CyrarixPasswordException : CCSBaseException
    {
        /// <summary>
        /// No member has the value 3. Values are used as they stand in keys and support codes, so
        /// NewEqualsOld must stay 4 to keep matching ERROR_CyrarixPassword_4.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            InvalidPwd = 1,
            ConfirmationWrong = 2,
            NewEqualsOld = 4
        }

        #region constructors

        /// <summary>
        /// Category resolves to "CyrarixPassword", so InvalidPwd reads ERROR_CyrarixPassword_1.
        /// </summary>
        public CyrarixPasswordException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public CyrarixPasswordException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        #endregion
    }

    /// <summary>
    /// Exception types for App operations
    /// </summary>
    public class AppException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "App"; for example AppImageTooBig reads ERROR_App_16.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            AlreadyExists = 1,
            InvalidXmlFile = 2,
            InvalidImportFile = 3,
            ManifestUrlMustBeginWithHttps = 4,
            NoItunesStoreIDFoundInUrl = 5,
            InvalidItunesStoreIDFoundInUrl = 6,
            UnknownAppType = 7,
            NoAppFilesFound = 8,
            NoPlistFileFound = 9,
            InvalidUrl = 10,
            InvalidCharsForLabel = 11,
            UnknownAppPlatform = 12,
            NoAppPlatformSpecified = 13,
            UnknownAppDeviceType = 14,
            NoAppDeviceTypeSpecified = 15,
            AppImageTooBig = 16,
            WrongAppImageFileType = 17,
            NoAppIDSpecified = 18
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public AppException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public AppException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types for user operations
    /// </summary>
    public class UserException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "User"; FailedRemoveUsers, for example, reads ERROR_User_20 and
        /// gives the group 0020.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            AlreadyExists = 1,
            NotFound = 2,
            LocalPrinterAlreadyExists =3,
            LocalPrinterNotFound = 4,
            NetworkFolderAlreadyExists = 5,
            NetworkFolderNotFound = 6,
            NetworkPrinterAlreadyExists = 7,
            NetworkPrinterNotFound = 8,
            FailedImportForbiddenCharactersCCS = 9,
            NotFoundForClientID = 10,
            FailedImportForbiddenCharactersDalroto = 11,
            AllowLocalPasswordAndForceOfflinePasswordMustHaveDifferentValues = 12,
            FailedUpdateMobileServerNotDefined = 13,
            FailedUpdateMobileServerEmailNotDefined = 14,
            FailedUpdateMobileEmailNotSet = 15,
            FailedUpdateMobileServerUserEmailMismatch = 16,
            FailedImportLogonnameCouldNotBeSet = 17,
            FailedUpdateMailAlreadyExists = 18,
            FailedSyncUsers = 19,
            FailedRemoveUsers = 20
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public UserException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public UserException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        /// <summary>
        /// Builds a one-item list, so the element fills {0} of ERROR_User_{code}.
        /// </summary>
        public UserException(ErrorCodes code, string element)
        {
            ErrorCode = (int)code;
            List<string> elements = new List<string>();
            elements.Add(element);
            ErrorElements = elements;
        }

        #endregion
    }

    /// <summary>
    /// Exception types for Package operations
    /// </summary>
    public class PackageException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Package"; PlatformDoesNotMatch reads ERROR_Package_6.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            AppIconTooLarge = 1,
            FileNotFound = 2,
            CclxAlxMissingOrAmbiguous = 3,
            DeviceTypeInvalid = 4,
            ApplicationAllreadyExist = 5,
            PlatformDoesNotMatch = 6
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public PackageException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public PackageException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types related to handling of network folders.
    /// </summary>
    public class NetworkFolderException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "NetworkFolder"; InvalidUncPath reads ERROR_NetworkFolder_1.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            InvalidUncPath = 1,
            AlreadyExist = 2,
            InvalidCharsForLabel = 3
        }

        #region constructors

        public NetworkFolderException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public NetworkFolderException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        /// <summary>
        /// Builds a one-item list, so the element, such as the rejected path, fills {0}.
        /// </summary>
        public NetworkFolderException(ErrorCodes code, string element)
        {
            ErrorCode = (int)code;
            List<string> elements = new List<string>();
            elements.Add(element);
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exceptions types regarding registry checking.
    /// </summary>
    public class RegistryException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Registry"; InvalidValue reads ERROR_Registry_3.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            CouldNotOpenKey = 1,
            MissingValue = 2,
            InvalidValue = 3
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public RegistryException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public RegistryException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        #endregion
    }

    /// <summary>
    /// Exceptions types regarding printer handling.
    /// </summary>
    public class PrinterException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Printer"; InvalidUncPath here is 3, which differs from the
        /// NetworkFolder value, because numbering is per family.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            NetworkPrinterExists = 1,
            LocalPrinterExists = 2,
            InvalidUncPath = 3
        }

        #region constructors
        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public PrinterException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public PrinterException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types related to licensing.
    /// </summary>
    public class LicenseException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "License"; NoUserLicense reads ERROR_License_5.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            ConnectionFailed = 1,
            NoFreeUserLicense = 2,
            NotEnoughLicenses = 3,
            NoBaseLicense = 4,
            NoUserLicense = 5
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public LicenseException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public LicenseException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exception types related to security.
    /// </summary>
    public class SecurityException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Security". The class shares its simple name with
        /// System.Security.SecurityException, so a file importing both namespaces must qualify the
        /// name.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            AccessDenied = 1,
            /// <summary>
            /// If token is missing (e.g. cookie not found or empty)
            /// </summary>
            UserTokenMissing = 2,
            /// <summary>
            /// If token is present but expired (e.g. cookie found but not valid anymore)
            /// </summary>
            UserTokenExpired = 3
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public SecurityException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public SecurityException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// Exceptions types regarding application certificates.
    /// </summary>
    public class CertificateException : CCSBaseException
    {
        /// <summary>
        /// Category resolves to "Certificate"; CertIntendedPurposes reads ERROR_Certificate_14.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            MissingCertificate = 1,
            InvalidCertificate = 2,
            WrongPassword = 3,
            CouldNotCreate = 4,
            CouldNotRemove = 5,
            CouldNotCreateForUser = 6,
            CouldNotCreateDevicecertUser = 7,
            NoPath = 8,
            CertFileNotFoundForUser = 9,
            InvalidInputData = 10,
            NoClientcertpwdSet = 11,
            /// <summary>
            /// the input store could not be opened (in TPM mode)
            /// </summary>
            CouldNotOpenCertificate = 12,
            /// <summary>
            /// no certificate with the public key hash given could be found in the TPM
            /// </summary>
            NoCertificateMatchesThumbprint = 13,
            /// <summary>
            /// Missing ExtensionData field to enhance certificate keys to hold additional data like Userprincipalname 
            /// </summary>
            CertIntendedPurposes = 14
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public CertificateException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        public CertificateException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }

        /// <summary>
        /// Builds a one-item list, so the element fills {0} of ERROR_Certificate_{code}.
        /// </summary>
        public CertificateException(ErrorCodes code, string element)
        {
            ErrorCode = (int)code;
            List<string> elements = new List<string>();
            elements.Add(element);
            ErrorElements = elements;
        }
        #endregion
    }

    /// <summary>
    /// The WMI exceptions
    /// </summary>
    public class WMIException : CCSBaseException
    {
        /// <summary>
        /// Stripping "Exception" from "WMIException" gives the category "WMI", so MethodFailed
        /// reads ERROR_WMI_3.
        /// </summary>
        public enum ErrorCodes
        {
            Unknown = 0,
            /// <summary>
            /// No objects found/no data returned.
            /// </summary>
            NoInstance = 1,
            /// <summary>
            /// Managementobject does not have all required properties.
            /// </summary>
            MissingProperty = 2,
            /// <summary>
            /// WMI-method returned failure/exception
            /// </summary>
            MethodFailed = 3
        }

        #region constructors

        /// <summary>
        /// Stores only the code; ErrorElements stays null.
        /// </summary>
        public WMIException(ErrorCodes code)
        {
            ErrorCode = (int)code;
        }

        /// <summary>
        /// The list is kept by reference and inserted into the text only when Message is read.
        /// </summary>
        public WMIException(ErrorCodes code, List<string> elements)
        {
            ErrorCode = (int)code;
            ErrorElements = elements;
        }
        #endregion
    }
}
