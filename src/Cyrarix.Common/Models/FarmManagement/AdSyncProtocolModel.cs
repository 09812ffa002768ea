using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Models.FarmManagement
{
    /// <summary>
    /// The protocol of an AD sync, kept in Protocol.xml.
    /// </summary>
    public class AdSyncProtocolModel
    {
        private bool? isNew;

        public AdSyncProtocolModel()
        {
        }

        public AdSyncProtocolModel(DateTime syncDate)
        {
            SyncDate = syncDate;
        }

        public DateTime SyncDate { get; set; }

        public List<AdSyncUser> Users { get; set; } = new List<AdSyncUser>();

        /// <summary>
        /// Whether the sync changed any user; can be set to carry over another protocol's answer.
        /// </summary>
        [XmlIgnore]
        public bool IsNew
        {
            get => isNew ?? Users.Any(user => user.AdUserSyncStatus != UserSyncStatus.UnChanged);
            set => isNew = value;
        }

        /// <summary>
        /// Appends each user's status date, in local time, to its additional information.
        /// </summary>
        public void ConvertUserDatesToLocalString()
        {
            foreach (var user in Users.Where(user => user.StatusDate != default))
            {
                user.AdditionalInformation += user.StatusDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
