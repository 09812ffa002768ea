// Stands in for WMI's registry provider (class StdRegProv in root\default) for the one method the
// parts call, GetMultiStringValue: it reads the local registry (Mono's own registry here) of the
// hive that hDefKey names, and answers like the provider: ReturnValue 0 with the value in sValue,
// or 2 (not found) where the key or the value is missing.
using Microsoft.Win32;

namespace System.Management
{
    internal static class StdRegProv
    {
        private const uint NotFound = 2;

        internal static bool Serves(ManagementObject target, string methodName)
        {
            return target is ManagementClass
                && string.Equals(target.Path.Path, nameof(StdRegProv), StringComparison.OrdinalIgnoreCase)
                && methodName == nameof(GetMultiStringValue);
        }

        internal static ManagementBaseObject GetMultiStringValue(ManagementBaseObject inParameters)
        {
            var result = new ManagementBaseObject();
            using (var hive = RegistryKey.OpenBaseKey((RegistryHive)(int)(uint)inParameters["hDefKey"], RegistryView.Default))
            using (var key = hive.OpenSubKey((string)inParameters["sSubKeyName"]))
            {
                var value = key?.GetValue((string)inParameters["sValueName"]) as string[];
                result["ReturnValue"] = value == null ? NotFound : 0u;
                result["sValue"] = value;
            }

            return result;
        }
    }
}
