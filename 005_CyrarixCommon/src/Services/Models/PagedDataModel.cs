using System.Collections.Generic;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// One page of a result. PageIndex counts from 1.
    /// </summary>
    public class PagedDataModel<T>
    {
        public IEnumerable<T> Data { get; set; } = new List<T>();
        public int PageIndex { get; set; }
        public int PagesCount { get; set; }
        public int TotalCount { get; set; }
    }
}
