namespace Cyrarix.CCSWeb.Common
{
    /// <summary>
    /// The result of a log on check by the CCS user portal membership provider.
    /// </summary>
    public enum LogOnState
    {
        UnknownState,
        LoginPossible,
        LoginUnpossibleBecauseUserWasDeletedInAD
    }
}
