namespace Cyrarix.Common.Repository.Models
{
    /// <summary>
    /// An Active Directory user as the store caches it.
    /// </summary>
    public class UserPrincipalDataModel
    {
        public string UserPrincipalName { get; set; }
        public string SamAccountName { get; set; }
        public string SecurityIdentifier { get; set; }
        public string LogonName { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string DistinguishedName { get; set; }
        public bool Enabled { get; set; }
    }
}
