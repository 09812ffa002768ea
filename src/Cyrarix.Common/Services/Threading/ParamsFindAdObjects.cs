/*
 * A plain property bag with no logic of its own. It lets a caller pass search settings, paging
 * values and a users-and-groups list as one object; every property is null, false or zero until
 * set.
 */
using System;
using System.Collections.Generic;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.UserManagement;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Services.Threading
{
    public class ParamsFindAdObjects
    {
        public String AdFolderPath { get; set; }
        public AdSearchModel SearchModel { get; set; }
        public UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel> UserAndGroupDomainModelDomainModelList { get; set; }
        public String Filter { get; set; }
        public List<String> GroupDuplicateFilter { get; set; }
        public MultiTenancyConfigModel MultiTenancyConfig { get; set; }
        public Boolean GroupsOnly { get; set; }
        public Int32 MaxUserCount { get; set; }
        public int Offset { get; set; }
        public Boolean SearchInSubFolder { get; set; }
    }
}
