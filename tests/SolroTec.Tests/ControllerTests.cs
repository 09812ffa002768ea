using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using SolroTec.Controllers;
using Xunit;

namespace SolroTec.Tests
{
    /// <summary>
    /// CPController as the app's own container (Global) builds it.
    /// </summary>
    public class ControllerTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture app;

        public ControllerTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void GetCyrarixServer_ListsTheSeededLicenseServer()
        {
            var result = (ResultModel)app.Container.Resolve<CPController>().GetCyrarixServer(null).Data;

            Assert.Null(result.ErrorMessage);
            var server = Assert.Single((List<FarmManagementServer>)result.Value);
            Assert.Equal(Cyrarix.Common.Enums.ServerTyp.CcsServer, server.ServerTyp);
            Assert.Equal("licsrv.dalroto.local", server.Server.ServerName);
        }

        [Fact]
        public void GetEventLogSourceEntries_ListsTheSourcesWrittenToTheLocalEventLog()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "eventlog-tests-" + Guid.NewGuid().ToString("N")));
            EventLog.CreateEventSource("CCSAdminFramework", "CCS Management Console");
            EventLog.WriteEntry("CCSAdminFramework", "farm check", EventLogEntryType.Error);

            var result = (ResultModel)app.Container.Resolve<CPController>().GetEventLogSourceEntries().Data;

            Assert.Null(result.ErrorMessage);
            Assert.Equal(new List<string> { "CCSAdminFramework" }, result.Value);
        }

        [Fact]
        public void SetEventLogSyncServiceConfig_EmptyUserName_AnswersWithTheError()
        {
            var model = new EventLogSyncServiceModel { StartName = string.Empty, Password = "secret" };

            var result = (ResultModel)app.Container.Resolve<CPController>().SetEventLogSyncServiceConfig(model).Data;

            Assert.EndsWith(((int)AdException.ErrorCodes.CANT_VERIFY_IIS_USER).ToString("D4"), result.ErrorCode);
        }
    }
}
