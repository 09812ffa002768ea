using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using CCSAdminReporting.Controllers;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using Xunit;

namespace CCSAdminReporting.Tests
{
    /// <summary>
    /// The controllers as the app's own container (Global) builds them, with a session of their own.
    /// </summary>
    public class ControllerTests : IClassFixture<AppFixture>
    {
        // A 1x1 PNG.
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        private readonly AppFixture app;

        public ControllerTests(AppFixture app)
        {
            this.app = app;
        }

        private T Resolve<T>() where T : Controller
        {
            var controller = app.Container.Resolve<T>();
            controller.ControllerContext = new ControllerContext(new RequestContext(new FakeContext(), new RouteData()), controller);
            return controller;
        }

        [Fact]
        public void GetLicenseUsageOverview_LicenseServerRefuses_NoLicenseAndNoError()
        {
            var result = (ResultModel)Resolve<TPController>().GetLicenseUsageOverview().Data;

            Assert.Null(result.ErrorMessage);
            var usage = Assert.IsType<LicenseModel>(result.Value);
            Assert.Equal(LicenseType.NoLicense, usage.LicenseType);
            Assert.True(usage.UserActivatedButNoLicenses);
            Assert.True(usage.FreeLicenses < 1);
            Assert.Equal(3, usage.UsedLicenses);
        }

        [Fact]
        public void GetSubscriptionOverview_LicenseServerRefuses_OnlyTheDefaultTitle()
        {
            var result = (ResultModel)Resolve<TPController>().GetSubscriptionOverview().Data;

            Assert.Null(result.ErrorMessage);
            var subscription = Assert.IsType<Cyrarix.Common.Models.Reporting.SubscriptionModel>(result.Value);
            Assert.Equal("Title_ExpireIn", subscription.SubscriptionTitle);
            Assert.Null(subscription.SubscriptionUnitName);
        }

        [Fact]
        public void GetEventLogEntries_ReturnsTheConsolesErrorWrittenToTheLocalEventLog()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "eventlog-tests-" + Guid.NewGuid().ToString("N")));
            EventLog.CreateEventSource("CCSAdminReporting", "CC Licensing Console");
            EventLog.WriteEntry("CCSAdminReporting", "report <failed>", EventLogEntryType.Error);

            var result = (ResultModel)Resolve<TPController>().GetEventLogEntries(null, null).Data;

            Assert.Null(result.ErrorMessage);
            var entry = Assert.Single((List<EventLogEntriesModel>)result.Value);
            Assert.Equal("CCSAdminReporting", entry.Source);
            Assert.Equal("Today", entry.Period);
            Assert.Equal("report &lt;failed&gt;", entry.ErrorDescription);
        }

        [Fact]
        public void UploadImage_ThenExports_GiveThePngAndAPdfHoldingIt()
        {
            var controller = Resolve<CPController>();

            Assert.Null(((ResultModel)controller.UploadImage(Png).Data).ErrorMessage);

            var image = Assert.IsType<FileContentResult>(controller.ExportReportAsImage("r"));
            Assert.Equal("image/png", image.ContentType);
            Assert.Equal(Convert.FromBase64String(Png), image.FileContents);

            var pdf = Assert.IsType<FileContentResult>(controller.ExportReportAsPDF("r"));
            var text = Encoding.ASCII.GetString(pdf.FileContents);
            Assert.StartsWith("%PDF", text);
            Assert.Contains("/Subtype/Image", text);
            Assert.EndsWith("%%EOF\n", text);
        }

        [Fact]
        public void ExportReportAsPDF_NothingUploaded_AnswersTheErrorAsText()
        {
            var result = Assert.IsType<FileContentResult>(Resolve<CPController>().ExportReportAsPDF("r"));

            Assert.Equal("text/plain", result.ContentType);
            Assert.NotEqual("%PDF", Encoding.ASCII.GetString(result.FileContents, 0, Math.Min(4, result.FileContents.Length)));
        }

        private sealed class FakeContext : HttpContextBase
        {
            private readonly HttpSessionStateBase session = new FakeSession();

            public override HttpSessionStateBase Session => session;
        }

        private sealed class FakeSession : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public override object this[string name]
            {
                get { return values.TryGetValue(name, out var value) ? value : null; }
                set { values[name] = value; }
            }
        }
    }
}
