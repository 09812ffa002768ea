namespace ReadinessCheck.ViewModel
{
    /// <summary>
    /// Process exit codes, as Windows Installer defines them.
    /// </summary>
    public enum ExitCodes
    {
        SUCCESS = 0,
        INSTALL_USEREXIT = 1602,
        INSTALL_FAILURE = 1603,
        SUCCESS_REBOOT_REQUIRED = 3010
    }
}
