/*
 * String helpers: a culture-free, case-insensitive equality test and LDAP search filter escaping.
 */
using System;
using System.Text;

namespace Cyrarix.Common.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Compares two strings ignoring case; two nulls are equal.
        /// </summary>
        public static bool EqualsToLower(this string value, string other)
        {
            // The ordinal comparison ignores culture; a null and a non-null string are unequal.
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Escapes the characters that have a meaning in an LDAP search filter (RFC 4515).
        /// </summary>
        public static string EscapeLdapSearchFilter(this string value)
        {
            if (value == null)
            {
                // Null passes through unchanged rather than throwing.
                return null;
            }

            // The input length is the least capacity needed, since escaping only lengthens the
            // text.
            var escaped = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                // Each of the five special characters becomes a backslash and two hex digits, so
                // (cn=*) becomes \28cn=\2a\29; every other character is copied as it is.
                switch (c)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }
    }
}
