using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Repository.Extensions;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Interfaces;
using DomainModel = Cyrarix.Common.Models.DomainModel;

namespace Cyrarix.Common.Repository
{
    /// <summary>
    /// The mobile print server entry (class DalroTo-MobileServer) in the servers container.
    /// </summary>
    public class MobilePrintServerStore : IMobilePrintServerStore
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IRepository repository;

        public MobilePrintServerStore(IRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Stamps the time users last changed on the server entry, so the mobile print server
        /// picks them up; reset clears it once the server has been told to sync. Without a
        /// registered server there is nothing to stamp.
        /// </summary>
        public void UpdateUserSyncTime(bool resetUserSyncTime)
        {
            logger.Trace("UpdateUserSyncTime ... entering");
            try
            {
                using (var server = FindServer())
                {
                    if (server == null)
                    {
                        logger.Info("No mobile print server registered.");
                        return;
                    }

                    server.SetSingleValue(Constants.AdLds.User.DalroToTpUserSyncTime, resetUserSyncTime ? (object)null : DateTime.UtcNow);
                    server.CommitChanges();
                }
            }
            finally
            {
                logger.Trace("UpdateUserSyncTime ... leaving");
            }
        }

        /// <summary>
        /// The registered server, or null when none is registered.
        /// </summary>
        public MobileServerModel GetMobileServer()
        {
            logger.Trace("GetMobileServer ... entering");
            try
            {
                using (var server = FindServer())
                {
                    if (server == null)
                    {
                        return null;
                    }

                    int.TryParse(server.GetPropertyValueAsString(Constants.AdLds.MobileServer.DalroToTpmpsRegistrationState), out var step);
                    return new MobileServerModel
                    {
                        ExternalUrl = server.GetPropertyValueAsString(Constants.AdLds.MobileServer.DalroToTpServerUrlExt),
                        EMail = server.GetPropertyValueAsString(Constants.AdLds.MobileServer.DalroToCbEMailAddress),
                        CbRoot = server.GetPropertyValueAsString(Constants.AdLds.MobileServer.DalroToCbRoot),
                        Step = step
                    };
                }
            }
            finally
            {
                logger.Trace("GetMobileServer ... leaving");
            }
        }

        /// <summary>
        /// The URL (Item1) and e-mail address (Item2) to register with: those given, or else the
        /// ones the registered server holds.
        /// </summary>
        public Tuple<string, string> GetInternalMobileServerUrl(int registrationStep, string internalUrl, IEnumerable<DomainModel> domains, string eMail)
        {
            logger.Trace("GetInternalMobileServerUrl ... entering");
            try
            {
                logger.Info($"Step: {registrationStep}, domains: {domains?.Count() ?? 0}");
                var server = GetMobileServer();
                var url = string.IsNullOrEmpty(internalUrl) ? server?.ExternalUrl : internalUrl;
                var mail = string.IsNullOrEmpty(eMail) ? server?.EMail : eMail;
                return new Tuple<string, string>(url, mail);
            }
            finally
            {
                logger.Trace("GetInternalMobileServerUrl ... leaving");
            }
        }

        public void SetMobileServerCbRoot(string cbRoot)
        {
            logger.Trace("SetMobileServerCbRoot ... entering");
            try
            {
                using (var server = FindServer())
                {
                    if (server == null)
                    {
                        throw new AdamException(AdamException.ErrorCodes.ObjectNotFound, new List<string> { Constants.AdLds.MobileServer.ClassName });
                    }

                    server.SetSingleValue(Constants.AdLds.MobileServer.DalroToCbRoot, string.IsNullOrEmpty(cbRoot) ? null : cbRoot);
                    server.CommitChanges();
                }
            }
            finally
            {
                logger.Trace("SetMobileServerCbRoot ... leaving");
            }
        }

        /// <summary>
        /// Records the registration step reached with the server's URLs and e-mail address,
        /// adding the server entry (named after the computer) on first registration.
        /// </summary>
        public void SetMobileServer(int registrationStep, TpmpsResponseModel responseModel, string computerName, string eMail, string internalUrl)
        {
            logger.Trace("SetMobileServer ... entering");
            try
            {
                logger.Info($"Step: {registrationStep}, result: {responseModel?.Result}");
                var server = FindServer();
                DirectoryEntry servers = null;
                try
                {
                    if (server == null)
                    {
                        // The new entry may share the parent's connection, so the parent is kept
                        // open until the entry is written.
                        servers = new DirectoryEntry(Repository.GetPath(repository, repository.RdnServers));
                        server = servers.Children.Add($"CN={computerName}", Constants.AdLds.MobileServer.ClassName);
                        // Set as well, for directories that do not take it from Add.
                        server.Properties["objectClass"].Value = Constants.AdLds.MobileServer.ClassName;
                    }

                    // The URL registered with is the one the caller gives (the client's external
                    // URL). Empty values are left out: a new entry must not carry empty attributes.
                    var values = new Dictionary<string, string>
                    {
                        { Constants.AdLds.MobileServer.DalroToTpServerUrl, internalUrl },
                        { Constants.AdLds.MobileServer.DalroToTpServerUrlExt, internalUrl },
                        { Constants.AdLds.MobileServer.DalroToCbEMailAddress, eMail },
                        { Constants.AdLds.MobileServer.DalroToTpmpsRegistrationState, registrationStep.ToString() }
                    };
                    foreach (var value in values.Where(value => !string.IsNullOrEmpty(value.Value)))
                    {
                        server.SetSingleValue(value.Key, value.Value);
                    }

                    server.CommitChanges();
                }
                finally
                {
                    server?.Dispose();
                    servers?.Dispose();
                }
            }
            finally
            {
                logger.Trace("SetMobileServer ... leaving");
            }
        }

        private DirectoryEntry FindServer()
        {
            return LicenseServerStore.FindOne(repository, Constants.AdLds.MobileServer.ClassName);
        }
    }
}
