using Microsoft.Win32;

namespace Installer.Common.System
{
    public partial class RegistryEx
    {
        /// <summary>
        /// The same as GetRegistryValueData(baseKey, regKey, value), for callers that name the
        /// arguments hive, keyRef and value.
        /// </summary>
        public static T GetRegistryValueData<T>(string keyRef, string value, RegistryKey hive)
        {
            return GetRegistryValueData<T>(hive, keyRef, value);
        }
    }
}
