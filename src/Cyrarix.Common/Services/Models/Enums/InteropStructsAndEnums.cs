/*
 * Holds licence enums: licence kinds, service provider variants, and two Flags sets with CLV_
 * names. NoLicense comes first, so it is 0 and is the default of any unset LicenseType.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Cyrarix.Common.Services.Models.Enums
{
    public enum LicenseType
    {
        NoLicense,
        AnnualUserLicense,
        PerpetualUserLicense,
        AnnualUserPremiumLicense,
        PerpetualUserPremiumLicense,
        ServiceProviderLicense,
        EmergencyLicense,

        /// <summary>
        /// Named by the mobile print licence gate (002 TPMPS); no licence rule here yields them.
        /// </summary>
        DalroToNetworkServerPremium,
        DalroToNetworkServerPerUser,
        CyrarixDalroTo
    }
    public enum LicenseTypeServiceProvider
    {
        Unknown,
        Less91,
        AutoRemoveUser
    }
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [Flags]
    public enum GetProductStatusFlags
    {
        /// <summary>
        /// Because it is 0, this value means none of the other bits is set, and
        /// HasFlag(CLV_GETLIC_EXACT) is true for every value; only equality with zero detects it.
        /// </summary>
        CLV_GETLIC_EXACT = 0,
        CLV_GETLIC_FROM = 1,
        CLV_GETLIC_SUBSCR = 2,
        CLV_GETLIC_INVERSE_FILTER = 4,
        CLV_GETLIC_IGN_LIC_END = 8
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [Flags]
    public enum ProductStatus
    {
        /// <summary>
        /// Bits 0x1, 0x2, 0x40 and 0x80 have no name, so ToString renders a value that has any of
        /// them set as a bare number.
        /// </summary>
        CLV_PROD_STATUS_ONE_ACTIVATED = 0x00000004,
        CLV_PROD_STATUS_ALL_ACTIVATED = 0x00000008,
        CLV_PROD_STATUS_ONE_SUBSCRIPTION_VALID = 0x00000010,
        CLV_PROD_STATUS_ALL_SUBSCRIPTION_VALID = 0x00000020,
        CLV_PROD_STATUS_USERTABLE_AVAIL = 0x00000100,
        CLV_PROD_STATUS_IS_ALM = 0x00000200,
        CLV_PROD_STATUS_KEY_END_DATE = 0x00000400
    }
}
