using Installer.Common.OS;
using ReadinessCheck.Constants;

namespace ReadinessCheck.Tools.Interface
{
    /// <summary>
    /// Facts about the local machine that the checks read.
    /// </summary>
    public interface IMachineInformation
    {
        VersionInfo GetLocalOs();

        ServerVersion GetServerVersion();

        bool IsRebootPending();

        int GetServicePack();

        bool IsServer();

        string GetServerName();

        string GetOsName();

        string GetServicePackName();

        bool IsServerWindowsCore();
    }
}
