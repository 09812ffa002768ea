/*
 * Reporting contract returning event log entries, sorted by the named property per
 * sortDescription.
 */
using Cyrarix.Common.Models.FarmManagement;
using System.Collections.Generic;

namespace CCSAdminReporting.Services.Interfaces
{
    public interface IAdminReportingService
    {
        List<EventLogEntriesModel> GetLogEntries(string sortPropertyName, string sortDescription);
    }
}
