/*
 * Win32 flag and value enums for the installer's P/Invoke calls: file moves, MSI install states,
 * printer enumeration and access, DISM package identifiers and log levels, HTTP server
 * configuration ids, and Windows shutdown with its reason codes. The types marked Flags combine
 * with bitwise OR.
 */
using System;

namespace Installer.Common.Native
{
    /// <summary>
    /// The bits combine; for example, REPLACE_EXISTING | DELAY_UNTIL_REBOOT is 0x5.
    /// </summary>
    [Flags]
    internal enum MoveFileFlags : uint
    {
        MOVEFILE_REPLACE_EXISTING = 0x00000001,
        MOVEFILE_COPY_ALLOWED = 0x00000002,
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
        MOVEFILE_WRITE_THROUGH = 0x00000008
    }

    /// <summary>
    /// State of an MSI feature or component, as MsiQueryFeatureState returns it.
    /// </summary>
    internal enum INSTALLSTATE
    {
        /// <summary>
        /// Values below zero report a problem or an unknown state rather than an install location.
        /// </summary>
        INSTALLSTATE_NOTUSED = -7,
        INSTALLSTATE_BADCONFIG = -6,
        INSTALLSTATE_INCOMPLETE = -5,
        INSTALLSTATE_SOURCEABSENT = -4,
        INSTALLSTATE_MOREDATA = -3,
        INSTALLSTATE_INVALIDARG = -2,
        INSTALLSTATE_UNKNOWN = -1,
        INSTALLSTATE_BROKEN = 0,
        INSTALLSTATE_ADVERTISED = 1,
        INSTALLSTATE_ABSENT = 2,
        INSTALLSTATE_LOCAL = 3,
        INSTALLSTATE_SOURCE = 4,
        INSTALLSTATE_DEFAULT = 5
    }

    /// <summary>
    /// The spooler's PRINTER_ATTRIBUTE_* bits (see Constants).
    /// </summary>
    [Flags]
    public enum PRINTER_ATTRIBUTES : uint
    {
    }

    [Flags]
    internal enum PrinterEnumFlags : uint
    {
        PRINTER_ENUM_LOCAL = 0x00000002,
        PRINTER_ENUM_CONNECTIONS = 0x00000004
    }

    [Flags]
    internal enum ACCESS_MASK : uint
    {
        PRINTER_ALL_ACCESS = 0x000F000C
    }

    internal enum DismPackageIdentifier
    {
        DismPackageNone = 0,
        DismPackageName = 1,
        DismPackagePath = 2
    }

    internal enum DismLogLevel
    {
        DismLogErrors = 0,
        DismLogErrorsWarnings = 1,
        DismLogErrorsWarningsInfo = 2
    }

    internal enum HTTP_SERVICE_CONFIG_ID
    {
        HttpServiceConfigIPListenList = 0,
        HttpServiceConfigSSLCertInfo = 1,
        HttpServiceConfigUrlAclInfo = 2,
        HttpServiceConfigTimeout = 3
    }

    [Flags]
    public enum ExitWindows : uint
    {
        /// <summary>
        /// LogOff is zero, so it is the value when no other bit is set. Force or ForceIfHung is
        /// ORed onto one of the other actions.
        /// </summary>
        LogOff = 0x00,
        ShutDown = 0x01,
        Reboot = 0x02,
        Force = 0x04,
        PowerOff = 0x08,
        ForceIfHung = 0x10
    }

    [Flags]
    public enum ShutdownReason : uint
    {
        /// <summary>
        /// MajorOther and MinorOther are zero and add nothing when ORed. MajorApplication |
        /// MinorInstallation | FlagPlanned gives 0x80040002.
        /// </summary>
        MajorApplication = 0x00040000,
        MajorOther = 0x00000000,
        MinorInstallation = 0x00000002,
        MinorOther = 0x00000000,
        FlagPlanned = 0x80000000
    }
}
