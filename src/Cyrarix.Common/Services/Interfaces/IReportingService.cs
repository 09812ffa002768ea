/*
 * Returns subscription validity and maps an array of nullable filter values to another such array.
 */
using Cyrarix.Common.Models.Reporting;

namespace Cyrarix.Common.Services.Interfaces
{
    public interface IReportingService
    {
        SubscriptionModel GetValidity();
        int?[] ChangeStatusOfFilter(int?[] filters);
    }
}
