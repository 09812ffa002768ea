/*
 * Returns the licence servers as one DirectoryEntry rather than a list.
 */
using System.DirectoryServices;
using Cyrarix.Common.Repository.Core;

namespace Cyrarix.Common.Repository.Interfaces
{
    public interface ILicenseServerStore
    {
        DirectoryEntry GetLicenseServers();
    }

}
