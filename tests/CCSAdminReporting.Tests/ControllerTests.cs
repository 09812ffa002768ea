/*
 * Calls the reporting app's actions under CCSAdminReporting/ as the admin signed in through the
 * shared AdminFixture. It reads JSON results through host.Json and raw responses through Get, with
 * the client that Get uses passed in. The licence tests expect the licence server to refuse and
 * the actions to report that as data rather than as an error. The upload and export test relies on
 * the Admin client's session keeping the uploaded image. The last test logs a second client on, so
 * that its session holds no image.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Models.Reporting;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using Tests.Shared.Apps;
using Xunit;

namespace CCSAdminReporting.Tests
{
    /// <summary>
    /// The app's actions as served at /CCSAdminReporting by the started web host, called by the
    /// admin signed in at the admin shell.
    /// </summary>
    public class ControllerTests : IClassFixture<AdminFixture>
    {
        // A 1x1 PNG.
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        private readonly AdminFixture host;

        public ControllerTests(AdminFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// The client is a parameter so one test can use its own signed-in session instead of
        /// host.Admin.
        /// </summary>
        private HttpResponseMessage Get(HttpClient client, string path) => client.GetAsync(host.Url + "CCSAdminReporting/" + path).Result;

        [Fact]
        public void GetLicenseUsageOverview_LicenseServerRefuses_NoLicenseAndNoError()
        {
            // A refusal must leave ErrorMessage null and show up in the model instead.
            // FreeLicenses < 1 accepts zero as well as negative counts.
            var result = host.Json<Result<LicenseModel>>("CCSAdminReporting/TP/GetLicenseUsageOverview");

            Assert.Null(result.ErrorMessage);
            Assert.Equal(LicenseType.NoLicense, result.Value.LicenseType);
            Assert.True(result.Value.UserActivatedButNoLicenses);
            Assert.True(result.Value.FreeLicenses < 1);
            Assert.Equal(3, result.Value.UsedLicenses);
        }

        [Fact]
        public void GetSubscriptionOverview_LicenseServerRefuses_OnlyTheDefaultTitle()
        {
            var result = host.Json<Result<SubscriptionModel>>("CCSAdminReporting/TP/GetSubscriptionOverview");

            Assert.Null(result.ErrorMessage);
            // Only the default title is set; with no reply from the licence server, the unit name
            // stays null.
            Assert.Equal("Title_ExpireIn", result.Value.SubscriptionTitle);
            Assert.Null(result.Value.SubscriptionUnitName);
        }

        [Fact]
        public void GetEventLogEntries_ReturnsAnErrorWrittenToTheLicensingConsolesLog()
        {
            // The message contains angle brackets so that the test can check that they come back
            // HTML-encoded.
            host.WriteEventLogEntry("CCSAdminReporting", "report <failed>", EventLogEntryType.Error);

            var result = host.Json<Result<List<EventLogEntriesModel>>>("CCSAdminReporting/TP/GetEventLogEntries");

            Assert.Null(result.ErrorMessage);
            // Assert.Single requires this write to be the only entry the action returns. Period is
            // "Today" because the entry was written moments before.
            var entry = Assert.Single(result.Value);
            Assert.Equal("CCSAdminReporting", entry.Source);
            Assert.Equal("Today", entry.Period);
            Assert.Equal("report &lt;failed&gt;", entry.ErrorDescription);
        }

        [Fact]
        public void UploadImage_ThenExports_GiveThePngAndAPdfHoldingIt()
        {
            // Posts the base64 text as the form field imageData; the exports that follow read the
            // image back from the same Admin session.
            var upload = host.Json<Result<object>>("CCSAdminReporting/CP/UploadImage", new Dictionary<string, string> { { "imageData", Png } });
            Assert.Null(upload.ErrorMessage);

            var image = Get(host.Admin, "CP/ExportReportAsImage?reportName=r");
            Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
            // The exported image must be exactly the decoded upload, byte for byte.
            Assert.Equal(Convert.FromBase64String(Png), image.Content.ReadAsByteArrayAsync().Result);

            var pdf = Get(host.Admin, "CP/ExportReportAsPDF?reportName=r");
            // The bytes are read as ASCII only to search for the PDF markers: the header, an image
            // object and the trailer ending in a newline.
            var text = Encoding.ASCII.GetString(pdf.Content.ReadAsByteArrayAsync().Result);
            Assert.StartsWith("%PDF", text);
            Assert.Contains("/Subtype/Image", text);
            Assert.EndsWith("%%EOF\n", text);
        }

        [Fact]
        public void ExportReportAsPDF_NothingUploaded_AnswersTheErrorAsText()
        {
            // A session of its own, with no image uploaded.
            var client = AdminFixture.NewClient();
            host.LogOn(client, @"DALROTO\" + AdminFixture.AdminName, AdminFixture.AdminPassword);

            var result = Get(client, "CP/ExportReportAsPDF?reportName=r");

            // The failure comes back as plain text rather than as a PDF or an error page.
            Assert.Equal("text/plain", result.Content.Headers.ContentType.MediaType);
            Assert.DoesNotContain("%PDF", result.Content.ReadAsStringAsync().Result);
        }
    }
}
