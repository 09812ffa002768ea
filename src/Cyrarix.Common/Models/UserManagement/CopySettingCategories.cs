/*
 * Each category holds one bit, from Settings at 1 to IntranetApps at 128, so a set of categories
 * fits in one value through bitwise OR.
 */
namespace Cyrarix.Common.Models.UserManagement
{
    public enum CopySettingCategories
    {
        Settings = 1,

        NetworkDrives = 1 << 1,

        Printers = 1 << 2,

        Policies = 1 << 3,

        MdmProfiles = 1 << 4,

        BlacklistFilters = 1 << 5,

        Appilcations = 1 << 6,

        IntranetApps = 1 << 7
    }
}
