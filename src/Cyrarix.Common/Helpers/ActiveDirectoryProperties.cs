namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// Attribute names of a user. The DalroTo names are those of the AD LDS schema
    /// (Repository/Constants.cs); SamAccountName and UserPrincipalName are Active Directory's.
    /// </summary>
    public static class ActiveDirectoryUserProperties
    {
        public const string ObjectClass = "User";
        public const string SecurityIdentifier = "objectSid";
        public const string DisplayName = "displayName";
        public const string DistinguishedName = "distinguishedName";
        public const string EmailAddress = "DalroTo-cbeMailAddress";
        public const string LogonName = "DalroTo-ccLogonName";
        public const string SamAccountName = "sAMAccountName";
        public const string UserPrincipalName = "userPrincipalName";
        public const string DisabledFlag = "msDS-UserAccountDisabled";
        public const string IsMarkedForDeletion = "DalroTo-ccIsMarkedForDeletion";
        public const string DalroTo = "DalroTo-tpUserEnabled";
        public const string DalroToTime = "DalroTo-tpUserEnabledTime";
        public const string DalroToMobilePrintServerEnabled = "DalroTo-tpmpsEnabled";
        public const string DalroToPingPongEnabled = "DalroTo-ppEnabled";
        public const string DalroToClusterCommEnabled = "DalroTo-ccEnabled";
        public const string ManagedGroupSidList = "DalroTo-ccGroup";
    }

    /// <summary>
    /// Object classes and attribute names used when searching users, groups and folders.
    /// </summary>
    public static class ActiveDirectoryUsersAndGroupsProperties
    {
        public const string UserClass = "User";
        public const string Name = "name";
        public const string ContainerClass = "container";
        public const string OrganizationalUnitClass = "organizationalUnit";
        public const string BuiltInDomainClass = "builtinDomain";
    }
}
