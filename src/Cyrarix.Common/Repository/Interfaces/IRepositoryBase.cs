/*
 * Holds directory connection settings, which are protocol, server name, port and partition, plus
 * relative names for users, devices and servers; UsersPath is read-only.
 */
using System.DirectoryServices;

namespace Cyrarix.Common.Repository.Interfaces
{
    public interface IRepositoryBase
    {
        string Protocol { get; set; }
        string ServerName { get; set; }
        uint ServerPort { get; set; }
        string PartitionName { get; set; }
        string RdnUsers { get; set; }
        string RdnDevices { get; set; }
        string RdnServers { get; set; }
        string UsersPath { get; }
    }
}
