/*
 * Two holders for worker code. ParamsGetUsers carries paging, filter, domain and cancellation
 * inputs plus a Results slot. ThreadParams exposes public fields that a worker and its caller can
 * both touch; its two lists are created empty, so they are never null at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using Cyrarix.Common.Models;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Services.Threading
{
    public class ParamsGetUsers
    {
        public MultiTenancyConfigModel MultiTenancyConfig { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public int ItemsPerPage { get; set; }
        public int PageIndex { get; set; }
        public PagedDataModel<UserDomainModel> Results { get; set; }
        public UserFilterModel Filter { get; set; }
        public IEnumerable<DomainModel> Domains { get; set; }
    }

    public class ThreadParams
    {
        public bool cancel;
        public HttpContext httpContext;
        public int progressPercent;
        public List<Object> items = new List<Object>();
        public List<Object> results = new List<Object>();
    }
}
