/*
 * Answers whether a patch, given with product code and installProperty, is installed.
 */
namespace ReadinessCheck.Tools.Interface
{
    public interface ISoftwareHandler
    {
        bool IsPatchInstalled(string patchCode, string productCode, string installProperty);
    }
}
