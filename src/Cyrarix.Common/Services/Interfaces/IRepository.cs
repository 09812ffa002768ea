/*
 * Declares the same connection settings as IRepositoryBase plus one property per store: licence
 * servers, users, mobile server, CCLUCS, licences and Active Directory. It does not extend
 * IRepositoryBase, so an IRepository can be used as one only if its class implements both.
 */
using Cyrarix.Common.Repository;
using Cyrarix.Common.Repository.Core;
using Cyrarix.Common.Repository.Interfaces;
using System.DirectoryServices;

namespace Cyrarix.Common.Services.Interfaces
{
    public interface IRepository
    {
        string Protocol { get; set; }
        string ServerName { get; set; }
        uint ServerPort { get; set; }
        string PartitionName { get; set; }
        string RdnUsers { get; set; }
        string RdnDevices { get; set; }
        string RdnServers { get; set; }
        string UsersPath { get; }
        ILicenseServerStore LicenseServerStore { get; }
        IUserStore UserStore { get; }
        IMobilePrintServerStore MobilePrintServerStore { get; }
        ICclucsStore CclucsStore { get; }
        ILicenseStore LicenseStore { get; }
        IActiveDirectoryStore ActiveDirectoryStore { get; }
    }
}
