/*
 * Maps host cache records to server list rows: Host becomes Server and LastAccess becomes
 * RequestTime.
 */
using Cyrarix.Common.Services.Models;
using System.Collections.Generic;

namespace CCSAdminReporting.ViewModel.Extensions
{
    public static class LicenseServerListExtension
    {
        public static LicenseServerListViewModel ToViewModel(this HostCacheModel hostCacheModel)
        {
            return new LicenseServerListViewModel()
            {
                Server = hostCacheModel.Host,
                RequestTime = hostCacheModel.LastAccess
            };
        }

        /// <summary>
        /// The sequence is enumerated once into a new list in the same order, so a caller's sorting
        /// is kept.
        /// </summary>
        public static IEnumerable<LicenseServerListViewModel> ToViewModels(this IEnumerable<HostCacheModel> hostCacheModels)
        {
            var list = new List<LicenseServerListViewModel>();
            foreach (var hostCacheModel in hostCacheModels)
            {
                list.Add(hostCacheModel.ToViewModel());
            }
            return list;
        }
    }
}
