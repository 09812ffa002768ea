namespace ReadinessCheck.Readiness.Interface
{
    /// <summary>
    /// Marker of the settings a configurator hands to its check.
    /// </summary>
    public interface IReadinessConfiguration
    {
    }
}
