/*
 * Reads this machine's "CC Licensing Console" event log and turns recent entries into display
 * models for the admin console. GetLogEntries keeps entries from the last seven days whose type is
 * neither Information nor Warning and whose source is one of six component names, newest first.
 * GetDateString gives each kept entry a relative period label, and entries without a label are
 * left out. The message text is HTML-encoded before it is stored. If the event source is missing
 * on the host, an empty list is returned.
 */
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Services;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using CCSAdminReporting.Services.Interfaces;
using Cyrarix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Resources;
using System.Web;

namespace CCSAdminReporting.Services
{
    public class AdminReportingService : IAdminReportingService
    {
        private static readonly Cyrarix.Common.Logging.ILog logger = Cyrarix.Common.Logging.LogProvider.GetCurrentClassLogger();


        public List<EventLogEntriesModel> GetLogEntries(string sortPropertyName, string sortDescription)
        {
            logger.Trace("GetLogEntries ... entering");

            List<EventLogEntriesModel> result = new List<EventLogEntriesModel>();

            IEnumerable<EventLogEntry> ccsManagementConsoleResult = null;
            // The local host name is used both to open the log and as each model's MachineName.
            string hostName = Dns.GetHostName();
            logger.InfoFormat("hostName.. {0}", hostName);

            // If the source is missing, the query variable stays null and the method returns the
            // empty list below.
            if (EventLog.SourceExists("CC Licensing Console", hostName))
            {
                logger.InfoFormat("inside hostName.. {0}", hostName);

                EventLog logs = new EventLog("CC Licensing Console", hostName);
                // Entry types are compared by name, so Error and audit entries pass. The cutoff is
                // midnight seven days ago: on a Wednesday, entries from the previous Wednesday
                // 00:00 onward are kept.
                ccsManagementConsoleResult = logs.Entries.OfType<EventLogEntry>()
                                        .Where(r => r.EntryType.ToString() != "Information" && r.EntryType.ToString() != "Warning" &&
                        r.TimeGenerated > DateTime.Today.AddDays(-7))   //get the entries of the last 7 days          
                                        .OrderByDescending(o => o.TimeGenerated);
            }




            if (ccsManagementConsoleResult == null)
            {
                logger.Info("ccsManagementConsoleResult is null..");

                return result;
            }

            logger.Info(string.Format("Entries Count.. {0}", ccsManagementConsoleResult.Count()));

            foreach (EventLogEntry entry in ccsManagementConsoleResult)
            {
                // Source names must match exactly, including case.
                if (entry.Source.Equals("CCSAdminReporting") || entry.Source.Equals("CCSAdminUserManagement") || entry.Source.Equals("CCSAdminFramework") || entry.Source.Equals("CCSCommon") || entry.Source.Equals("CCSWebCore") || entry.Source.Equals("CCSREST"))
                {
                    string datePeriod = GetDateString(entry.TimeGenerated);
                    // An empty label means the date fell in none of the four periods, so the entry
                    // is skipped.
                    if (!string.IsNullOrEmpty(datePeriod))
                        result.Add(new EventLogEntriesModel()
                        {
                            MachineName = hostName,
                            Level = entry.EntryType.ToString(),
                            Period = datePeriod,
                            Time = entry.TimeGenerated.ToLongTimeString(),
                            Date = entry.TimeGenerated.ToLongDateString(),
                            ModuleName = entry.Source,
                            Source = entry.Source,
                            InstanceID = entry.InstanceId,
                            TaskCategory = entry.Category,
                            ErrorDescription = HttpUtility.HtmlEncode(entry.Message)

                        });
                }
            }

            logger.Info(string.Format("sortDescription: {0}", sortDescription));
            logger.Info(string.Format("sortPropertyName: {0}", sortPropertyName));

            logger.Trace("GetLogEntries ... leaving");


            return result;
        }


        /// <summary>
        /// Weeks start on Sunday because DayOfWeek counts Sunday as 0. On a Wednesday, startOfWeek
        /// is three days back, and last week runs from the Sunday before that through Saturday.
        /// </summary>
        private static string GetDateString(DateTime date)
        {
            string dateString = string.Empty;

            DateTime today = DateTime.Today;
            DateTime yesterday = today.AddDays(-1);

            DateTime startOfWeek = today.AddDays(-(int)today.DayOfWeek);
            // Saturday 23:59:59 is the last moment of the week; only its Date part is compared
            // below.
            DateTime endOfWeek = startOfWeek.AddDays(7).AddSeconds(-1);

            DateTime startOfLastWeek = startOfWeek.AddDays(-7);
            DateTime endOfLastWeek = startOfWeek.AddSeconds(-1);

            // Matching short date strings means the same calendar day. The checks run in order, so
            // on a Sunday, Saturday is labeled Yesterday rather than Last week.
            if (date.ToShortDateString() == today.ToShortDateString())
            {
                dateString = "Today";
            }
            else if (date.ToShortDateString() == yesterday.ToShortDateString())
            {
                dateString = "Yesterday";
            }
            else if ((date.Date >= startOfWeek.Date) && (date.Date <= endOfWeek.Date))
            {
                dateString = "This week";
            }
            else if ((date.Date >= startOfLastWeek.Date) && (date.Date <= endOfLastWeek.Date))
            {
                dateString = "Last week";
            }

            // Dates outside today, yesterday, this week and last week return an empty string.
            return dateString;
        }
    }
}
