using System.DirectoryServices;
using Cyrarix.Common.Repository.Extensions;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// Reads and writes directory entry properties. Plain static methods (not extensions), so they
    /// do not clash with the Repository.Extensions methods of the same names.
    /// </summary>
    public static class ActiveDirectory
    {
        /// <summary>
        /// userAccountControl flag ACCOUNTDISABLE.
        /// </summary>
        private const int accountDisableFlag = 0x2;

        public static string GetPropertyValueAsSid(DirectoryEntry directoryEntry, string propertyName)
        {
            return DirectoryEntryExtension.GetPropertyValueAsSid(directoryEntry, propertyName);
        }

        public static string GetPropertyValueAsString(DirectoryEntry directoryEntry, string propertyName)
        {
            return DirectoryEntryExtension.GetPropertyValueAsString(directoryEntry, propertyName);
        }

        public static void SetSingleValue(DirectoryEntry directoryEntry, string propertyName, object value)
        {
            DirectoryEntryExtension.SetSingleValue(directoryEntry, propertyName, value);
        }

        /// <summary>
        /// An Active Directory account is enabled unless userAccountControl has the disable flag.
        /// </summary>
        public static bool IsUserEnabled(DirectoryEntry directoryEntry)
        {
            var value = directoryEntry.Properties["userAccountControl"].Value;
            if (value == null)
            {
                return true;
            }

            return (System.Convert.ToInt32(value) & accountDisableFlag) == 0;
        }
    }
}
