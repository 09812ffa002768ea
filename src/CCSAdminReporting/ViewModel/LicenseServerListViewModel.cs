/*
 * One server row. Setting RequestTime also stores its round-trip "O" string, so the constructor's
 * MinValue gives "0001-01-01T00:00:00.0000000" until a real time is set.
 */
using System;

namespace CCSAdminReporting.ViewModel
{
    public class LicenseServerListViewModel
    {
        private DateTime requestTime;

        public LicenseServerListViewModel()
        {
            RequestTime = DateTime.MinValue;
        }

        public string Server { get; set; }
        public DateTime RequestTime
        {
            get { return requestTime; }
            set
            {
                requestTime = value;
                RequestTimeString = requestTime.ToString("O");
            }
        }
        public string RequestTimeString { get; private set; }
    }
}
