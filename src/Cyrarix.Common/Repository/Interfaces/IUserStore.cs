/*
 * Declares directory user operations: fetching, searching, deleting and state-checking users,
 * partly by security identifier, and editing the e-mail and cbRoot of an entry already fetched.
 * GetUsers yields DirectoryEntry objects, while GetUsersCollection returns the raw
 * SearchResultCollection.
 */
using Cyrarix.Common.Repository.Interfaces;
using System.Collections.Generic;
using System.DirectoryServices;
using static Enums;

namespace Cyrarix.Common.Repository.Interfaces
{
    public interface IUserStore
    {
        DirectoryEntry GetUser(string securityIdentifier);
        IEnumerable<DirectoryEntry> GetUsers(string filter, IEnumerable<string> requestedProperties = null, string sortProperty = null);
        void DeleteUser(string securityIdentifier);
        void ChangeEMailAddress(string emailAddress, DirectoryEntry userEntry);
        void ChangeCbRoot(DirectoryEntry directoryEntry);

        SearchResultCollection GetUsersCollection(string filter = null, List<string> requestedProperties = null, string sortProperty = null);
        string GetUserPath(string userPrincipalName);
        AdamUserState CheckUserState(string securityIdentifier);
    }
}
