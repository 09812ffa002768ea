using System;
using System.Collections.Generic;

namespace Cyrarix.Common.DTOs
{
    public class AdSyncProtocolModelDto
    {
        public AdSyncProtocolModelDto()
        {
            Users = new List<AdSyncUserDto>();
        }

        /// <summary>
        /// A list, not an IEnumerable: XmlSerializer cannot write or read an interface-typed
        /// member.
        /// </summary>
        public List<AdSyncUserDto> Users { get; set; }
        public bool IsNew { get; set; }
        public DateTime SyncDate { get; set; }
    }
}
