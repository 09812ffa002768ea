/*
 * A mutable holder for one flag, IsSilent, which is false until it is set.
 */
namespace ReadinessCheck.ViewModel
{
  public class SilentExecution
  {
    #region Public Properties

    public bool IsSilent { get; set; }

    #endregion
  }
}
