using Cyrarix.Common.Models.Reporting;
using CyrarixCCS_WebApi_3._1.Services.Models.ReportScheduleService;

namespace Cyrarix.Common.Services.Interfaces
{
    public interface IReportingService
    {
        SubscriptionModel GetValidity();
        /// <summary>
        /// Takes and returns nullable ints, so null entries may appear in either array.
        /// </summary>
        int?[] ChangeStatusOfFilter(int?[] filters);
    }
}
