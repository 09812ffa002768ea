/*
 * Checks that ValidateUser answers false, without throwing, for an empty or null user name,
 * whatever the password.
 */
using Cyrarix.CCSWeb.Common;
using Xunit;

namespace Cyrarix.CCSWeb.Common.Tests
{
    public class MembershipProviderTests
    {
        [Fact]
        public void EmptyUserNameIsRefused()
        {
            var provider = new CCSMembershipProvider();

            Assert.False(provider.ValidateUser(string.Empty, "secret"));
            Assert.False(provider.ValidateUser(null, "secret"));
        }
    }
}
