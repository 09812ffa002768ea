/*
 * Result model carrying the server list; ServerList starts as an empty list.
 */
using Cyrarix.Common.Models;
using System.Collections.Generic;

namespace CCSAdminReporting.ViewModel
{
    public class LicenseServerListResultViewModel : ResultModel
    {
        public LicenseServerListResultViewModel()
        {
            ServerList = new List<LicenseServerListViewModel>();
        }

        public IEnumerable<LicenseServerListViewModel> ServerList { get; set; }
    }
}
