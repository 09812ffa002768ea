/*
 * Carries one process run's exit code and its captured error and information text.
 */
namespace ReadinessCheck.Tools.Process
{
  public class ProcessResult
  {
    #region Public Properties

    public string ErrorMessage { get; set; }

    public string InformationMessage { get; set; }

    public int ExitCode { get; set; }

    #endregion
  }
}
