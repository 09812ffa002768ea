using Cyrarix.Common.Helpers;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// A user search. AnalyzeFilter turns the search text into the filters the user service
    /// reads: "group:NAME" selects a group's members, "domain:NAME" a domain, any other text
    /// is matched against display and logon names in AD LDS.
    /// </summary>
    public class UserFilterModel
    {
        private const string groupPrefix = "group:";
        private const string domainPrefix = "domain:";

        private readonly string searchText;

        public UserFilterModel(string searchText, string adFilter)
        {
            this.searchText = searchText;
            AdFilter = adFilter;
        }

        /// <summary>
        /// An LDAP filter for the Active Directory folders to take the users from.
        /// </summary>
        public string AdFilter { get; set; }

        public string GroupName { get; set; }

        /// <summary>
        /// The LDAP filter for the AD LDS users.
        /// </summary>
        public string AdamFilter { get; set; }

        public string DomainFilter { get; set; }

        public void AnalyzeFilter()
        {
            var text = searchText?.Trim() ?? string.Empty;
            var userClassFilter = $"(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})";

            if (text.StartsWith(groupPrefix, System.StringComparison.OrdinalIgnoreCase))
            {
                GroupName = text.Substring(groupPrefix.Length).Trim();
                text = string.Empty;
            }
            else if (text.StartsWith(domainPrefix, System.StringComparison.OrdinalIgnoreCase))
            {
                DomainFilter = text.Substring(domainPrefix.Length).Trim();
                text = string.Empty;
            }

            if (text.Length == 0)
            {
                AdamFilter = userClassFilter;
                return;
            }

            var value = text.EscapeLdapSearchFilter();
            AdamFilter = $"(&{userClassFilter}(|({ActiveDirectoryUserProperties.DisplayName}=*{value}*)({ActiveDirectoryUserProperties.LogonName}=*{value}*)))";
        }
    }
}
