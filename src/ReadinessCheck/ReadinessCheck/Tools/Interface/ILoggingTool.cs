/*
 * Writes log messages at two levels: information and error.
 */
namespace ReadinessCheck.Tools.Interface
{
    public interface ILoggingTool
    {
        void LogInfo(string message);

        void LogError(string message);
    }
}
