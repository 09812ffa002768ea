/*
 * Holds three product type codes, named for core editions, as internal static ints.
 */
namespace Installer.Common.Objects
{
    internal struct ProductTypes
    {
        internal static int PRODUCT_CORE = 0x00000065;
        internal static int PRODUCT_DATACENTER_SERVER_CORE = 0x0000000C;
        internal static int PRODUCT_STANDARD_SERVER_CORE = 0x0000000D;
    }
}
