using System.Collections.Generic;
using System.Diagnostics;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Models.FarmManagement;
using Tests.Shared.Apps;
using Xunit;

namespace SolroTec.Tests
{
    /// <summary>
    /// The app's actions as served at /SolroTec by the started web host, called by the admin
    /// signed in at the admin shell.
    /// </summary>
    public class ControllerTests : IClassFixture<AdminFixture>
    {
        private readonly AdminFixture host;

        public ControllerTests(AdminFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void GetCyrarixServer_ListsTheSeededLicenseServer()
        {
            var result = host.Json<Result<List<FarmManagementServer>>>("SolroTec/CP/GetCyrarixServer");

            Assert.Null(result.ErrorMessage);
            var server = Assert.Single(result.Value);
            Assert.Equal(Cyrarix.Common.Enums.ServerTyp.CcsServer, server.ServerTyp);
            Assert.Equal("licsrv.dalroto.local", server.Server.ServerName);
        }

        [Fact]
        public void GetEventLogSourceEntries_ListsTheSourceOfAnEntryWrittenToTheConsolesLog()
        {
            host.WriteEventLogEntry("CCS Management Console", "farm check", EventLogEntryType.Error);

            var result = host.Json<Result<List<string>>>("SolroTec/CP/GetEventLogSourceEntries");

            Assert.Null(result.ErrorMessage);
            Assert.Equal(new List<string> { "CCS Management Console" }, result.Value);
        }

        [Fact]
        public void SetEventLogSyncServiceConfig_EmptyUserName_AnswersWithTheError()
        {
            var form = new Dictionary<string, string> { { "StartName", string.Empty }, { "Password", "secret" } };

            var result = host.Json<Result<object>>("SolroTec/CP/SetEventLogSyncServiceConfig", form);

            Assert.EndsWith(((int)AdException.ErrorCodes.CANT_VERIFY_IIS_USER).ToString("D4"), result.ErrorCode);
        }
    }
}
