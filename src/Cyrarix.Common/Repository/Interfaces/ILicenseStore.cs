/*
 * Declares licence queries keyed by a licence string: product status under a filter, full and demo
 * counts, the licence model list and a cache reset.
 */
using System.Collections.Generic;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Repository.Interfaces;

namespace Cyrarix.Common.Repository.Interfaces
{
    public interface ILicenseStore
    {
        ProductStatusModel GetProductStatus(string license, string filter);
        IEnumerable<LicenseWmiModel> GetLicenseModelList();
        int GetLicenseCount(string license);
        int GetDemoLicenseCount(string license);
        void ResetCache();
    }
}
