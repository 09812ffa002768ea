/*
 * Reads and sets the enabled state of the Windows Task Scheduler task named "DalroTo - Sync
 * Licenses" while impersonating the logged-on user of the supplied HTTP context. SubscriptionsMode
 * reports the task as an int code (0 absent, 1 enabled, 2 disabled), which
 * SubscriptionsModeTranslateToEnum maps to DalroToSubscriptionsMode. DalrotoSyncLicensesMode goes
 * the other way: it turns a settings model's mode into a bool through SubscriptionsModeEnumToBool
 * and writes that to the task. Both Task Scheduler methods impersonate first and call
 * UnImpersonate in a finally block, so that call runs whether they return, rethrow or find no
 * task.
 */
using System;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Models.FarmManagement;
using Microsoft.Win32.TaskScheduler;
using Enums = Cyrarix.Common.Enums;
using System.ServiceModel;
using System.Web;

namespace Cyrarix.Common.Services
{
    public class DalrotoSyncLicenses
    {
        /// <summary>
        /// Writes the requested mode onto the task: Enable turns it on, while Notinstalled and
        /// Disable both turn it off.
        /// </summary>
        public static void DalrotoSyncLicensesMode(SubscriptionsSettingModel SubSetting, HttpContext curentContext)
        {
            try
            {
                UserImpersonation.ImpersonateAsLogedOnUser(curentContext);
                // Get the service on the local machine
                var libraryPathName = @"\";

                // Taskservice
                var ts = new TaskService();

                // Library Path needs to start with backslash "\"
                ts.GetFolder(libraryPathName);

                // GetTask looks the task up by name in the root folder and yields null when no
                // such task exists.
                Task tinprintTask = ts.GetTask("DalroTo - Sync Licenses");

                // A missing task is left alone rather than created, so the setting has no effect
                // until the task is installed.
                if (tinprintTask == null)
                {
                    return;
                }

                tinprintTask.Enabled = SubscriptionsModeEnumToBool(SubSetting);

            }
            catch (Exception ex)
            {
                // Only a FaultException reaches the caller; any other failure, such as lacking
                // rights to change the task, is swallowed and the method returns normally.
                if (ex is System.ServiceModel.FaultException)
                {
                    UserImpersonation.UnImpersonate(UserImpersonation.ImpersonateAsLogedOnUser(System.Web.HttpContext.Current));
                    throw;
                }
            }

            finally
            {
                UserImpersonation.UnImpersonate(UserImpersonation.ImpersonateAsLogedOnUser(System.Web.HttpContext.Current));
            }
        }

        /// <summary>
        /// The return codes match the ones SubscriptionsModeTranslateToEnum expects, so its result
        /// can be passed straight in.
        /// </summary>
        public static int SubscriptionsMode(UserImpersonation impersonation, HttpContext curentContext)
        {
            try
            {
                UserImpersonation.ImpersonateAsLogedOnUser(curentContext);

                // Get the service on the local machine
                var libraryPathName = @"\";

                // Taskservice
                var ts = new TaskService();

                // Library Path needs to start with backslash "\"
                ts.GetFolder(libraryPathName);
                Task tinprintTask = ts.GetTask("DalroTo - Sync Licenses");

                if (tinprintTask == null)
                {
                    return 0;
                }
                else
                {
                    return tinprintTask.Enabled ? 1 : 2;
                }
            }
            catch (Exception)
            {
                // Unlike DalrotoSyncLicensesMode, every exception is rethrown here.
                UserImpersonation.UnImpersonate(UserImpersonation.ImpersonateAsLogedOnUser(System.Web.HttpContext.Current));
                throw;
            }

            finally
            {
                UserImpersonation.UnImpersonate(UserImpersonation.ImpersonateAsLogedOnUser(System.Web.HttpContext.Current));
            }

        }

        /// <summary>
        /// Anything that is not 0 or 1, for example 2, -1 or 7, falls through to Disable.
        /// </summary>
        public static Enums.DalroToSubscriptionsMode SubscriptionsModeTranslateToEnum(int subscriptionsMode)
        {
            // Notinstalled = 0,
            // Enable = 1,
            // Disable = 2

            if (subscriptionsMode == 0)
            {
                return Enums.DalroToSubscriptionsMode.Notinstalled;
            }
            else if (subscriptionsMode == 1)
            {
                return Enums.DalroToSubscriptionsMode.Enable;
            }
            else
            {
                return Enums.DalroToSubscriptionsMode.Disable;
            }
        }

        /// <summary>
        /// Only Enable gives true; Notinstalled maps to false just like Disable.
        /// </summary>
        public static bool SubscriptionsModeEnumToBool(SubscriptionsSettingModel SubSetting)
        {
            if (SubSetting.DalroToSyncSubscriptionsMode == Enums.DalroToSubscriptionsMode.Enable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Currently returns an empty string
        /// </summary>
        /// <param name="servicerName">The name of the service (E.g.:Shell for the Shell Service)</param>
        /// <param name="userContext">The and of the user (E.g.:S-1-0-0 for DalroTo Sync)</param>
        /// <returns></returns>
        public static string AccountMail(string servicerName, string userContext)
        {

            return "";

        }
    }
}
