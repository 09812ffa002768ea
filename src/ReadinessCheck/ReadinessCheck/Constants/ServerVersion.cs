namespace ReadinessCheck.Constants
{
    /// <summary>
    /// Windows Server versions the checks tell apart; Unknown is the default.
    /// </summary>
    public enum ServerVersion
    {
        Unknown = 0,
        DepricatedVersion,
        WindowsServer2008R2,
        WindowsServer2012,
        WindowsServer2012R2,
        WindowsServer2016,
        WindowsServer2019
    }
}
