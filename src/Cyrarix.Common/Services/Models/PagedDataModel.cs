using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// One page of a result. PageIndex counts from 1.
    /// </summary>
    public class PagedDataModel<T>
    {
        [XmlIgnore]
        public IEnumerable<T> Data { get; set; } = new List<T>();

        /// <summary>
        /// Data as XmlSerializer writes and reads it (it can do neither with an interface-typed
        /// property): the REST service sends pages to the PowerShell client this way.
        /// </summary>
        [XmlArray("Data")]
        public List<T> DataList
        {
            get { return Data as List<T> ?? Data?.ToList(); }
            set { Data = value; }
        }

        public int PageIndex { get; set; }
        public int PagesCount { get; set; }
        public int TotalCount { get; set; }
    }
}
