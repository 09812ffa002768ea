namespace Cyrarix.Common.Models
{
    /// <summary>
    /// An Active Directory user.
    /// </summary>
    public class UserPrincipalModel
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string UserPrincipalName { get; set; }
        public string SamAccountName { get; set; }
        public string SecurityIdentifier { get; set; }
        public string DistinguishedName { get; set; }
        public string LogonName { get; set; }
        /// <summary>
        /// Enabled defaults to false, so a model filled in without setting it reads as a disabled
        /// account.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
