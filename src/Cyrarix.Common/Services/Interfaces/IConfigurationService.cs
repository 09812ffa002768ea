/*
 * Exposes the main configuration and the modules as properties, each with its own load and save
 * call. It also declares three path getters and inherits Initialize from IRequireInititialization.
 */
using Cyrarix.Common.Models;

namespace Cyrarix.Common.Services.Interfaces
{
    public interface IConfigurationService : IRequireInititialization
    {
        MainConfiguration MainConfiguration { get; }
        CpModel Modules { get; }
        void LoadMainConfiguration();
        void SaveMainConfiguration();
        void LoadModules();
        void SaveModules();
        string GetDefaultMainConfigurationFilePath();
        string GetDefaultSettingsPath();
        string GetUserSettingsPath();
    }
}
