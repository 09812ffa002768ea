/*
 * Reads and changes farm-wide settings and synchronises the directory user store with Active
 * Directory. The read side covers a local event log, Windows service states, WMI-held service
 * configuration, license mode and the stored mobile print server. The write side covers the
 * service account and WMI settings, the license mode and the mobile server registration call. The
 * four sync methods follow one pattern: load all users through the user management service, let it
 * mark, clean up or validate them, collect the results as AdSyncUser rows, run the repository's
 * Cclucs sync, and serialize a protocol to Protocol.xml under the configured settings path.
 * GetLastSyncProtocoll reads that file back, so writers and reader must agree on its name and on
 * the AdSyncProtocolModel shape. Event log and service read failures are logged and rethrown as
 * error-coded exceptions, while per-user and protocol file failures during sync are logged and
 * swallowed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Extensions;
using Microsoft.Win32;
using System.Diagnostics;
using System.Management;
using System.Web.Caching;
using System.Web.Script.Serialization;
using Cyrarix.Common;

namespace Cyrarix.Common.Services
{
	/// <summary>
	/// Keeps no mutable state of its own: all data comes from the four injected services, WMI, the
	/// service manager, the file system or HTTP.
	/// </summary>
	public class FarmManagementService : IFarmManagementService
	{
		private readonly IConfigurationService configurationService;
		private readonly ILicenseManager licenseManager;
		private readonly IRepository repository;
		private readonly IUserManagementService userManagementService;
		/// <summary>
		/// Static, so every instance logs through the same class logger.
		/// </summary>
		private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

		public FarmManagementService(IRepository repository, ILicenseManager licenseManager,
			IConfigurationService configurationService, IUserManagementService userManagementService)
		{
			this.repository = repository;
			this.licenseManager = licenseManager;
			this.configurationService = configurationService;
			this.userManagementService = userManagementService;
		}
		/// <summary>
		/// Walks every entry of the named event log on the local machine and returns each non-empty
		/// source name once, in the order first seen. The List.Contains check makes the cost grow
		/// with entries times distinct sources. Any exception while reading is logged and surfaces
		/// as AdamException ReadFailed.
		/// </summary>
		public List<string> GetEventLogSourceEntries()
		{
            logger.Trace("GetEventLogSourceEntries...");
            try
			{
				var srclist = new List<string>();
				var eventLog = new EventLog("CCS Management Console", Environment.MachineName);
				foreach (EventLogEntry entry in eventLog.Entries)
				{
					if (!String.IsNullOrEmpty(entry.Source) && !srclist.Contains(entry.Source))
					{
						srclist.Add(entry.Source);
					}
				}
				return srclist;
			}
			catch (Exception exc)
			{
				logger.ErrorException("", exc);
				throw new AdamException(AdamException.ErrorCodes.ReadFailed);
			}
		}
		/// <summary>
		/// Builds the model from two WMI queries: the service's logon account from root\cimv2, then
		/// the custom settings class in root\dalroto. Exceptions are not caught here. A property
		/// that WMI returns as null leaves the model's default value in place.
		/// </summary>
		public EventLogSyncServiceModel GetEventLogSyncServiceConfig()
		{
            logger.Trace("GetEventLogSyncServiceConfig...");
            var eventLogSyncServiceModel = new EventLogSyncServiceModel { DisplayName = "EventLogSyncService", Id = "EventLogSyncService" };
			using (var searcher = new ManagementObjectSearcher(@"root\cimv2", string.Format("select StartName from Win32_Service where name='{0}'", "CCEventLogSyncSvc")))
			{
				if (searcher != null)
				{
					// If several instances match, the last one with a non-null StartName wins.
					foreach (ManagementObject obj in searcher.Get())
					{
						if (obj.Properties["StartName"].Value != null)
						{
							eventLogSyncServiceModel.StartName = obj.Properties["StartName"].Value.ToString();
						}
					}
				}
			}
			using (var searcher = new ManagementObjectSearcher(@"root\dalroto", string.Format("select DBConnectionString, SyncInterval, Machines, ChunkingSize from {0}", "CCEventLogSyncSvc")))
			{
				if (searcher != null)
				{
					foreach (ManagementObject obj in searcher.Get())
					{
						foreach (PropertyData field in obj.Properties)
						{
							if (field.Name.Equals("DBConnectionString"))
							{
								if (field.Value != null)
								{
									eventLogSyncServiceModel.DatabaseMainConnectionString = field.Value.ToString();
								}
							}
							else
							if (field.Name.Equals("SyncInterval"))
							{
								if (field.Value != null)
								{
									// WMI holds the interval in seconds and the model shows whole
									// minutes. Integer division truncates, so 150 becomes 2 and
									// -300 becomes 5 after Math.Abs. Since
									// SetEventLogSyncServiceConfig multiplies by 60, a stored 150
									// is written back as 120.
									eventLogSyncServiceModel.SyncInterval = Math.Abs(Convert.ToInt32(field.Value.ToString()) / 60).ToString();
								}
							}
							else
							if (field.Name.Equals("Machines"))
							{
								if (field.Value != null)
								{
									// The cast expects WMI to deliver Machines as a string array;
									// any other type throws InvalidCastException to the caller.
									eventLogSyncServiceModel.MachineNames = ((string[])field.Value).ToList();
								}
							}
							else
							if (field.Name.Equals("ChunkingSize"))
							{
								if (field.Value != null)
								{
									eventLogSyncServiceModel.ChunkingSize = field.Value.ToString();
								}
							}
						}
					}
				}
			}
			return eventLogSyncServiceModel;
		}
		/// <summary>
		/// Reads the protocol written by the sync methods. A missing file, unreadable XML or a bad
		/// settings path all fall through to an empty AdSyncProtocolModel instead of an exception.
		/// </summary>
		public AdSyncProtocolModel GetLastSyncProtocoll()
		{
			string fileName = this.configurationService.GetDefaultSettingsPath();
			fileName = Path.Combine(fileName, "Protocol.xml");
			var ser = new XmlSerializer(typeof(AdSyncProtocolModel));
			var syncProt = new AdSyncProtocolModel();
			try
			{
				using (TextReader tr = new StreamReader(fileName))
				{
					try
					{
						syncProt = (AdSyncProtocolModel)ser.Deserialize(tr);
					}
					finally
					{
						tr.Close();
					}
				}
			}
			catch (Exception)
			{
				//No sync was done
			}
			return syncProt;
		}
		public List<LicenseServer> GetLicenseServer()
		{
			// Copies the license manager's sequence into a new list, so callers can modify the
			// result.
			return licenseManager.GetLicenseServerList().ToList();
		}
		public LicenseServerSettingModel GetLicenseServerSettings()
		{
            logger.Trace("GetLicenseServerSettings...");
            var licSettings = new LicenseServerSettingModel();
			// A true user-extension flag means Manual activation and false means DirectService;
			// SetLicenseServerSettings writes the same mapping back.
			bool userExtEnable = licenseManager.GetTpUserExtEnable(string.Empty);
			licSettings.UserActivationMode = userExtEnable ? Enums.UserAuthenticationModi.Manual : Enums.UserAuthenticationModi.DirectService;
			licSettings.LicenseType = licenseManager.GetLicenseInfo().LicenseType.ToString();
			return licSettings;
		}
		public SubscriptionsSettingModel GetSyncLicenseServerSettings()
		{
            logger.Trace("GetSyncLicenseServerSettings...");
            var userImpersonation = new UserImpersonation();
			var licSettings = new SubscriptionsSettingModel();
			var userExtEnable = licenseManager.GetTpUserExtEnable(string.Empty);
			// The mode comes from DalrotoSyncLicenses, given a fresh UserImpersonation and the
			// current ASP.NET request context, and is translated to the enum.
			licSettings.DalroToSyncSubscriptionsMode =
				DalrotoSyncLicenses.SubscriptionsModeTranslateToEnum(DalrotoSyncLicenses.SubscriptionsMode(userImpersonation, HttpContext.Current));
			licSettings.LicenseType = licenseManager.GetLicenseInfo().LicenseType.ToString();

			return licSettings;
		}
		public void SetMobileServerCbRoot(string cbRoot)
		{
			repository.MobilePrintServerStore.SetMobileServerCbRoot(cbRoot);
		}
		public MobileServerModel GetMobileServerModel()
		{
            logger.Trace("GetMobileServerModel...");          
            // When no server is stored, an empty model with ExternalUrl set to an empty string is
            // used, so callers always get an object with LicenseType filled.
            var mobileServerModel = repository.MobilePrintServerStore.GetMobileServer();
			if (mobileServerModel == null)
			{
				mobileServerModel = new MobileServerModel { ExternalUrl = string.Empty };
			}
			mobileServerModel.LicenseType = licenseManager.GetLicenseInfo().LicenseType.ToString();
			return mobileServerModel;
		}
		public string GetMobileServerCbRoot()
		{
			var mobileServer = repository.MobilePrintServerStore.GetMobileServer();
			// An empty string, not null, signals that no mobile server is stored.
			return mobileServer == null ? string.Empty : mobileServer.CbRoot;
		}
		public EventLogEntriesModel GetSyncSvcStatus()
		{
            logger.Trace("GetSyncSvcStatus...");
            try
			{
				// A service that is not installed reports an empty string, while a failure in the
				// lookup itself becomes WindowsException ServicesReadFailed.
				return new EventLogEntriesModel
				{
					EventlogSyncServiceStatus = GetWindowsServiceStatus("CCEventLogSyncSvc"),
					DBSyncServiceStatus = GetWindowsServiceStatus("CCDbSyncSvc"),
					MailServiceStatus = GetWindowsServiceStatus("TPMailSrv"),
					PublishingServiceStatus = GetWindowsServiceStatus("TPPSrv"),
					AirPrintServiceStatus = GetWindowsServiceStatus("CCPrintService")
				};
			}
			catch (Exception exc)
			{
				logger.ErrorException("", exc);
				throw new WindowsException(WindowsException.ErrorCodes.ServicesReadFailed);
			}
		}
		/// <summary>
		/// Enumerates all services on the local machine and matches the name with string.Equals,
		/// which is ordinal and case-sensitive. Every state other than Running, including paused or
		/// pending states, reports "Stopped". An unknown name returns an empty string.
		/// </summary>
		public string GetWindowsServiceStatus(string serviceName)
		{
            logger.Trace("GetWindowsServiceStatus...");
            var status = string.Empty;
			try
			{
				var srv = ServiceController.GetServices(Environment.MachineName).FirstOrDefault(s => s.ServiceName.Equals(serviceName));
				if (srv != null)
				{
					if (srv.Status == ServiceControllerStatus.Running)
					{
						status = ServiceControllerStatus.Running.ToString();
					}
					else
					{
						status = ServiceControllerStatus.Stopped.ToString();
					}
				}
				return status;
			}
			catch (Exception exc)
			{
				logger.ErrorException("", exc);
				throw new WindowsException(WindowsException.ErrorCodes.ServicesReadFailed);
			}
		}
		public void SetAdamPasswordSettingAttributes(AdamPasswordSettingModel aDamPasswordSettingModel)
		{
            logger.Trace("SetADAMPasswordSettingAttributes...");
            int ccMaxFailedLogonCount = aDamPasswordSettingModel.DalroToCCMaxFailedLogonCount;
			int ccMinPwLength = aDamPasswordSettingModel.DalroToCCMinPwLength;
			int ccPwChangeInterval = aDamPasswordSettingModel.DalroToCCPwChangeInterval;
			int ccPwSettings = aDamPasswordSettingModel.DalroToCCPwSettings;
		}
		/// <summary>
		/// Runs two steps in order: first it changes the service logon account, then it writes the
		/// custom WMI settings. If the first step throws, a WMIException naming "Change" is raised
		/// and the settings are not written.
		/// </summary>
		public void SetEventLogSyncServiceConfig(EventLogSyncServiceModel eventLogSyncServiceModel)
		{
            logger.Trace("SetEventLogSyncServiceConfig...");
            try
			{
				// Win32_Service.Change takes eleven positional arguments, and null leaves a value
				// unchanged. Index 6 is StartName and index 7 is StartPassword, so only the
				// account and password are altered.
				Object[] clist = new Object[] { null, null, null, null, null, null, eventLogSyncServiceModel.StartName, eventLogSyncServiceModel.Password, null, null, null };
				using (var obj = new ManagementObject(string.Format(@"Win32_Service.Name='{0}'", "CCEventLogSyncSvc")))
				{
					obj.InvokeMethod("Change", clist);
				}
			}
			catch (Exception exc)
			{
				logger.ErrorException("", exc);
				throw new WMIException(WMIException.ErrorCodes.MethodFailed, new List<string> { "Change" });
			}
			using (var searcher = new ManagementObjectSearcher(@"root\dalroto", string.Format("select * from {0}", "CCEventLogSyncSvc")))
			{
				if (searcher != null)
				{
					try
					{
						foreach (ManagementObject obj in searcher.Get())
						{
							obj.SetPropertyValue("DBConnectionString", eventLogSyncServiceModel.DatabaseMainConnectionString);
							// Minutes become seconds, so "5" is written as "300". A non-numeric
							// interval throws FormatException inside the try and surfaces as
							// WMIException Unknown. Machines is not written here.
							obj.SetPropertyValue("SyncInterval", (Convert.ToInt32(eventLogSyncServiceModel.SyncInterval) * 60).ToString());
							obj.SetPropertyValue("ChunkingSize", eventLogSyncServiceModel.ChunkingSize);
							// Put commits the changed properties of this instance back to WMI.
							obj.Put();
						}
					}
					catch (Exception exc)
					{
						logger.ErrorException("", exc);
						throw new WMIException(WMIException.ErrorCodes.Unknown);
					}
				}
			}
		}
		public void SetLicenseServerSettings(LicenseServerSettingModel licSettings)
		{
            logger.Trace("SetLicenseServerSettings...");
            // Impersonates the logged-on web user so that the license manager writes the flag
            // under that user's identity, and reverts to the previous identity afterwards.
            WindowsImpersonationContext context = UserImpersonation.ImpersonateAsLogedOnUser(HttpContext.Current);
			licenseManager.SetTpUserExtEnable(string.Empty, licSettings.UserActivationMode == Enums.UserAuthenticationModi.Manual);
			UserImpersonation.UnImpersonate(context);
		}
		public void SetSyncLicenseServerSettings(SubscriptionsSettingModel licSettings)
		{
            logger.Trace("SetSyncLicenseServerSettings...");
            var userImpersonation = new UserImpersonation();
			// The user-extension flag is enabled exactly when the subscriptions mode is Disable;
			// DalrotoSyncLicenses then applies the mode itself using the request context.
			licenseManager.SetTpUserExtEnable(string.Empty, licSettings.DalroToSyncSubscriptionsMode == Enums.DalroToSubscriptionsMode.Disable);
			DalrotoSyncLicenses.DalrotoSyncLicensesMode(licSettings, HttpContext.Current);
		}
		/// <summary>
		/// Collects the SIDs of every stored user, has the service mark users gone from AD as
		/// deleted, cleans up marked users, handles disabled AD users, refreshes display names,
		/// starts the Cclucs sync, and overwrites Protocol.xml. The result array holds the protocol
		/// row count, the sync date as a short date string, and a null third slot.
		/// </summary>
		public string[] SyncAdamWithAd(bool markedForDeletion, MultiTenancyConfigModel multiTenancyConfig)
		{
            logger.Trace("SyncAdamWithAd ... entering");
            var filter = new UserFilterModel(string.Empty, null);
			filter.AnalyzeFilter();
			// Page 1 with int.MaxValue as the page size fetches every user in a single page.
			var users = userManagementService.GetUsers(1, int.MaxValue, filter, multiTenancyConfig);
			var userSids = new List<string>();		
			
			foreach (var u in users.Data)
			{
				userSids.Add(u.SecurityIdentifier);
			}
			
			var removedUsers = userManagementService.MarkRemovedAdUsersAsDeleted(userSids.ToArray(), null, multiTenancyConfig);
			var syncProtocolModel = new AdSyncProtocolModel(DateTime.Now);

			foreach (var removedUser in removedUsers)
			{
				// Removed users are listed as locked until 28 days after EnabledTime, so an
				// EnabledTime on day 1 shows day 29.
				syncProtocolModel.Users.Add(new AdSyncUser(removedUser.DisplayName, removedUser.SecurityIdentifier, "License locked until ",
					removedUser.EnabledTime.AddDays(28.0), UserSyncStatus.Marked, UserSyncStatus.Removed));
			}

			var erasedUsers =userManagementService.CleanUpMarkedForRemovalUsers();
			foreach (var user in erasedUsers)
			{
				// Rows are matched by DisplayName, not SID, and only the first match is replaced
				// by the erased user's own row.
				var existing = syncProtocolModel.Users.FirstOrDefault(el => el.DisplayName == user.DisplayName);
				if (existing != null)
				{
					syncProtocolModel.Users.Remove(existing);
				}
				syncProtocolModel.Users.Add(user.ToAdSyncUser());
			}
			var syncProt = GetLastSyncProtocoll();

			var disabledUsers = userManagementService.GetDisabledAdUsers(userSids.ToArray(),multiTenancyConfig);
			// With markedForDeletion, each disabled user is switched off and flagged before a
			// second cleanup pass removes them. These users are still added to the protocol below
			// with Disabled status.
			if (markedForDeletion)
			{
				foreach (var user in disabledUsers)
				{
					user.EnabledDalroTo = false;
					user.IsMarkedForDeletion = true;
					userManagementService.UpdateUser(user);
				}

				userManagementService.CleanUpMarkedForRemovalUsers();
			}

			foreach (var user in disabledUsers)
			{
				syncProtocolModel.Users.Add(new AdSyncUser(user.DisplayName, user.SecurityIdentifier, "Enabled for DalroTo on ", user.EnabledTime,
					UserSyncStatus.Disabled, UserSyncStatus.Disabled));
			}

			#region Update User Groups
			
			// Refreshes each stored user's DisplayName from its AD principal. A lookup or update
			// failure is logged, and the loop moves on to the next user.
			foreach (UserDomainModel user in users.Data)
			{
				try
				{
					var userPrincipalModel = userManagementService.GetUserPrincipalBySid(user.SecurityIdentifier, multiTenancyConfig);
					user.DisplayName = userPrincipalModel.DisplayName;
					userManagementService.UpdateUser(user);
				}
				catch (AdException exc)
				{
					logger.ErrorException("", exc);
					continue;
				}
				catch (Exception exc2)
				{
					logger.ErrorException("", exc2);
					continue;
				}
			}
			
			#endregion

			// Not awaited, so the Cclucs sync can still be running when this method returns.
			Task.Run(() => repository.CclucsStore.SyncCclucsAsync());

			string fileName = this.configurationService.GetDefaultSettingsPath();
			fileName = Path.Combine(fileName, "Protocol.xml");
			var ser = new XmlSerializer(typeof(AdSyncProtocolModel));

			try
			{
				// Passing false to StreamWriter overwrites the existing protocol rather than
				// appending to it, and a write failure is only logged.
				using (TextWriter tw = new StreamWriter(fileName, false))
				{
					ser.Serialize(tw, syncProtocolModel);
				}
			}
			catch (Exception exc)
			{
				logger.ErrorException(exc.Message, exc);
			}

			return new string[] { syncProtocolModel.Users.Count.ToString(), syncProtocolModel.SyncDate.ToShortDateString(), null };
		}
		/// <summary>
		/// Runs the same sequence as SyncAdamWithAd against the same Protocol.xml and returns the
		/// same three-slot array of row count, short date and null.
		/// </summary>
		public string[] SyncAdamEmailsWithAD(bool markedForDeletion, MultiTenancyConfigModel multiTenancyConfig)
		{
            logger.Trace("SyncAdamEmailsWithAD ... entering");
            var filter = new UserFilterModel(string.Empty, null);
			filter.AnalyzeFilter();
			var users = userManagementService.GetUsers(1, int.MaxValue, filter, multiTenancyConfig);
			var userSids = new List<string>();
			
			foreach (var u in users.Data)
			{
				userSids.Add(u.SecurityIdentifier);
			}

			var removedUsers = userManagementService.MarkRemovedAdUsersAsDeleted(userSids.ToArray(), null, multiTenancyConfig);
			var syncProtocolModel = new AdSyncProtocolModel(DateTime.Now);
			
			foreach (var removedUser in removedUsers)
			{
				syncProtocolModel.Users.Add(new AdSyncUser(removedUser.DisplayName, removedUser.SecurityIdentifier, "License locked until ",
					removedUser.EnabledTime.AddDays(28.0), UserSyncStatus.Marked, UserSyncStatus.Removed));
			}
			
			// Rows for erased users replace earlier rows that have the same DisplayName.
			var erasedUsers = userManagementService.CleanUpMarkedForRemovalUsers();
			
			foreach (UserDomainModel user in erasedUsers)
			{
				var existing = syncProtocolModel.Users.FirstOrDefault(el => el.DisplayName == user.DisplayName);
				if (existing != null)
				{
					syncProtocolModel.Users.Remove(existing);
				}
				syncProtocolModel.Users.Add(user.ToAdSyncUser());
			}
			
			var syncProt = GetLastSyncProtocoll();
			
			var disabledUsers = userManagementService.GetDisabledAdUsers(userSids.ToArray(), multiTenancyConfig);
			
			if (markedForDeletion)
			{
				foreach (var user in disabledUsers)
				{
					user.EnabledDalroTo = false;
					user.IsMarkedForDeletion = true;
					userManagementService.UpdateUser(user);
				}
				
				userManagementService.CleanUpMarkedForRemovalUsers();
			}

			foreach (var user in disabledUsers)
			{
				syncProtocolModel.Users.Add(new AdSyncUser(user.DisplayName, user.SecurityIdentifier, "Enabled for DalroTo on ", user.EnabledTime,
					UserSyncStatus.Disabled, UserSyncStatus.Disabled));
			}

			#region Update User Groups
			
			foreach (UserDomainModel user in users.Data)
			{
				try
				{
					var userPrincipalModel = userManagementService.GetUserPrincipalBySid(user.SecurityIdentifier,multiTenancyConfig);
					user.DisplayName = userPrincipalModel.DisplayName;
					userManagementService.UpdateUser(user);
				}
				catch (AdException exc)
				{
					logger.ErrorException("", exc);
					continue;
				}
				catch (Exception exc2)
				{
					logger.ErrorException("", exc2);
					continue;
				}
			}
			
			#endregion

			// Started without awaiting, as in SyncAdamWithAd.
			Task.Run(() => repository.CclucsStore.SyncCclucsAsync());

			string fileName = this.configurationService.GetDefaultSettingsPath();
			fileName = Path.Combine(fileName, "Protocol.xml");
			var ser = new XmlSerializer(typeof(AdSyncProtocolModel));

			try
			{
				using (TextWriter tw = new StreamWriter(fileName, false))
				{
					ser.Serialize(tw, syncProtocolModel);
				}
			}
			catch (Exception exc)
			{
				logger.ErrorException(exc.Message, exc);
			}

			return new string[] { syncProtocolModel.Users.Count.ToString(), syncProtocolModel.SyncDate.ToShortDateString(), null };
		}

		/// <summary>
		/// Forces IsMultiTenancy to true on the caller's config object for the whole run, and the
		/// finally block restores the original value even when an exception escapes. Other code
		/// holding the same object sees true while the sync runs.
		/// </summary>
		public async Task<AdSyncProtocolModel> SyncAdLdsWithAdAsync(bool removeUsers,MultiTenancyConfigModel multiTenancyConfig, CancellationToken cancellationToken)
		{
            logger.Trace("SyncAdLdsWithAdAsync ... entering");
            var protocolModel = new AdSyncProtocolModel(DateTime.Now);
			var filter = new UserFilterModel(string.Empty, null);
			bool originalIsMultiTenancy = multiTenancyConfig.IsMultiTenancy;
			multiTenancyConfig.IsMultiTenancy = true;

			try
			{
				// Clears the license manager's cache before any user is validated.
				licenseManager.ResetCache();
				filter.AnalyzeFilter();
				var users = userManagementService.GetUsers(1, int.MaxValue, filter, multiTenancyConfig);
				
				var syncUsers = new BlockingCollection<AdSyncUser>();
				// Users are validated in parallel, so the BlockingCollection provides thread-safe
				// adds. A null result means no protocol row for that user.
				Parallel.ForEach(users.Data, model =>
				{
					try
					{
						var user = userManagementService.ValidateSyncUser(model, removeUsers, multiTenancyConfig);
						if (user != null)
						{
							// The token is only passed to Add. A cancellation raised there is
							// caught by the handler below and logged like any per-user error.
							syncUsers.Add(user, cancellationToken);
						}
					}
					catch (Exception exc)
					{
						logger.ErrorException("", exc);
					}
				});
				
				// Row order follows the order in which the parallel validations finished, not the
				// input order.
				protocolModel.Users.AddRange(syncUsers.ToArray());
				
				userManagementService.CleanUpMarkedForRemovalUsers();
				// Awaited here, so the Cclucs sync has finished before the sync time is updated
				// and the protocol is written.
				await repository.CclucsStore.SyncCclucsAsync();
				repository.MobilePrintServerStore.UpdateUserSyncTime(false);

				#region Export Protocol
				
				string fileName = this.configurationService.GetDefaultSettingsPath();
				fileName = Path.Combine(fileName, "Protocol.xml");
				var protocolSerializer = new XmlSerializer(typeof(AdSyncProtocolModel));
				// Rows whose status is UnChanged are left out, so the file and the returned model
				// hold only changed or removed users.
				var exportProtocol = new AdSyncProtocolModel(DateTime.Now); // Build new protocol only with changed users and removed users (not unchanged users)
				
				foreach (var user in protocolModel.Users)
				{
					if (user.AdUserSyncStatus != UserSyncStatus.UnChanged)
					{
						exportProtocol.Users.Add(user);
					}
				}
				try
				{
					using (TextWriter tw = new StreamWriter(fileName, false))
					{
						protocolSerializer.Serialize(tw, exportProtocol);
					}
				}
				catch (Exception exc)
				{
					logger.ErrorException(exc.Message, exc);
				}
				#endregion

				return exportProtocol;
			}
			finally
			{
				multiTenancyConfig.IsMultiTenancy = originalIsMultiTenancy;
				logger.Trace("SyncAdLdsWithAdAsync ... leaving");
			}
		}

		/// <summary>
		/// Same flow as SyncAdLdsWithAdAsync, except that users come from GetUsersAndNewEmails. The
		/// return value is the full protocol including UnChanged users, while Protocol.xml still
		/// gets only the changed rows. The trace messages reuse the other method's name.
		/// </summary>
		public async Task<AdSyncProtocolModel> SyncAdLdsWithAdAsyncAndEmailsAdress(bool removeUsers, MultiTenancyConfigModel multiTenancyConfig, CancellationToken cancellationToken)
		{
            logger.Trace("SyncAdLdsWithAdAsync ... entering");
            var protocolModel = new AdSyncProtocolModel(DateTime.Now);
			var filter = new UserFilterModel(string.Empty, null);
			bool originalIsMultiTenancy = multiTenancyConfig.IsMultiTenancy;
			multiTenancyConfig.IsMultiTenancy = true;

			try
			{
				licenseManager.ResetCache();
				filter.AnalyzeFilter();
				var users = userManagementService.GetUsersAndNewEmails(1, int.MaxValue, filter, multiTenancyConfig);
				
				var syncUsers = new BlockingCollection<AdSyncUser>();
				Parallel.ForEach(users.Data, model =>
				{
					try
					{
						var user = userManagementService.ValidateSyncUser(model, removeUsers, multiTenancyConfig);
						if (user != null)
						{
							syncUsers.Add(user, cancellationToken);
						}
					}
					catch (Exception exc)
					{
						logger.ErrorException("", exc);
					}
				});
				protocolModel.Users.AddRange(syncUsers.ToArray());
				userManagementService.CleanUpMarkedForRemovalUsers();

				await repository.CclucsStore.SyncCclucsAsync();
				repository.MobilePrintServerStore.UpdateUserSyncTime(false);

				#region Export Protocol
				
				string fileName = this.configurationService.GetDefaultSettingsPath();
				fileName = Path.Combine(fileName, "Protocol.xml");
				var protocolSerializer = new XmlSerializer(typeof(AdSyncProtocolModel));
				var exportProtocol = new AdSyncProtocolModel(DateTime.Now); // Build new protocol only with changed users and removed users (not unchanged users)
				
				foreach (var user in protocolModel.Users)
				{
					if (user.AdUserSyncStatus != UserSyncStatus.UnChanged)
					{
						exportProtocol.Users.Add(user);
					}
				}
				try
				{
					using (TextWriter tw = new StreamWriter(fileName, false))
					{
						protocolSerializer.Serialize(tw, exportProtocol);
					}
				}
				catch (Exception exc)
				{
					logger.ErrorException(exc.Message, exc);
				}
				#endregion

				return protocolModel;
			}
			finally
			{
				multiTenancyConfig.IsMultiTenancy = originalIsMultiTenancy;
				logger.Trace("SyncAdLdsWithAdAsync ... leaving");
			}
		}
		/// <summary>
		/// Sends the registration step to the mobile print server and stores its answer. The URL
		/// and mail actually used come from the repository, not straight from the model. Any
		/// exception is logged and rethrown with its original stack.
		/// </summary>
		public int TpmpsRegistration(MobileServerModel mobileServerModel, MultiTenancyConfigModel multiTenancyConfig)
		{
            logger.Trace("TPMPSRegistration...");
            int step = mobileServerModel.Step;
			string url = mobileServerModel.ExternalUrl;
			string mail = mobileServerModel.EMail;
			try
			{
				// Step 1: An external url is given.
				if (step == 1)
				{
					// For step 1 an ExternalUrl that is not a valid absolute URI throws
					// UriFormatException, which fails the registration.
					var uri = new Uri(mobileServerModel.ExternalUrl);

					if (!IPAddress.TryParse(uri.Host, out IPAddress notused)) // it is no ip address so it is a DNS name
					{
						// A host name that does not resolve, or resolves with no IPv4 address so
						// that First throws, also aborts the registration at this point.
						IPHostEntry iPHostEntry = Dns.GetHostEntry(uri.Host);
						if (iPHostEntry.AddressList.Length > 0)
						{
							IPHostEntry hostEntry = Dns.GetHostEntry(iPHostEntry.AddressList.First(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToString());
							IPHostEntry localHostEntry = Dns.GetHostEntry("LocalHost");
							int cc = String.CompareOrdinal(hostEntry.HostName, localHostEntry.HostName);
						}
					}
				}
				var domains = userManagementService.GetDomains(multiTenancyConfig); //entries for working AAD or AD
				// The store returns the URL and mail to use as a tuple, replacing the values taken
				// from the model.
				var mobileServerUrl = repository.MobilePrintServerStore.GetInternalMobileServerUrl(step, url, domains, mail);
				url = mobileServerUrl.Item1;
				mail = mobileServerUrl.Item2;

				// The computer name is derived from the URL returned by the store, not from the
				// model's ExternalUrl.
				var computerName = GetComputerNameFromUrl(url);

				var ldapUrl = $"{configurationService.MainConfiguration.Adam.Protocol}://{configurationService.MainConfiguration.Adam.ServerName}:{configurationService.MainConfiguration.Adam.ServerPort}";

				bool dnForm = configurationService.MainConfiguration.Adam.PartitionName.StartsWith("dc=", StringComparison.OrdinalIgnoreCase);

				// Post mail (and ldap url) write it to db
				var postData = string.Format(@"""email"":""{0}"",""step"":{1},""ldapUrl"":""{2}"",""extUrl"":""{3}""", mail, step,
					ldapUrl, url);
				// Braces are added after string.Format because literal braces inside the format
				// string would need doubling. With mail m, step 2, ldap URL L and external URL U,
				// the body is {"email":"m","step":2,"ldapUrl":"L","extUrl":"U"}.
				postData = "{" + postData + "}";
				
				// Now try to call target registration mobileservice
				logger.InfoFormat("postData: '{0}'", postData);
				var request = string.Format("{0}/TPMobilePrint/v1/TPMPSRegistration", url);
				logger.InfoFormat("Calling: '{0}'", request);
				WebRequest webRequest = WebRequest.Create(request);
				webRequest.Method = "POST";
				// Uses the default credentials of the current process or impersonated identity.
				webRequest.Credentials = CredentialCache.DefaultCredentials;
				byte[] byteArray = Encoding.UTF8.GetBytes(postData);
				// ContentLength is the UTF-8 byte count, which differs from the character count
				// when the mail contains non-ASCII characters.
				webRequest.ContentLength = byteArray.Length;
				webRequest.ContentType = "application/json; charset=utf-8";
				
				// Get the request stream.
				var dataStream = webRequest.GetRequestStream();
				
				// Write the data to the request stream.
				dataStream.Write(byteArray, 0, byteArray.Length);
				
				// Close the Stream object.
				dataStream.Close();
				
				// Get the response.
				var response = webRequest.GetResponse();
				
				// Get the stream containing content returned by the server.
				dataStream = response.GetResponseStream();
				
				// Open the stream using a StreamReader for easy access.
				using (var reader = new StreamReader(dataStream))
				{
					// Read the content.
					var responseFromServer = reader.ReadToEnd();
					logger.InfoFormat("Parse web response: '{0}'", responseFromServer);
				
					// Parse response (result value)
					var jsSerializer = new JavaScriptSerializer();
					// The response must deserialize into TpmpsResponseModel. Its Result becomes
					// the return value only after the step, response, computer name, mail and URL
					// have been stored.
					var resp = jsSerializer.Deserialize<TpmpsResponseModel>(responseFromServer);
					repository.MobilePrintServerStore.SetMobileServer(step, resp, computerName, mail, url);
					logger.InfoFormat("Returning '{0}'", resp.Result);
					return resp.Result;
				}
			}
			catch (Exception exc)
			{
				logger.ErrorException("", exc);
				throw;
			}
		}

		private static string GetComputerNameFromUrl(string url)
		{
			string host = url;
			if (host.IndexOf("://", StringComparison.Ordinal) >= 0)
			{
				host = host.Substring(host.IndexOf("://", StringComparison.Ordinal) + "://".Length);
			}
			if (host.IndexOf(":", StringComparison.Ordinal) >= 0)
			{
				host = host.Substring(0, host.IndexOf(":", StringComparison.Ordinal));
			}
			if (host.IndexOf("/", StringComparison.Ordinal) >= 0)
			{
				host = host.Substring(0, host.IndexOf("/", StringComparison.Ordinal));
			}
			// extract hostname part of an fqn
            if ((host.IndexOf(".", StringComparison.Ordinal) >= 0))
            {
                host = host.Substring(0, host.IndexOf(".", StringComparison.Ordinal));
            }
            logger.InfoFormat("returning '{0}' as computer name", host);
			return host;
		}	
	}
}
