/*
 * Sends requests to the REST routes through WebHostFixture.Send, which returns the HTTP status
 * together with a parsed response carrying Success, ErrorMessage and Value. Request bodies are XML
 * built by XMLConverter. Where Value holds XML text, the test parses it back into a DTO. The tests
 * cover log-on, the licence and the settings of one user looked up by SID, and one path that no
 * operation matches.
 */
using System.Net;
using System.Web;
using System.Xml.Linq;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Services.Models.Enums;
using Xunit;

namespace CCSREST.Tests
{
    /// <summary>
    /// The REST routes as the PowerShell client calls them, through nginx and Mono's ASP.NET.
    /// </summary>
    public class RoutesTests : IClassFixture<WebHostFixture>
    {
        private const string AliceSid = "S-1-5-21-1000000000-2000000000-3000000000-1101";
        private readonly WebHostFixture host;

        public RoutesTests(WebHostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void Auth_succeeds_with_impersonation_off()
        {
            // The password is encrypted with CCSTripleDes before being placed in the XML body; the
            // route expects it in that form.
            var body = XMLConverter.ConvertObjectToXmlString(new LogOnModel { Username = "admin", Domainname = "dalroto.local", Password = CCSTripleDes.Encrypt("secret") });
            var (status, response) = host.Send("POST", "Auth", body);
            Assert.Equal(HttpStatusCode.OK, status);
            // The error message is passed to Assert.True, so a failure shows why the log-on was
            // refused.
            Assert.True(response.Success, response.ErrorMessage);
        }

        [Fact]
        public void Auth_without_user_name_answers_the_error()
        {
            var (_, response) = host.Send("POST", "Auth", XMLConverter.ConvertObjectToXmlString(new LogOnModel { Username = "" }));
            Assert.False(response.Success);
            // StartsWith lets the error message continue after this first sentence.
            Assert.StartsWith("No valid username supplied.", response.ErrorMessage);
        }

        [Fact]
        public void License_is_refused_by_the_licence_server()
        {
            var (_, response) = host.Send("GET", "User/License");
            Assert.True(response.Success, response.ErrorMessage);
            // Value carries the DTO as an XML string, which FromXElement parses.
            var license = XMLConverter.FromXElement<LicenseModelDto>((string)response.Value);
            Assert.Equal(LicenseType.NoLicense, license.LicenseType);
            Assert.True(license.UserActivatedButNoLicenses);
        }

        [Fact]
        public void Settings_of_a_seeded_user()
        {
            var (_, response) = host.Send("GET", "User/DalroTo/Settings?sid=" + AliceSid);
            Assert.True(response.Success, response.ErrorMessage);
            var settings = XMLConverter.FromXElement<DalroToSettingsModelDto>((string)response.Value);
            Assert.Equal("Alice Enabled", settings.DisplayName);
            Assert.True(settings.UserEnabled);
        }

        [Fact]
        public void Settings_of_an_unknown_sid_have_no_value()
        {
            // An unknown SID must still succeed, giving a null Value rather than an error.
            var (_, response) = host.Send("GET", "User/DalroTo/Settings?sid=S-1-5-21-1-2-3-999");
            Assert.True(response.Success, response.ErrorMessage);
            Assert.Null(response.Value);
        }

        [Fact]
        public void Unknown_path_under_a_route_is_not_found()
        {
            // The path falls under a route prefix, but no operation template matches it, so the
            // answer must be 404 and not 405.
            Assert.Equal(HttpStatusCode.NotFound, host.Send("GET", "User/DalroTo/Nothing").Status);
        }
    }
}
