/*
 * Returns the integer value behind an ExitCodes member through a plain cast.
 */
namespace ReadinessCheck.ViewModel
{
  public static class ExitCodesExtension
  {
    #region Public Methods and Operators

    public static int GetExitNumber(this ExitCodes exitCode)
    {
      return (int)exitCode;
    }

    #endregion
  }
}
