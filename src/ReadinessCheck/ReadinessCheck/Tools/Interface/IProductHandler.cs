/*
 * Returns product information for a given upgrade code string.
 */
using ReadinessCheck.Tools.ProductHandler;

namespace ReadinessCheck.Tools.Interface
{
    public interface IProductHandler
    {
        ProductInformation GetProductInformationFor(string upgradeCode);
    }
}
