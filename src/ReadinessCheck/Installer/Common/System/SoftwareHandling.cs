using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using Installer.Common.Native;
using Installer.Common.Objects;

namespace Installer.Common.System
{
    public class SoftwareHandling
    {
        /// <summary>
        /// Gibt den Produktnamen und die Produktversion anhand des entsprechenden UpgradeCodes zurück.<br />GetProductInfoByUpgradeCode()
        /// </summary>
        /// <param name="upgradeCode">MSI-UpgradeCode</param>
        /// <param name="productName">Produktname</param>
        /// <param name="version">Produktversion</param>
        /// <returns>TRUE, wenn produkt gefunden wurde</returns>
        public static bool GetProductInfoByUpgradeCode(string upgradeCode, out string productName, out string version)
        {
            // Standardwert
            version = string.Empty;
            productName = string.Empty;

            try
            {
                Product product = new Product(upgradeCode);

                productName = product.Properties.ProductName;
                version = product.Properties.VersionString;
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Überprüft, ob ein .NET-Update installiert ist.
        /// </summary>
        /// <param name="frameWorkVersion">Version des .NET Frameworks</param>
        /// <param name="kbNumber">KB Nummer</param>
        /// <returns>TRUE, wenn das Update installiert ist</returns>
        public static bool IsDotNetUpdateInstalled(string frameWorkVersion, string kbNumber)
        {
            try
            {
                return RegistryEx.CheckIfRegistryKeyExists(string.Format(@"SOFTWARE\Microsoft\Updates\{0}\\{1}", frameWorkVersion, kbNumber), Microsoft.Win32.Registry.LocalMachine);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Überprüft, ob eine gewisse .NET-Version installiert ist. <br />
        /// Bsp.: IsDotNetVersionInstalled(DotNetVersions.V461)
        /// </summary>
        /// <param name="netVer">Net-Version (Bsp.: "v4.6.1")</param>
        /// <returns>TRUE, wenn .NET-Version vorhanden</returns>
        public static bool IsDotNetVersionInstalled(string netVer)
        {
            try
            {
                Version targetVersion = new Version(netVer);

                // Bei .NET Framework Version V4.x
                if (netVer.Equals(DotNetVersions.V4) || netVer.Equals(DotNetVersions.V45) || targetVersion.Major == 4)
                {
                    Version installedVersion = new Version(
                        RegistryEx.GetRegistryValueData<string>(
                            Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\", "Version"));
                    return installedVersion.CompareTo(targetVersion) >= 0;
                }

                Version installedNetVersion = new Version(
                    RegistryEx.GetRegistryValueData<string>(
                        Microsoft.Win32.Registry.LocalMachine, String.Format(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v{0}", netVer), "Version"));
                return installedNetVersion.CompareTo(targetVersion) >= 0;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gibt true zurück, wenn der gesucht Patch installiert wird. Sonst false.
        /// </summary>
        /// <param name="patchCode">GUID des Produkts in der Windows Installer-Datenbank. Max. 38-stelliger String im Windows Installer-GUID-Format. Kann null sein.</param>
        /// <param name="productCode">Produkt-Code des Produkts in der Windows Installer-Datenbank. Kann null sein.</param>
        /// <param name="installProperty">installierte Produkteigenschaft, die abgerufen werden soll</param>
        /// <returns>TRUE, wenn Patch installiert wird</returns>
        public static bool IsPatchInstalled(string patchCode, string productCode, string installProperty)
        {
            try
            {
                StringBuilder sb = new StringBuilder(512);
                int valueSize = 512;

                int patchInfoResult = NativeMethods.MsiGetPatchInfoEx(patchCode, productCode, null, 4, installProperty, sb, ref valueSize);
                Logging.LogInfo(patchInfoResult == 0 ? String.Format("{0} = {1}", installProperty, sb.ToString()) : String.Format("Patch not installed. MsiGetPatchInfoEx returned {0}.", patchInfoResult));
                return patchInfoResult == 0;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gibt an, ob der gesucht Patch installiert ist oder nicht.
        /// </summary>
        /// <param name="kbNumber">KB Nummer des zu suchenden Patches</param>
        /// <returns>TRUE, wenn Patch installiert wird</returns>
        public static bool IsPatchInstalled(string kbNumber)
        {
            try
            {
                string escapedKbNumber = kbNumber?.Replace("\\", "\\\\").Replace("'", "\\'");

                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(
                    new ObjectQuery(String.Format("SELECT * FROM Win32_QuickFixEngineering WHERE HotFixID LIKE '{0}'", escapedKbNumber)));
                return moSearcher.Get().Count > 0;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Prüft anhand der ModulUID ob ein Modul installiert ist oder nicht
        /// </summary>
        /// <param name="upgradeCode">UpgradeCode des Paketes</param>
        /// <param name="feature">Feature Key in der Datenbank</param>
        /// <returns>TRUE, wenn Modul vorhanden</returns>
        public static bool IsProductFeatureInstalled(string upgradeCode, string feature)
        {
            try
            {
                StringBuilder szProductCode = new StringBuilder(39);

                for (int i = 0; i < 2; i++)
                {
                    int enumResult = NativeMethods.MsiEnumRelatedProducts(upgradeCode, 0, i, szProductCode);
                    
                    Logging.LogInfo(String.Format("MsiEnumRelatedProducts result: {0}", enumResult));

                    if (enumResult == 0)
                    {
                        INSTALLSTATE stateMSI = NativeMethods.MsiQueryFeatureState(szProductCode.ToString(), feature);

                        Logging.LogInfo(String.Format("MsiQueryFeatureState result: {0}", stateMSI));

                        return stateMSI == INSTALLSTATE.INSTALLSTATE_LOCAL;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Öffnet einen Verweis
        /// </summary>
        /// <param name="filePath">File path.</param> 
        /// <param name="fileName">File name.</param> 
        public static void OpenLnkFile(string filePath, string fileName)
        {
            // Allgemein
            string fullPath = Path.Combine(filePath, fileName);
            if (File.Exists(fullPath))
            {
                new Process { StartInfo = { FileName = fullPath } }.Start();
            }
        }
    }
}
