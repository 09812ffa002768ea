namespace Cyrarix.Common.ExceptionHandling
{
    /// <summary>
    /// One member per exception class, named exactly as the class: CCSBaseException.ErrorCategoryCode
    /// parses the class name into this enum, and the number becomes the first four digits of
    /// ErrorCodeString.
    /// </summary>
    public enum ErrorCategories
    {
        UnknownException = 0,
        DatabaseException = 1,
        ConfigException = 2,
        AdamException = 3,
        AdException = 4,
        MailException = 5,
        IISException = 6,
        BlacklistException = 7,
        WindowsPasswordException = 8,
        WindowsException = 9,
        PublishingServiceException = 10,
        PowerShellException = 11,
        CyrarixPasswordException = 12,
        AppException = 13,
        UserException = 14,
        PackageException = 15,
        NetworkFolderException = 16,
        RegistryException = 17,
        PrinterException = 18,
        LicenseException = 19,
        SecurityException = 20,
        CertificateException = 21,
        WMIException = 22
    }
}
