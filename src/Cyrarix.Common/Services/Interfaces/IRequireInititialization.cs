/*
 * Marks a service that needs an Initialize call; IConfigurationService extends it.
 */
namespace Cyrarix.Common.Services.Interfaces
{
    public interface IRequireInititialization
    {
        void Initialize();
    }
}
