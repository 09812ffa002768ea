using System;
using System.Diagnostics.CodeAnalysis;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// Access rights on a WMI namespace, as put into an access control entry.
    /// </summary>
    [Flags]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum WmiNamespaceAccessRights
    {
        WBEM_ENABLE = 0x1,
        WBEM_METHOD_EXECUTE = 0x2,
        WBEM_FULL_WRITE_REP = 0x4,
        WBEM_PARTIAL_WRITE_REP = 0x8,
        WBEM_WRITE_PROVIDER = 0x10,
        WBEM_REMOTE_ACCESS = 0x20,
        READ_CONTROL = 0x20000,
        WRITE_DAC = 0x40000
    }
}
