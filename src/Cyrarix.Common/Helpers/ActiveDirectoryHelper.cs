namespace Cyrarix.Common.Helpers
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Helps using Active Directory.
    /// </summary>
    public static class ActiveDirectoryHelper
    {
        /// <summary>
        /// Determines whether the given SamAccountName is valid.
        /// </summary>
        /// <param name="samAccountName">The SamAccountName to validate.</param>
        /// <returns>True if the name is valid, otherwise, false.</returns>
        public static bool ValidateSamAccountName(string samAccountName)
        {
            // Null and empty input throw instead of returning false.
            if (string.IsNullOrEmpty(samAccountName))
            {
                throw new ArgumentNullException("samAccountName");
            }

            // The first alternative matches any non-empty string with no double quote. The second
            // adds a prefix of letters, digits, dots, hyphens and German umlauts/ß, then a
            // backslash, then text without quotes. The method therefore returns false only when
            // the name contains a double quote.
            var regex = new Regex(@"^([^""]+)$|^([a-zA-Z0-9.\-öÖüÜäÄß]+[\\][^""]+)$");

            return regex.IsMatch(samAccountName);
        }
    }
}
