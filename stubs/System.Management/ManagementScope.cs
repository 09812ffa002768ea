// Stands in for System.Management's connection types (ManagementScope, ManagementPath,
// ConnectionOptions, ObjectQuery, option classes): plain holders of what the caller set. No WMI
// service exists here, so nothing connects.
namespace System.Management
{
    public enum ImpersonationLevel
    {
        Default = 0,
        Anonymous = 1,
        Identify = 2,
        Impersonate = 3,
        Delegate = 4
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public ImpersonationLevel Impersonation { get; set; } = ImpersonationLevel.Impersonate;
    }

    public class ManagementPath
    {
        public ManagementPath()
        {
            Path = string.Empty;
        }

        public ManagementPath(string path)
        {
            // The path is kept as given, unlike System.Management, which parses it into Server and
            // NamespacePath. Here those fields are set only by hand, and ToString builds the path
            // from them.
            Path = path ?? string.Empty;
        }

        public string Path { get; set; }
        public string Server { get; set; }
        public string NamespacePath { get; set; }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Server))
            {
                return string.IsNullOrEmpty(NamespacePath) ? Path : NamespacePath + ":" + Path;
            }

            return @"\\" + Server + @"\" + NamespacePath + (string.IsNullOrEmpty(Path) ? string.Empty : ":" + Path);
        }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) : this(new ManagementPath { NamespacePath = path })
        {
        }

        public ManagementScope(ManagementPath path) : this(path, new ConnectionOptions())
        {
        }

        public ManagementScope(ManagementPath path, ConnectionOptions options)
        {
            Path = path;
            Options = options;
        }

        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    /// <summary>
    /// Thrown where WMI reports that an object is not there.
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
