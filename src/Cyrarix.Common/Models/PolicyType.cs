/*
 * Names policy kinds by fixed numbers; 1 is unused, so Apple is 2.
 */
namespace Cyrarix.Common.Models
{
    public enum PolicyType
    {
        ActiveSync = 0,
        Apple = 2,
        Bes = 3,
        Ipcu = 4,
        Samsung = 5
    }
}
