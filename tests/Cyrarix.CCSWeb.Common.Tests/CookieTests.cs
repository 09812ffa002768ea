/*
 * Exercises the static Cookie accessors against hand-built HttpContext objects, and the string
 * Encrypt and Decrypt extensions. The first test imitates two requests: values set under one
 * context land in its response cookies, are copied into a second request, and are read back once
 * CurrentHttpContext points there.
 */
using System.IO;
using System.Web;
using Cyrarix.CCSWeb.Common;
using Cyrarix.Common.ExceptionHandling;
using Xunit;

namespace Cyrarix.CCSWeb.Common.Tests
{
    public class CookieTests
    {
        private static HttpContext NewContext()
        {
            // Empty file name and query, a fixed URL, and a response that writes into a
            // StringWriter: enough for cookie collections with no server running.
            return new HttpContext(new HttpRequest(string.Empty, "http://localhost/fw/", string.Empty), new HttpResponse(new StringWriter()));
        }

        [Fact]
        public void ValuesWrittenToCookiesAreReadBackOnTheNextRequest()
        {
            var first = NewContext();
            Cookie.CurrentHttpContext = first;
            Cookie.AdamServerName = "ldap.example.test";
            Cookie.AdamServerPort = 389;

            // Two properties were set, so there are two cookies, and neither value may hold the
            // server name as plain text.
            Assert.Equal(2, first.Response.Cookies.Count);
            var next = NewContext();
            foreach (string key in first.Response.Cookies.AllKeys)
            {
                var cookie = first.Response.Cookies[key];
                Assert.DoesNotContain("ldap", cookie.Value);
                next.Request.Cookies.Add(new HttpCookie(key, cookie.Value));
            }

            Cookie.CurrentHttpContext = next;
            Assert.Equal("ldap.example.test", Cookie.AdamServerName);
            Assert.Equal(389u, Cookie.AdamServerPort);

            // A context with no cookies, so a setting that was never written raises
            // ConfigException.
            Cookie.CurrentHttpContext = NewContext();
            Assert.Throws<ConfigException>(() => Cookie.AdamPartitionName);
        }

        [Fact]
        public void EncryptionRoundTripsAndRejectsForeignText()
        {
            var cypher = "Ümlaut, path=/CCREST".Encrypt();

            // Encrypting the same text twice must give different output.
            Assert.NotEqual(cypher, "Ümlaut, path=/CCREST".Encrypt());
            Assert.Equal("Ümlaut, path=/CCREST", cypher.Decrypt());
            // Text that Encrypt did not produce decrypts to an empty string instead of throwing.
            Assert.Equal(string.Empty, "AAAA".Decrypt());
        }
    }
}
