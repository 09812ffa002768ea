/*
 * Imports a batch of directory users by SID: Start drops users that already exist, checks the
 * license when users will be enabled, splits the rest into chunks and runs one thread-pool task
 * per chunk, then blocks until every task finishes. Each chunk re-checks existence per user and
 * either records an "already exists" result or calls ExecuteAction, which reads the user from the
 * directory, builds a UserDomainModel and adds it with up to three attempts. completedCount is
 * shared by the tasks and guarded by lockObj, and it drives GetProgress. GetResults and
 * GetResultList read the per-user results from runningTasks after Start has filled it. Cancel, or
 * the caller's token, makes ExecuteAction return a canceled result for users it has not yet
 * started.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrarix.Common.Services.Threading
{
    public class ThreadedImport
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ILicenseManager licenseManager;
        private readonly IUserManagementService userManagementService;
        /// <summary>
        /// Canceled by Cancel; its token is passed to Task.Run and to the wait in Start, and
        /// ExecuteAction checks it before each user.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly object lockObj = new object();

        /// <summary>
        /// Counts users finished so far, whatever the outcome; several chunk tasks write it, so
        /// each increment takes lockObj. Both counters are double so GetProgress divides without
        /// integer truncation.
        /// </summary>
        private double completedCount;
        private double totalCount;
        /// <summary>
        /// Starts empty so GetResults and GetResultList return no entries when called before Start
        /// has created tasks.
        /// </summary>
        private Task<System.Collections.Generic.IEnumerable<Management.User.CcsUserOperationResult>>[] runningTasks = new Task<System.Collections.Generic.IEnumerable<Management.User.CcsUserOperationResult>>[] { };

        public ThreadedImport(IUserManagementService userManagementService,
            ILicenseManager licenseManager)
        {
            this.userManagementService = userManagementService;
            this.licenseManager = licenseManager;
        }

        /// <summary>
        /// Runs synchronously despite the Task return type: it blocks until every chunk finishes
        /// and then returns an already completed task over all per-user results; it returns null
        /// when every given user already exists.
        /// </summary>
        public Task Start(string[] userIds, bool addDisabled, MultiTenancyConfigModel multiTenancyConfig, CancellationToken cancellationToken)
        {
            logger.Trace(string.Format("Checking {0} users if they are already imported...", userIds?.Length));
            userIds = ValidateUsers(userIds.ToList())?.ToArray();
            logger.Trace(string.Format("{0} users left for import.", userIds?.Length));
            if (userIds != null && userIds.Length == 0)
            {
                logger.Trace("No user to import.");
                // Setting both counters to the same nonzero value makes GetProgress report 100: 10
                // / (10 / 100) = 100.
                totalCount = 10;
                completedCount = 10;
                return null;
            }

            if (userIds != null)
            {
                totalCount = userIds.Length;
                completedCount = 0;

                if (!addDisabled)
                {
                    // Only imports that enable users are checked against the license here; with
                    // addDisabled the count is not checked.
                    licenseManager.CheckForUser(userIds.Length);
                }

                IEnumerable<IEnumerable<string>> lst = CreateChunks(userIds);

                List<Task<IEnumerable<Management.User.CcsUserOperationResult>>> tmpTaskList = new List<Task<IEnumerable<Management.User.CcsUserOperationResult>>>();

                foreach (var item in lst)
                {
                    Tuple<IEnumerable<string>, bool, MultiTenancyConfigModel> acTuple = new Tuple<IEnumerable<string>, bool, MultiTenancyConfigModel>(item, addDisabled, multiTenancyConfig);

                    // Each chunk runs on its own thread-pool task; if cts is already canceled when
                    // Task.Run is called, the task is canceled without running.
                    Task<IEnumerable<Management.User.CcsUserOperationResult>> t = Task.Run(() => ImportChunk(acTuple), cts.Token);

                    tmpTaskList.Add(t);
                }

                runningTasks = tmpTaskList.ToArray();
            }


            // The registration forwards the caller's token to Cancel for the duration of the wait
            // and is removed when the using block ends. If cts is canceled, WaitAll throws
            // OperationCanceledException instead of returning.
            using (cancellationToken.Register(Cancel))
            {
                Task.WaitAll(runningTasks, cts.Token);
            }

            // Task.FromResult holds the lazy SelectMany; enumerating it reads each task's Result,
            // all of which have finished by this point.
            return Task.FromResult(runningTasks.SelectMany(t => t.Result));
        }

        public void Cancel()
        {
            cts.Cancel();
        }

        public int GetProgress()
        {
            try
            {
                // Example: 25 of 200 done gives onePercent 2 and 25 / 2 = 12.5, which Math.Round
                // rounds to even, returning 12.
                var onePercent = totalCount / 100;
                var result = Math.Round(completedCount / onePercent);
                logger.Info(string.Format("GetProgress result is {0}.", result));
                return Convert.ToInt32(result);
            }
            catch (Exception)
            {
                // With totalCount 0, as before Start, 0 / 0 is NaN and Convert.ToInt32 throws, so
                // progress is reported as 0.
                return 0;
            }
        }

        public UserImportResultModel GetResults()
        {
            logger.Trace("GetResults...");

            UserImportResultModel userImportResultModel = new UserImportResultModel();

            userImportResultModel.Success = 0;
            userImportResultModel.Exists = 0;
            userImportResultModel.Failed = 0;

            // Blocks until all chunk tasks end; a faulted or canceled task makes this throw
            // instead of returning counts.
            Task.WaitAll(runningTasks);

            IEnumerable<Management.User.CcsUserOperationResult> lst1 = runningTasks.SelectMany(t => t.Result);

            foreach (Management.User.CcsUserOperationResult item in lst1)
            {
                // A success with no message is a real import. The "already exists" entries built
                // in ImportChunk are marked successful but carry a message, so they fall through
                // to the Exists branch.
                if (item.Success && item.ErrorMessage == null)
                {
                    userImportResultModel.Success++;
                    continue;
                }

                // Failures are classified by message text, so this must stay in step with the
                // "already exists" string set in ImportChunk.
                if (item.ErrorMessage.Contains("already exists"))
                {
                    userImportResultModel.Exists++;
                    continue;
                }

                // Anything else, such as a SID that was not found, a canceled user, or a retry or
                // license error, counts as failed.
                userImportResultModel.Failed++;
            }

            return userImportResultModel;
        }

        public List<Management.User.CcsUserOperationResult> GetResultList()
        {
            // Reading Result blocks on tasks that are still running.
            return runningTasks.SelectMany(t => t.Result).ToList();
        }

        /// <summary>
        /// Keeps only the IDs for which the service reports no user that is not marked for
        /// deletion, preserving input order; Start calls it for the whole batch and ImportChunk
        /// calls it again for each user.
        /// </summary>
        private IEnumerable<string> ValidateUsers(IEnumerable<string> userIds)
        {
            List<string> returnValue = new List<string>();

            foreach (var userId in userIds)
            {
                bool exists = userManagementService.CheckIfUserExists(userId, Enums.DeletionFlag.IsNotMarkedForDeletion);
                if (!exists)
                {
                    returnValue.Add(userId);
                }
            }

            return returnValue.ToArray();
        }

        private IEnumerable<Management.User.CcsUserOperationResult> ImportChunk(Tuple<IEnumerable<string>, bool, MultiTenancyConfigModel> acTuple)
        {
            List<Management.User.CcsUserOperationResult> returnValue = new List<Management.User.CcsUserOperationResult>();

            foreach (var item in acTuple.Item1)
            {
                // Re-checking right before import means a user added after Start's filter, for
                // example an ID listed twice if the service sees the first import, ends up as an
                // "already exists" result rather than a second AddUser.
                if (ValidateUsers(new string[] { item }).Count() == 1)
                {
                    var t = ExecuteAction(item, acTuple.Item2, acTuple.Item3);
                    returnValue.Add(t);
                }
                else
                {
                    // user exists
                    Management.User.CcsUserOperationResult t = new Management.User.CcsUserOperationResult(item);
                    t.Success = true;
                    t.ErrorMessage = "already exists";
                    returnValue.Add(t);

                    // ExecuteAction counts its users in its own finally block, so each user in the
                    // chunk raises completedCount once.
                    lock (lockObj) { completedCount++; }
                }
            }

            return returnValue.ToArray();
        }

        private Management.User.CcsUserOperationResult ExecuteAction(string userSid, bool addDisabled, MultiTenancyConfigModel multiTenancyConfig)
        {
            Management.User.CcsUserOperationResult returnValue = new Management.User.CcsUserOperationResult(userSid);

            // Returning here, before the try, skips the finally, so canceled users do not raise
            // completedCount and progress stays below 100.
            if (cts.IsCancellationRequested)
            {
                returnValue.Success = false;
                returnValue.ErrorMessage = "Import was canceled by user.";
                return returnValue;
            }

            logger.Info(string.Format("Importing user '{0}'.", userSid));

            try
            {

                // A null principal, meaning the SID was not found, ends with a failed result; the
                // return inside the try still runs the finally and counts the user.
                var user = userManagementService.GetUserPrincipalBySid(userSid, multiTenancyConfig);

                if (user == null)
                {
                    logger.Warn(string.Format("User SID '{0}' not found in Active Directory.", userSid));

                    returnValue.ErrorMessage = string.Format("User SID '{0}' not found in Active Directory.", userSid);
                    returnValue.Success = false;
                    return returnValue;
                }

                returnValue.UserPrincipalName = user.UserPrincipalName;

                logger.Info("User found.");

                // ValidateLogonName may throw ArgumentNullException or UserException here; the
                // catch blocks below turn either one into a failed result carrying the exception
                // message.
                var newUser = new UserDomainModel()
                {
                    SecurityIdentifier = user.SecurityIdentifier,
                    UserPrincipalName = user.UserPrincipalName,
                    SamAccountName = user.SamAccountName,
                    EmailAddress = user.EmailAddress,
                    DistinguishedName = user.DistinguishedName,
                    LogonName = ValidateLogonName(user.LogonName),
                };

                // DisplayName falls back to LogonName when SamAccountName is blank, and otherwise
                // to SamAccountName.
                if (!string.IsNullOrWhiteSpace(user.DisplayName))
                {
                    newUser.DisplayName = user.DisplayName;
                }
                else if (string.IsNullOrWhiteSpace(newUser.SamAccountName))
                {
                    newUser.DisplayName = newUser.LogonName;
                }
                else
                {
                    newUser.DisplayName = newUser.SamAccountName;
                }

                // An enabled import also stamps EnabledTime in UTC; a disabled import leaves it
                // unset.
                if (addDisabled)
                {
                    newUser.EnabledDalroTo = false;
                }
                else
                {
                    newUser.EnabledTime = DateTime.UtcNow;
                    newUser.EnabledDalroTo = true;
                }

                if (user.Enabled)
                {
                    newUser.EnabledActiveDirectory = true;
                }

                if (!user.Enabled)
                {
                    newUser.EnabledActiveDirectory = false;
                }

                // AddUser is tried up to three times with no delay, and only
                // DirectoryServicesCOMException triggers a retry. After the third such failure the
                // loop records the busy error and exits with success false. Other exceptions leave
                // the loop at once through the outer catches.
                int retryCount = 0;
                var success = false;
                while (!success)
                {
                    if (retryCount == 3)
                    {
                        string error = string.Format("Failed to import user '{0}'. Error: AD LDS seems to be busy.", userSid);
                        logger.ErrorFormat(error);
                        returnValue.Success = false;
                        returnValue.ErrorMessage = error;
                        break;
                    }

                    try
                    {
                        userManagementService.AddUser(newUser);
                        success = true;
                    }
                    catch (DirectoryServicesCOMException)
                    {
                        retryCount++;
                    }

                }

                if (success)
                {
                    returnValue.Success = true;
                    logger.InfoFormat("Imported user '{0}'.", user.DisplayName);
                }
            }
            catch (LicenseException lEx)
            {
                logger.ErrorFormat("Failed to import user '{0}'. Error: '{1}'.", userSid, lEx);
                returnValue.Success = false;
                returnValue.ErrorMessage = lEx.Message;
            }
            catch (UserException uEx)
            {
                logger.ErrorFormat("Failed to import user '{0}'. Error: '{1}'.", userSid, uEx);
                returnValue.Success = false;
                returnValue.ErrorMessage = uEx.Message;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Failed to import user '{0}'. Error: '{1}'.", userSid, ex);
                returnValue.Success = false;
                returnValue.ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on every path that entered the try, including the not-found return, so each
                // attempted user is counted exactly once.
                lock (lockObj) { completedCount++; }
            }

            return returnValue;
        }

        private static string ValidateLogonName(string passedLogonName)
        {
            logger.Trace("ValidateLogonName ... entering");

            if (string.IsNullOrWhiteSpace(passedLogonName))
            {
                throw new ArgumentNullException(nameof(passedLogonName));
            }

            try
            {
                string logonName;

                if (!String.IsNullOrEmpty(passedLogonName) && passedLogonName.Contains('@'))
                {
                    var signIndex = passedLogonName.LastIndexOf('@');
                    var userName = passedLogonName.Substring(0, signIndex);
                    var domainFqdn = passedLogonName.Substring(signIndex + 1, passedLogonName.Length - signIndex - 1);
                    logonName = string.Format("{0}\\{1}", domainFqdn, userName);
                }
                else
                {
                    logonName = passedLogonName;
                }

                if (ValidateSamAccountName(logonName))
                {
                    return logonName;
                }

                logger.Error(string.Format("Unable to import user with LogonName '{0}'. LogonName contains forbidden characters.", logonName));
                throw new UserException(UserException.ErrorCodes.FailedImportForbiddenCharactersDalroto);
            }
            finally
            {
                logger.Trace("ValidateLogonName ... leaving");
            }
        }
        /// <summary>
        /// The first alternative accepts any non-empty string without a double quote, and the
        /// second also excludes quotes, so in effect only names containing '"' are rejected.
        /// </summary>
        private static bool ValidateSamAccountName(string samAccountName)
        {
            if (String.IsNullOrEmpty(samAccountName))
            {
                throw new ArgumentNullException(nameof(samAccountName));
            }
            // \WORGROUP\user-1_.
            var regex = new Regex(@"^([^""]+)$|^([a-zA-Z0-9.\-öÖüÜäÄß]+[\\][^""]+)$");
            return regex.IsMatch(samAccountName);
        }

        /// <summary>
        /// Picks the chunk count from the batch size: under 10 gives 1, up to 100 gives 5, up to
        /// 1000 gives 10, up to 2000 gives 16, and above that 32. The last chunk also takes the
        /// remainder. Example: 23 IDs give divider 5, remainder 3 and 4 per chunk, so chunks of 4,
        /// 4, 4, 4 and 7. Chunks are lazy Skip/Take views over userIds, evaluated when each task
        /// enumerates them.
        /// </summary>
        private static IEnumerable<IEnumerable<string>> CreateChunks(IReadOnlyCollection<string> userIds)
        {
            int divider;
            if (userIds.Count < 10)
            {
                divider = 1;
            }
            else
            {
                if (userIds.Count < 101)
                {
                    divider = 5;
                }
                else
                {
                    if (userIds.Count < 1001)
                    {
                        divider = 10;
                    }
                    else
                    {
                        if (userIds.Count < 2001)
                        {
                            divider = 16;
                        }
                        else { divider = 32; }
                    }
                }
            }

            var remainder = userIds.Count % divider;
            var elementsPerDivider = (userIds.Count - remainder) / divider;

            List<IEnumerable<string>> returnValue = new List<IEnumerable<string>>();

            for (int i = 0; i < divider; i++)
            {
                if (i == divider - 1)
                {
                    System.Collections.Generic.IEnumerable<string> sl = userIds.Skip(elementsPerDivider * i).Take(elementsPerDivider + remainder);
                    returnValue.Add(sl);
                }
                else
                {
                    System.Collections.Generic.IEnumerable<string> sl = userIds.Skip(elementsPerDivider * i).Take(elementsPerDivider);
                    returnValue.Add(sl);
                }
            }

            return returnValue;
        }
    }
}
