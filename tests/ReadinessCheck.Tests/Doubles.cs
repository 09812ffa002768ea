using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Installer.Common.OS;
using ReadinessCheck.Constants;
using ReadinessCheck.Tools.Interface;
using ReadinessCheck.Tools.Process;
using ReadinessCheck.Tools.ProductHandler;

namespace ReadinessCheck.Tests
{
    // Test doubles for the Windows-only facts: server SKU and version, domain, MSI, DISM.

    internal sealed class FakeMachine : IMachineInformation
    {
        public string Name = "SRV01";
        public ServerVersion Version = ServerVersion.WindowsServer2019;
        public bool Server = true;
        public bool RebootPending;

        public VersionInfo GetLocalOs() => null;
        public ServerVersion GetServerVersion() => Version;
        public bool IsRebootPending() => RebootPending;
        public int GetServicePack() => 0;
        public bool IsServer() => Server;
        public string GetServerName() => Name;
        public string GetOsName() => "Windows 10 Pro";
        public string GetServicePackName() => string.Empty;
        public bool IsServerWindowsCore() => false;
    }

    internal sealed class NullLog : ILoggingTool
    {
        public void LogInfo(string message) { }
        public void LogError(string message) { }
    }

    internal sealed class FakeDomain : IDomainValidator
    {
        public bool Membership;
        public bool CheckMembership() => Membership;
        public bool IsMachineMemberOfDomain() => Membership;
        public bool IsCurrentUserDomainAdmin() => false;
    }

    internal sealed class FakeSoftware : ISoftwareHandler
    {
        public readonly HashSet<string> Patches = new HashSet<string>();
        public bool IsPatchInstalled(string patchCode, string productCode, string installProperty) => Patches.Contains(patchCode);
    }

    internal sealed class FakeProducts : IProductHandler
    {
        public readonly Dictionary<string, string> Installed = new Dictionary<string, string>();

        public ProductInformation GetProductInformationFor(string upgradeCode) =>
            new ProductInformation { IsInstalled = Installed.ContainsKey(upgradeCode), ProductName = Installed.TryGetValue(upgradeCode, out var name) ? name : null };
    }

    /// <summary>
    /// Get-WindowsFeature marks installed features "[X]"; DISM answers with InstallExitCode and
    /// InstallOutput, or its usual four lines.
    /// </summary>
    internal sealed class FakeProcesses : IProcessHandler
    {
        public readonly HashSet<string> MissingFeatures = new HashSet<string>();
        public readonly List<string> Installs = new List<string>();
        public int InstallExitCode;
        public string InstallOutput;

        public IEnumerable<string> GetProcessesWhichUseTheLicenseManager() => Enumerable.Empty<string>();

        public ProcessResult CheckRoleAndFeature(string name, string argument) =>
            new ProcessResult { ExitCode = 0, InformationMessage = (MissingFeatures.Contains(name) ? "[ ] " : "[X] ") + name + Environment.NewLine };

        public ProcessResult InstallRoleAndFeature(string name, string argument)
        {
            Installs.Add(argument + name);
            var output = InstallOutput ?? string.Join(Environment.NewLine, "Deployment Image Servicing and Management tool", "Error: " + InstallExitCode, "The source files could not be found.", "The DISM log file can be found at C:\\Windows\\Logs\\DISM\\dism.log");
            return new ProcessResult { ExitCode = InstallExitCode, InformationMessage = output };
        }
    }

    /// <summary>
    /// Keeps every published message and hands none on.
    /// </summary>
    internal sealed class RecordingEvents : IEventAggregator
    {
        public readonly List<object> Published = new List<object>();
        public void Subscribe(object subscriber) { }
        public void Publish(object message, Action<Action> marshal) => Published.Add(message);
    }
}
