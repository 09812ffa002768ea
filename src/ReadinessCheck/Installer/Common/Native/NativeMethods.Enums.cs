namespace Installer.Common.Native
{
    public partial class NativeMethods
    {
        /// <summary>
        /// Leaves a setting of ChangeServiceConfig unchanged.
        /// </summary>
        internal const uint SERVICE_NO_CHANGE = Constants.SERVICE_NO_CHANGE;

        /// <summary>
        /// Store providers of CertOpenStore.
        /// </summary>
        internal enum CertStoreProvider
        {
            CERT_STORE_PROV_MEMORY = 2
        }

        /// <summary>
        /// Access rights of OpenSCManager.
        /// </summary>
        internal enum ManagerAccess : uint
        {
            SC_MANAGER_ALL_ACCESS = Constants.SC_MANAGER_ALL_ACCESS
        }

        /// <summary>
        /// Access rights of OpenService.
        /// </summary>
        [global::System.Flags]
        internal enum ServiceAccessRights : uint
        {
            SERVICE_QUERY_CONFIG = Constants.SERVICE_QUERY_CONFIG,
            SERVICE_CHANGE_CONFIG = Constants.SERVICE_CHANGE_CONFIG
        }
    }
}
