using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;

namespace Tests.Shared.Apps
{
    /// <summary>
    /// The ResultModel that the apps' JSON actions answer, with its value read as T.
    /// </summary>
    public class Result<T>
    {
        public T Value { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorCode { get; set; }
    }

    /// <summary>
    /// The started web host and an admin signed in at the admin shell's log-on page
    /// (/fw/Account/LogOn): an account of the Windows sign-in stand-in in the group "dalroto
    /// configuration admins". The admin's client keeps its cookies; no client follows redirects.
    /// </summary>
    public sealed class AdminFixture : IDisposable
    {
        public const string AdminName = "tpadmin";
        public const string AdminPassword = "S3cret!";

        private readonly WebHost host = new WebHost();

        public AdminFixture()
        {
            StandIns.AddUser(AdminName, AdminPassword, "dalroto configuration admins");
            Admin = NewClient();
            var response = LogOn(Admin, @"DALROTO\" + AdminName, AdminPassword);
            if (response.StatusCode != HttpStatusCode.Found)
            {
                throw new InvalidOperationException("The admin's log-on was refused: " + response.Content.ReadAsStringAsync().Result);
            }
        }

        public string Url => host.Url;

        public HttpClient Admin { get; }

        public static HttpClient NewClient() =>
            new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            {
                Timeout = TimeSpan.FromMinutes(3)
            };

        /// <summary>
        /// Posts the log-on form; a log-on that succeeds redirects to the control panel.
        /// </summary>
        public HttpResponseMessage LogOn(HttpClient client, string userName, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "UserName", userName }, { "Password", password } });
            return client.PostAsync(Url + "fw/Account/LogOn?ReturnUrl=%2ffw%2fCP%2fIndex", form).Result;
        }

        /// <summary>
        /// The admin's call of a JSON action (GET, or POST with a form), read as T.
        /// </summary>
        public T Json<T>(string path, Dictionary<string, string> form = null)
        {
            var response = form == null ? Admin.GetAsync(Url + path).Result : Admin.PostAsync(Url + path, new FormUrlEncodedContent(form)).Result;
            response.EnsureSuccessStatusCode();
            return new JavaScriptSerializer().Deserialize<T>(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Writes an entry to the web apps' event log, as the product's parts do.
        /// </summary>
        public void WriteEventLogEntry(string source, string message, EventLogEntryType type)
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + host.EventLogFolder);
            EventLog.WriteEntry(source, message, type);
        }

        public void Dispose()
        {
            Admin.Dispose();
            host.Dispose();
        }
    }
}
