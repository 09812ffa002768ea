using System;
using Microsoft.Win32;

namespace Installer.Common.System
{
    public partial class RegistryEx
    {
        /// <summary>
        /// Gibt für den Namen des RegistryKeys den entsprechenden Wert zurück.
        /// </summary>
        /// <param name="baseKey"></param>
        /// <returns></returns>
        public static RegistryKey GetBaseKeyByString(string baseKey)
        {
            switch (baseKey.ToLower())
            {
                case "hklm": return Registry.LocalMachine;

                case "hkcu": return Registry.CurrentUser;

                case "hkcr": return Registry.ClassesRoot;

                case "hku": return Registry.Users;

                case "hkcc": return Registry.CurrentConfig;

                default: return Registry.LocalMachine;
            }
        }

        public static RegistryValueKind? GetValueKindByRegistryValue(RegistryKey baseKey, string regKey, string value)
        {
            using (var rootKey = baseKey.OpenSubKey(regKey))
            {
                if (rootKey?.GetValue(value) == null)
                {
                    Logging.LogWarn(string.Format("Key '{0}' or Value {1} not found! Return NULL.", regKey, value));
                    return null;
                }

                return rootKey.GetValueKind(value);
            }
        }

        /// <summary>
        /// Überprüft, ob der gegebene Registry-Schlüsselpfad existiert
        /// </summary>
        /// <param name="regKey">Registry-Schlüsselpfad</param>
        /// <param name="baseKey">Registry-Unterschlüssel (CLASSES_ROOT, CURRENT_USER, LOCAL_MACHINE, USERS, CURRENT_CONFIG)</param>
        /// <returns>TRUE, wenn der Schlüssel existiert</returns>
        public static bool CheckIfRegistryKeyExists(string regKey, RegistryKey baseKey)
        {
            try
            {
                using (var rootKey = baseKey.OpenSubKey(regKey))
                {
                    return rootKey != null;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Überprüft, ob im gegebenen Registry-Schlüsselpfad ein bestimmter Eintrag existiert
        /// </summary>
        /// <param name="regKey">Registry-Schlüsselpfad</param>
        /// <param name="baseKey">Registry-Unterschlüssel (CLASSES_ROOT, CURRENT_USER, LOCAL_MACHINE, USERS, CURRENT_CONFIG)</param>
        /// <param name="value">Registry-Eintrag</param>
        /// <returns>TRUE, wenn der Eintrag existiert</returns>
        public static bool CheckIfRegistryValueExists(string regKey, RegistryKey baseKey, string value)
        {
            try
            {
                using (RegistryKey rootKey = baseKey.OpenSubKey(regKey))
                {
                    return rootKey != null && rootKey.GetValue(value) != null;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gibt den Wert einer Registry-Taste aus
        /// </summary>
        /// <param name="baseKey">Der base key.</param>
        /// <param name="regKey">Der reg key.</param>
        /// <param name="value">Der value.</param>
        public static T GetRegistryValueData<T>(RegistryKey baseKey, string regKey, string value)
        {
            try
            {
                using (RegistryKey rootKey = baseKey.OpenSubKey(regKey))
                {
                    // Schlüssel wurde nicht gefunden
                    if (rootKey == null)
                    {
                        Logging.LogWarn(string.Format("Key at path '{0}' not found! Return NULL.", regKey));
                        return default(T);
                    }

                    String output = string.Empty;

                    RegistryValueKind? valueKind = GetValueKindByRegistryValue(baseKey, regKey, value);

                    if (valueKind != null && valueKind == RegistryValueKind.MultiString)
                    {
                        foreach (object obj in (string[])rootKey.GetValue(value))
                        {
                            output += String.Format("{0}^", obj);
                        }
                        output = output.TrimEnd('^');
                    }
                    else
                    {
                        output = rootKey.GetValue(value).ToString();
                    }

                    // Falls ein leerer String zurückgegeben wird, null-Wert zurückgeben
                    if (String.IsNullOrEmpty(output))
                    {
                        Logging.LogInfo(string.Format("Value '{0}' at path '{1}' not found! Return NULL.", value, regKey));
                        return default(T);
                    }

                    RegistryValueKind kind = rootKey.GetValueKind(value);

                    Logging.LogInfo(string.Format("Return data '{0}' ({1}) of value '{2}'", output, kind, value));
                    return (T)Convert.ChangeType(output, typeof(T));
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Legt einen neuen Registry-Wert an
        /// </summary>
        /// <param name="baseKey">Registry-Unterschlüssel (CLASSES_ROOT, CURRENT_USER, LOCAL_MACHINE, USERS, CURRENT_CONFIG)</param>
        /// <param name="regKey">Registry-Schlüsselpfad</param>
        /// <param name="value">Registry-Eintrag</param>
        /// <param name="data">Zu schreibende Registry-Daten</param>
        /// <param name="overwrite">Registry-Eintrag überschreiben falls vorhanden</param>
        /// <param name="valueKind">Typ des Registry-Eintrags (binär, string, etc..)</param>
        /// <returns>TRUE, wenn Registry-Eintrag angelegt wurde</returns>
        public static bool CreateRegistryValue(RegistryKey baseKey, string regKey, string value, object data, bool overwrite,
                                               RegistryValueKind valueKind = RegistryValueKind.Unknown)
        {
            using (baseKey)
            {
                if (!CheckIfRegistryValueExists(regKey, baseKey, value) | overwrite)
                {
                    RegistryKey key = baseKey.CreateSubKey(regKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key != null)
                    {
                        Logging.LogInfo(String.Format("Registry set value: {0}={1} ({2})", value, data, valueKind));
                        key.SetValue(value, data, valueKind);
                    }
                    return true;
                }
                Logging.LogInfo(String.Format(@"Registry key value ({0}\{1}) already exists and overwrite flag was not set.", regKey, value));
                return false;
            }
        }

        /// <summary>
        /// Löscht einen Windows Registry-Schlüsselpfad
        /// </summary>
        /// <param name="regKey">Registry-Schlüsselpfad</param>
        /// <param name="baseKey">Registry-Unterschlüssel (CLASSES_ROOT, CURRENT_USER, LOCAL_MACHINE, USERS, CURRENT_CONFIG)</param>
        /// <returns>TRUE, wenn löschen erfolgreich</returns>
        public static bool RemoveRegistryKey(string regKey, RegistryKey baseKey)
        {
            using (baseKey)
            {
                try
                {
                    Logging.LogInfo(String.Format("Removing key '{0}'", regKey));
                    baseKey?.DeleteSubKeyTree(regKey);
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.LogError(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Löscht eines Windows Registry-Eintrags
        /// </summary>
        /// <param name="regKey">Registry-Schlüsselpfad</param>
        /// <param name="baseKey">Registry-Unterschlüssel (CLASSES_ROOT, CURRENT_USER, LOCAL_MACHINE, USERS, CURRENT_CONFIG)</param>
        /// <param name="value">Registry-Schlüsselpfad</param>
        /// <param name="valueContains">Prüfen, ob String 'value' enthalten ist</param>
        /// <returns>TRUE, wenn löschen erfolgreich</returns>
        public static bool RemoveRegistryValue(string regKey, RegistryKey baseKey, string value, bool valueContains = false)
        {
            try
            {
                using (RegistryKey rmKey = baseKey.OpenSubKey(regKey, true))
                {
                    if (rmKey != null)
                    {
                        if (valueContains)
                        {
                            foreach (string valueName in rmKey?.GetValueNames())
                            {
                                if (valueName.Contains(value))
                                {
                                    Logging.LogInfo(String.Format("Removing value '{0}'", value));
                                    rmKey.DeleteValue(valueName);
                                }
                            }
                            return true;
                        }

                        Logging.LogInfo(String.Format("Removing value '{0}'", value));
                        rmKey?.DeleteValue(value);
                        return true;
                    }

                    Logging.LogWarn(String.Format(@"No key value '{0}' found at path '{1}'.", value, regKey));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }
    }
}
