// Stands in for System.Management's objects, searchers and collections. No WMI provider exists
// here but the registry provider (StdRegProv.cs): a search finds nothing, an object named by path
// is not found, and every other method call answers with a failure return code. The licence server
// behind WMI therefore always refuses.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// A WMI object's properties (or a method's parameters), looked up without regard to case as
    /// WMI does.
    /// </summary>
    public class ManagementBaseObject : IDisposable
    {
        /// <summary>
        /// WBEM_E_FAILED: what a method call on the missing provider returns.
        /// </summary>
        internal const uint FailureCode = 0x80041001;

        private readonly PropertyDataCollection properties = new PropertyDataCollection();

        public PropertyDataCollection Properties => properties;

        public object this[string propertyName]
        {
            get => GetPropertyValue(propertyName);
            set => SetPropertyValue(propertyName, value);
        }

        public object GetPropertyValue(string propertyName)
        {
            // A missing property gives null in this stub, unlike System.Management, which throws a
            // ManagementException.
            return properties.Find(propertyName)?.Value;
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            // A name the object does not have is added here, unlike System.Management, which
            // throws a ManagementException for a property the class does not define.
            properties.Set(propertyName, propertyValue);
        }

        public void Dispose()
        {
        }

        internal static ManagementBaseObject Failure()
        {
            var result = new ManagementBaseObject();
            result.SetPropertyValue("ReturnValue", FailureCode);
            return result;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementObject()
        {
            Path = new ManagementPath();
        }

        public ManagementObject(string path)
        {
            Path = new ManagementPath(path);
        }

        public ManagementPath Path { get; set; }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // Returns an object with no properties, whatever the method, unlike System.Management,
            // which returns the method's declared input parameters.
            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (StdRegProv.Serves(this, methodName))
            {
                return StdRegProv.GetMultiStringValue(inParameters);
            }

            return Failure();
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            return FailureCode;
        }

        public ManagementPath Put()
        {
            throw new ManagementException("Not found: " + Path);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            Scope = scope;
            Path = path;
        }

        public ManagementScope Scope { get; set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string scope, string queryString)
            : this(new ManagementScope(scope), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query) : this(new ManagementScope(@"root\cimv2"), query)
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public ManagementScope Scope { get; set; }
        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : ICollection, IDisposable
    {
        private readonly List<ManagementBaseObject> items = new List<ManagementBaseObject>();

        public int Count => items.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public void CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> items = new List<PropertyData>();

        public PropertyData this[string propertyName] =>
            Find(propertyName) ?? throw new ManagementException("Not found: " + propertyName);

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal PropertyData Find(string propertyName)
        {
            return items.Find(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
        }

        internal void Set(string propertyName, object value)
        {
            var property = Find(propertyName);
            if (property == null)
            {
                items.Add(new PropertyData(propertyName, value));
            }
            else
            {
                property.Value = value;
            }
        }
    }
}
