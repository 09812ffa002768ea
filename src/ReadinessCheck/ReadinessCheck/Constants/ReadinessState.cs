namespace ReadinessCheck.Constants
{
    /// <summary>
    /// State of one readiness check. Unchecked is the default of a new check.
    /// </summary>
    public enum ReadinessState
    {
        Unchecked,
        Checking,
        Ready,
        Warning,
        Error
    }
}
