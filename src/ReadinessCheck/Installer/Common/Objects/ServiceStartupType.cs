namespace Installer.Common.Objects
{
    /// <summary>
    /// Start type of a service; Delayed is an automatic start with DelayedAutostart set.
    /// </summary>
    public enum ServiceStartupType
    {
        Automatic,
        Delayed,
        Manual,
        Disabled
    }
}
