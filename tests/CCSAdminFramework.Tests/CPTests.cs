/*
 * Checks the admin shell at fw/ over HTTP against the web host that the shared AdminFixture
 * starts, once for all tests in the class. Anonymous calls go through Get, which takes a fresh
 * client from AdminFixture.NewClient on each call. The signed-in test uses the fixture's Admin
 * client and Json helper instead. PostRefusedLogOn posts a log-on, asserts that it was refused,
 * and returns the page so that each test can look for its own message.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Tests.Shared;
using Tests.Shared.Apps;
using Xunit;

namespace CCSAdminFramework.Tests
{
    /// <summary>
    /// The admin shell as served at /fw by the started web host, to anonymous callers and to the
    /// signed-in admin.
    /// </summary>
    public class CPTests : IClassFixture<AdminFixture>
    {
        /// <summary>
        /// Holds only Id, the one field the catalogue test compares; any other members of each
        /// module in the JSON are left out.
        /// </summary>
        public class ModuleResult
        {
            public string Id { get; set; }
        }

        private readonly AdminFixture host;

        public CPTests(AdminFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Blocks on .Result so the tests stay synchronous, and joins the fixture's base URL, "fw/"
        /// and the path, as in "fw/CP/GetModules".
        /// </summary>
        private HttpResponseMessage Get(string path) => AdminFixture.NewClient().GetAsync(host.Url + "fw/" + path).Result;

        private static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// A refused log-on shows the page again and sets no sign-in cookie.
        /// </summary>
        private string PostRefusedLogOn(string userName, string password)
        {
            var response = host.LogOn(AdminFixture.NewClient(), userName, password);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The Contains check must come first because HttpHeaders.GetValues throws when the
            // header is absent. The assertion passes when there is no Set-Cookie header at all, or
            // none of the headers starts with the sign-in cookie's name.
            Assert.False(response.Headers.Contains("Set-Cookie") && response.Headers.GetValues("Set-Cookie").Any(c => c.StartsWith(".CCSADMIN=")));
            return Body(response);
        }

        [Fact]
        public void GetModulesListsTheModulesOfTheShippedCatalogue()
        {
            // Reads the catalogue from the source tree under StandIns.Root and takes the Id
            // element of every Module in document order; a Module without an Id element gives
            // null.
            var shipped = XDocument.Load(Path.Combine(StandIns.Root, "src", "CCSAdminFramework", "App_Data", "tpscp.xml"))
                .Descendants("Module").Select(m => (string)m.Element("Id")).ToList();

            var result = new JavaScriptSerializer().Deserialize<Result<List<ModuleResult>>>(Body(Get("CP/GetModules")));

            var ids = result.Value.Select(m => m.Id).ToList();
            Assert.NotEmpty(shipped);
            // NotEmpty keeps the comparison from passing when both lists are empty. Assert.Equal
            // on lists also compares order, so the action must return the modules in the order of
            // the file.
            Assert.Equal(shipped, ids);
        }

        [Fact]
        public void VersionsRenders()
        {
            var response = Get("CP/Versions");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("id=\"versions\"", Body(response));
        }

        [Fact]
        public void GetVersionReturnsTheVersionModel()
        {
            // Parsed into a dictionary so no model type is needed. A missing key or a value that
            // is not a string throws, which fails the test as well.
            var version = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Body(Get("CP/GetVersion")));

            Assert.False(string.IsNullOrEmpty((string)version["Version"]));
            Assert.False(string.IsNullOrEmpty((string)version["CCSCommonVersion"]));
        }

        [Fact]
        public void IndexWithoutLogOnRedirectsToTheLogOnPage()
        {
            var response = Get("CP/Index");

            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // Found is 302. The test relies on the client not following redirects, and on Location
            // being the relative log-on URL carrying the requested page as ReturnUrl.
            Assert.StartsWith("/fw/Account/LogOn?ReturnUrl=", response.Headers.Location.OriginalString);
        }

        [Fact]
        public void LogOnWithAnEmptyUserNameShowsTheValidationMessage()
        {
            var page = PostRefusedLogOn(string.Empty, "secret");

            Assert.Contains("<span class=\"field-validation-error\">A domain user name (DOMAIN\\user) is required</span>", page);
        }

        [Fact]
        public void TheSignedInAdminOpensTheControlPanelAndHasTheAdminRoles()
        {
            var index = host.Admin.GetAsync(host.Url + "fw/CP/Index").Result;
            Assert.Equal(HttpStatusCode.OK, index.StatusCode);
            Assert.Contains("id=\"controlPanel\"", Body(index));

            var roles = host.Json<Result<string[]>>("fw/CP/GetUserRoles");
            // The array comparison is order-sensitive, so the roles must come back in exactly this
            // order.
            Assert.Equal(new[] { "dalroto configuration admins", "ServerAdmin", "UserAdmin", "AppAdmin" }, roles.Value);
        }

        [Fact]
        public void LogOnIsRefusedForAWrongPasswordAndForAnAccountInNoConfigurationGroup()
        {
            // A wrong password for a real admin and a correct password for an account added just
            // now with no group must both produce the same message.
            Assert.Contains("The user name or password is incorrect", PostRefusedLogOn(@"DALROTO\" + AdminFixture.AdminName, "wrong"));

            StandIns.AddUser("tpnogroup", "S3cret!");
            Assert.Contains("The user name or password is incorrect", PostRefusedLogOn(@"DALROTO\tpnogroup", "S3cret!"));
        }
    }
}
