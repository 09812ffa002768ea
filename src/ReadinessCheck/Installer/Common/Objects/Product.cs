using System.Text;
using Installer.Common.Native;

namespace Installer.Common.Objects
{
    /// <summary>
    /// The installed MSI product of an upgrade code, read through msi.dll when constructed.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// ERROR_MORE_DATA.
        /// </summary>
        private const int MoreData = 234;

        /// <summary>
        /// Looks up the first related product of the upgrade code; Installed stays false and the
        /// properties empty when there is none.
        /// </summary>
        public Product(string upgradeCode)
        {
            Properties = new ProductProperties();
            var productCode = new StringBuilder(39);
            if (NativeMethods.MsiEnumRelatedProducts(upgradeCode, 0, 0, productCode) != 0)
            {
                return;
            }

            Installed = true;
            Properties.ProductName = GetProductInfo(productCode.ToString(), "ProductName");
            Properties.VersionString = GetProductInfo(productCode.ToString(), "VersionString");
        }

        public bool Installed { get; }

        public ProductProperties Properties { get; }

        private static string GetProductInfo(string productCode, string property)
        {
            int length = 64;
            var value = new StringBuilder(length);
            int result = NativeMethods.MsiGetProductInfo(productCode, property, value, ref length);
            if (result == MoreData)
            {
                length++;
                value = new StringBuilder(length);
                result = NativeMethods.MsiGetProductInfo(productCode, property, value, ref length);
            }

            return result == 0 ? value.ToString() : string.Empty;
        }
    }

    /// <summary>
    /// The product properties Product reads.
    /// </summary>
    public class ProductProperties
    {
        public string ProductName { get; set; }

        public string VersionString { get; set; }
    }
}
