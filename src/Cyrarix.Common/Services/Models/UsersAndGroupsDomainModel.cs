using System.Collections.Generic;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// An Active Directory user or group found by a search.
    /// </summary>
    public class UsersAndGroupsDomainModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string LogonName { get; set; }
        public string Email { get; set; }
        public bool IsUser { get; set; }
    }

    /// <summary>
    /// Search results; IsComplete is false when the search stopped at its limit.
    /// </summary>
    public class UsersAndGroupsDomainModelList<T>
    {
        public List<T> UserAndGroupList { get; set; } = new List<T>();
        public bool IsComplete { get; set; } = true;
        public int TotalCount { get; set; }

        public void Add(T item)
        {
            UserAndGroupList.Add(item);
        }

        public void Set(List<T> items)
        {
            UserAndGroupList = items;
        }
    }
}
