/*
 * Checks CCSUserRoleProvider after Initialize maps ReadOnly to a group name. It tests which role
 * names exist, and that with no signed-in user IsUserInRole is false and GetRolesForUser is empty.
 */
using System.Collections.Specialized;
using Cyrarix.CCSWeb.Common;
using Xunit;

namespace Cyrarix.CCSWeb.Common.Tests
{
    public class RoleProviderTests
    {
        [Fact]
        public void RolesAreTheConfiguredGroupsAndNeedASignedInUser()
        {
            var provider = new CCSUserRoleProvider();
            provider.Initialize("CCSUserRoleProvider", new NameValueCollection { { "ReadOnly", "Print Auditors" } });

            Assert.True(provider.RoleExists("DalroTo Configuration Admins"));
            Assert.True(provider.RoleExists("serveradmin"));
            Assert.False(provider.RoleExists("Domain Admins"));
            Assert.False(provider.IsUserInRole("DOMAIN\\admin", "ServerAdmin"));
            Assert.Empty(provider.GetRolesForUser("DOMAIN\\admin"));
        }
    }
}
