namespace ReadinessCheck.ViewModel.Interface
{
    /// <summary>
    /// Marks the root view model.
    /// </summary>
    public interface IShell
    {
    }
}
