/*
 * Collects a one-time snapshot of facts about the running Windows system: product name, version
 * number, service pack, bitness, server or Core edition, pending reboot and fully qualified host
 * name. The constructor fills each read-only property by calling a helper in a fixed order. Every
 * static helper logs its start and stop, catches any exception, logs it and returns a fallback
 * (empty string, 0, false or the machine name), so constructing an instance does not throw from
 * these helpers. The reboot check works on the instance because it also sets
 * RebootRegistryEntries.
 */
using Installer.Common.Native;
using Installer.Common.Objects;
using Installer.Common.System;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Installer.Common.OS
{
    /// <summary>
    /// Setters are private, so values never change after construction; create a new instance to
    /// re-read the system.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// Name of a registry value, not a key; it is looked up inside the SESSIONMANAGER key.
        /// </summary>
        private const string REGPATH_SESSIONMANAGER_PENDINGFILERENAME = "PendingFileRenameOperations";
        /// <summary>
        /// wProductType value for a workstation; any other product type counts as a server.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;

        public bool Is64Bit { get; private set; }
        public bool IsCore { get; private set; }
        public bool IsServer { get; private set; }
        public string OSName { get; private set; }
        public int ServicePack { get; private set; }
        public string ServicePackName { get; private set; }
        public int VersionNT { get; private set; }
        public bool RebootPending { get; private set; }
        public string FullComputerName { get; private set; }
        public List<string> RebootRegistryEntries { get; private set; }

        public VersionInfo()
        {
            // IsServer is set first because IsCore depends on it, and IsCoreServer runs only on
            // servers.
            IsServer = IsServerOS();
            VersionNT = GetVersionNT();
            Is64Bit = Is64BitOperatingSystem();
            ServicePack = GetServicePack();
            ServicePackName = GetServicePackName();
            OSName = GetOperatingSystemName();
            IsCore = (IsServer) ? IsCoreServer() : false;
            RebootPending = IsRebootPending();
            FullComputerName = GetFullComputerName();
        }

        public static string GetOperatingSystemName()
        {
            Logging.LogStart();
            try
            {
                using (RegistryKey productKey = Registry.LocalMachine.OpenSubKey(WellKnownRegistryPaths.CURRENTVERSION, false))
                {
                    // If the key or ProductName value is missing, the null dereference is caught
                    // and an empty string is returned.
                    return productKey.GetValue("ProductName").ToString();
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return string.Empty;
            }
            finally { Logging.LogStop(); }
        }

        public static int GetServicePack()
        {
            Logging.LogStart();
            try
            {
                // Strips every non-digit: "Service Pack 1" gives "1", which gives 1. An empty
                // string gives 0, and a string with no digits makes int.Parse("") throw, which the
                // catch turns into 0.
                return (string.IsNullOrEmpty(Environment.OSVersion.ServicePack) ?
                                0 : int.Parse((Regex.Replace(Environment.OSVersion.ServicePack, "[^0-9]+", ""))));
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return 0;
            }
            finally { Logging.LogStop(); }
        }

        public static string GetServicePackName()
        {
            Logging.LogStart();
            try
            {
                // Raw text such as "Service Pack 1", or empty when no service pack is installed.
                return Environment.OSVersion.ServicePack;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return string.Empty;
            }
            finally { Logging.LogStop(); }
        }

        public static int GetVersionNT()
        {
            Logging.LogStart();
            try
            {
                // Joins the major and minor digits: 6.1 gives 61, 6.2 gives 62 and 10.0 gives 100.
                // IsCoreServer compares these numbers.
                return Convert.ToInt32(string.Format("{0}{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor));
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return 0;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        public static bool Is64BitOperatingSystem()
        {
            Logging.LogStart();
            try
            {
                // A 64-bit process implies a 64-bit OS. A 32-bit process running under WOW64 sees
                // PROCESSOR_ARCHITEW6432 set to the native architecture.
                return Marshal.SizeOf(typeof(IntPtr)) == 8 ||
                       !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally { Logging.LogStop(); }
        }

        public static bool IsServerOS()
        {
            Logging.LogStart();
            try
            {
                OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
                // GetVersionEx reads dwOSVersionInfoSize to know which structure it was given, so
                // the size must be set before the call.
                osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                
                NativeMethods.GetVersionEx(ref osVersionInfo);

                return osVersionInfo.wProductType != VER_NT_WORKSTATION;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        public static bool IsCoreServer()
        {
            Logging.LogStart();
            try
            {
                int winVersion = GetVersionNT();

                // From 62 upward (including 100), a Core install is detected by the
                // Server-Gui-Mgmt value being absent. GetValue returns the "" default in that
                // case, which gives true. A missing ServerLevels key makes OpenSubKey return null,
                // and the resulting exception is caught and gives false.
                if (winVersion >= 62)
                {
                    if (string.IsNullOrEmpty(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Server\ServerLevels").GetValue("Server-Gui-Mgmt", "").ToString()))
                    {
                        return true;
                    }
                }
                else if (winVersion == 61)
                {
                    int productType;
                    // Asks for the product type of OS version 6.1 with service pack 0.0 and
                    // compares it with the three Core product types.
                    NativeMethods.GetProductInfo(6, 1, 0, 0, out productType);
                    if (productType == ProductTypes.PRODUCT_CORE || productType == ProductTypes.PRODUCT_STANDARD_SERVER_CORE ||
                        productType == ProductTypes.PRODUCT_DATACENTER_SERVER_CORE)
                        return true;
                }
                // Versions below 61, and 61 or 62+ systems that did not match above, are not
                // treated as Core.
                return false;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Checks to see whether or not a system needs to reboot.
        /// Source: http://stackoverflow.com/questions/12861734/how-can-my-unmanaged-c-sharp-app-detect-if-the-os-is-pending-reboot
        /// </summary>
        private bool IsRebootPending()
        {
            // The three checks are independent and all run, so each hit is logged; any one of them
            // makes the result true.
            bool retVal = false;
            List<string> regEntries = new List<string>();

            RegistryKey currentRegistryKey = Registry.LocalMachine;

            if (RegistryEx.CheckIfRegistryKeyExists(WellKnownRegistryPaths.REBOOTREQUIRED, currentRegistryKey))
            {
                Logging.LogInfo(string.Format("Found {0}", WellKnownRegistryPaths.REBOOTREQUIRED));
                retVal = true;
            }

            if (RegistryEx.CheckIfRegistryKeyExists(WellKnownRegistryPaths.REBOOTPENDING, currentRegistryKey))
            {
                Logging.LogInfo(string.Format("Found {0}", WellKnownRegistryPaths.REBOOTPENDING));
                retVal = true;
            }

            if (RegistryEx.CheckIfRegistryValueExists(WellKnownRegistryPaths.SESSIONMANAGER, currentRegistryKey, REGPATH_SESSIONMANAGER_PENDINGFILERENAME))
            {
                Logging.LogInfo(string.Format("Found {0} at {1}", REGPATH_SESSIONMANAGER_PENDINGFILERENAME, WellKnownRegistryPaths.SESSIONMANAGER));
                retVal = true;
            }

            // Assigned here, so this property is set as a side effect of the constructor calling
            // this method.
            RebootRegistryEntries = regEntries;

            return retVal;
        }

        public static string GetFullComputerName()
        {
            Logging.LogStart();
            try
            {
                IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();

                // Host "srv1" with domain "corp.local" gives "srv1.corp.local"; with no domain,
                // "srv1." has its trailing dot trimmed to "srv1".
                return string.Format("{0}.{1}", ipProperties.HostName, ipProperties.DomainName).TrimEnd(new char[] { '.' });
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                // Falls back to the short machine name if the network properties cannot be read.
                return Environment.MachineName;
            }
            finally { Logging.LogStop(); }
        }
    }
}
