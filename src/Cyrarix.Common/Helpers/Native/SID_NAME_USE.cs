/*
 * Mirrors the Windows SID_NAME_USE account kinds: SidTypeUser is 1 and each later member counts up
 * by one, so SidTypeLabel is 10.
 */
namespace Cyrarix.Common.Helpers.Native
{
    // ReSharper disable once InconsistentNaming
    public enum SID_NAME_USE
    {
        SidTypeUser = 1,
        SidTypeGroup,
        SidTypeDomain,
        SidTypeAlias,
        SidTypeWellKnownGroup,
        SidTypeDeletedAccount,
        SidTypeInvalid,
        SidTypeUnknown,
        SidTypeComputer,
        SidTypeLabel
    };
}
