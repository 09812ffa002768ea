/*
 * Holds the settings of one directory service instance: schema version, ports kept as text,
 * partitions, data and log folders and administrator account. The same shape serves instances read
 * from the machine and instances about to be created.
 */
using System;
using System.Collections.Generic;

namespace Installer.Common.ActiveDirectory
{
    public class Instance
    {
        public int SchemaVersion { get; set; }
        public string Name { get; set; }
        public string LDAPPort { get; set; }
        public string SSLPort { get; set; }
        public List<string> Partitions { get; set; }
        public string NewPartitionName { get; set; }
        public string DataFilePath { get; set; }
        public string LogFilePath { get; set; }
        public string AdministratorAccount { get; set; }

        /// <summary>
        /// Every string starts empty and Partitions starts as an empty list, so callers can test
        /// with IsNullOrEmpty and iterate without null checks. SchemaVersion stays 0.
        /// </summary>
        public Instance()
        {
            Name = String.Empty;
            LDAPPort = String.Empty;
            SSLPort = String.Empty;
            Partitions = new List<string>();
            NewPartitionName = String.Empty;
            DataFilePath = String.Empty;
            LogFilePath = String.Empty;
            AdministratorAccount = String.Empty;
        }
    }
}
