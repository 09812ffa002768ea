using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Repository
{
    /// <summary>
    /// The licence server on this machine, through WMI (root\dalroto, class TPLicenses: its
    /// instances are the licences; GetLics, GetDemoLics and GetProductStatus are its methods).
    /// A method that does not answer 0 grants nothing: no licence, no seat. Answers are cached
    /// until ResetCache.
    /// </summary>
    public class LicenseStore : ILicenseStore
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();

        public ProductStatusModel GetProductStatus(string license, string filter)
        {
            logger.Trace("GetProductStatus ... entering");
            try
            {
                var result = Wmi.Invoke(Constants.Wmi.TpLicenses.Name, Constants.Wmi.TpLicenses.MethodGetProductStatus,
                    new Dictionary<string, object> { { "License", license }, { "Filter", filter } });
                return result == null ? new ProductStatusModel() : Wmi.ToModel<ProductStatusModel>(result);
            }
            finally
            {
                logger.Trace("GetProductStatus ... leaving");
            }
        }

        public IEnumerable<LicenseWmiModel> GetLicenseModelList()
        {
            logger.Trace("GetLicenseModelList ... entering");
            try
            {
                return (List<LicenseWmiModel>)cache.GetOrAdd(Constants.Wmi.TpLicenses.Name,
                    key => Wmi.Query(key).Select(Wmi.ToModel<LicenseWmiModel>).ToList());
            }
            finally
            {
                logger.Trace("GetLicenseModelList ... leaving");
            }
        }

        public int GetLicenseCount(string license)
        {
            return GetCount(Constants.Wmi.TpLicenses.MethodGetLics, license);
        }

        public int GetDemoLicenseCount(string license)
        {
            return GetCount(Constants.Wmi.TpLicenses.MethodGetDemoLics, license);
        }

        public void ResetCache()
        {
            logger.Trace("ResetCache ... entering");
            cache.Clear();
            logger.Trace("ResetCache ... leaving");
        }

        /// <summary>
        /// The seat count the method answers for the licence ("Count"), 0 when it fails.
        /// </summary>
        private int GetCount(string method, string license)
        {
            logger.Trace($"GetCount {method} ... entering");
            try
            {
                return (int)cache.GetOrAdd(method + ":" + license, key =>
                {
                    var result = Wmi.Invoke(Constants.Wmi.TpLicenses.Name, method, new Dictionary<string, object> { { "License", license } });
                    return result?.GetPropertyValue("Count") == null ? 0 : Convert.ToInt32(result.GetPropertyValue("Count"));
                });
            }
            finally
            {
                logger.Trace($"GetCount {method} ... leaving");
            }
        }
    }

    /// <summary>
    /// Calls into root\dalroto on this machine for the licence stores.
    /// </summary>
    internal static class Wmi
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Calls a static method of the class; the output parameters, or null when the method
        /// does not answer 0.
        /// </summary>
        internal static ManagementBaseObject Invoke(string className, string method, IDictionary<string, object> parameters)
        {
            var scope = WmiHelper.GetScope(new WmiCredentials(), Constants.Wmi.Global.Path);
            using (var managementClass = new ManagementClass(scope, new ManagementPath(className), null))
            using (var inParams = managementClass.GetMethodParameters(method))
            {
                foreach (var parameter in parameters ?? new Dictionary<string, object>())
                {
                    inParams[parameter.Key] = parameter.Value;
                }

                var outParams = managementClass.InvokeMethod(method, inParams, null);
                var returnValue = outParams?.GetPropertyValue("ReturnValue");
                if (returnValue == null || Convert.ToUInt32(returnValue) != 0)
                {
                    logger.Warn($"{className}.{method} failed. WMI Return Code: {returnValue}");
                    outParams?.Dispose();
                    return null;
                }

                return outParams;
            }
        }

        /// <summary>
        /// The instances of the class (on the given server, this machine when empty).
        /// </summary>
        internal static List<ManagementBaseObject> Query(string className, string server = null)
        {
            using (var collection = WmiHelper.GetManagementObjectCollection(new WmiCredentials(server, null, null), Constants.Wmi.Global.Path, $"select * from {className}"))
            {
                return collection.Cast<ManagementBaseObject>().ToList();
            }
        }

        /// <summary>
        /// Copies the WMI properties that have the name of a model property onto a new model.
        /// </summary>
        internal static T ToModel<T>(ManagementBaseObject managementObject) where T : new()
        {
            var model = new T();
            foreach (PropertyData property in managementObject.Properties)
            {
                var target = typeof(T).GetProperty(property.Name);
                if (target == null || !target.CanWrite || property.Value == null)
                {
                    continue;
                }

                var type = Nullable.GetUnderlyingType(target.PropertyType) ?? target.PropertyType;
                target.SetValue(model, type.IsInstanceOfType(property.Value) ? property.Value : Convert.ChangeType(property.Value, type));
            }

            return model;
        }
    }
}
