using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Tests.Shared;
using Xunit;

namespace CCSAdminFramework.Tests
{
    /// <summary>
    /// The admin shell as served at /fw by the started web host.
    /// </summary>
    public class CPTests : IClassFixture<WebHostFixture>
    {
        public class ModulesResult
        {
            public List<ModuleResult> Value { get; set; }
        }

        public class ModuleResult
        {
            public string Id { get; set; }
        }

        private readonly WebHostFixture host;

        public CPTests(WebHostFixture host)
        {
            this.host = host;
        }

        private HttpResponseMessage Get(string path) => host.Client.GetAsync(host.BaseUrl + path).Result;

        private static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        private string PostLogOn(string userName, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "UserName", userName }, { "Password", password } });
            var response = host.Client.PostAsync(host.BaseUrl + "Account/LogOn?ReturnUrl=%2ffw%2fCP%2fIndex", form).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(response.Headers.Contains("Set-Cookie") && response.Headers.GetValues("Set-Cookie").Any(c => c.StartsWith(".CCSADMIN=")));
            return Body(response);
        }

        [Fact]
        public void GetModulesListsTheModulesOfTheShippedCatalogue()
        {
            var shipped = XDocument.Load(Path.Combine(StandIns.Root, "004_CCSAdminFramework", "src", "App_Data", "tpscp.xml"))
                .Descendants("Module").Select(m => (string)m.Element("Id")).ToList();

            var result = new JavaScriptSerializer().Deserialize<ModulesResult>(Body(Get("CP/GetModules")));

            var ids = result.Value.Select(m => m.Id).ToList();
            Assert.NotEmpty(shipped);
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
            var version = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Body(Get("CP/GetVersion")));

            Assert.False(string.IsNullOrEmpty((string)version["Version"]));
            Assert.False(string.IsNullOrEmpty((string)version["CCSCommonVersion"]));
        }

        [Fact]
        public void IndexWithoutLogOnRedirectsToTheLogOnPage()
        {
            var response = Get("CP/Index");

            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.StartsWith("/fw/Account/LogOn?ReturnUrl=", response.Headers.Location.OriginalString);
        }

        [Fact]
        public void LogOnWithAnEmptyUserNameShowsTheValidationMessage()
        {
            var page = PostLogOn(string.Empty, "secret");

            Assert.Contains("<span class=\"field-validation-error\">A domain user name (DOMAIN\\user) is required</span>", page);
        }

        [Fact]
        public void LogOnIsRefusedWithoutWindowsSignIn()
        {
            var page = PostLogOn("DOMAIN\\admin", "secret");

            Assert.Contains("The user name or password is incorrect", page);
        }
    }
}
