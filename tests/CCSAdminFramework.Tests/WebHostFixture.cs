using System;
using System.Net.Http;
using Tests.Shared;

namespace CCSAdminFramework.Tests
{
    /// <summary>
    /// The started web host; the tests talk to /fw over HTTP, without following redirects.
    /// </summary>
    public sealed class WebHostFixture : IDisposable
    {
        private readonly WebHost host = new WebHost();

        public WebHostFixture()
        {
            BaseUrl = host.Url + "fw/";
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
            {
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        public string BaseUrl { get; }

        public HttpClient Client { get; }

        public void Dispose()
        {
            Client.Dispose();
            host.Dispose();
        }
    }
}
