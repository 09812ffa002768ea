namespace ReadinessCheck.Readiness.Interface
{
    /// <summary>
    /// Builds the configuration of the check T.
    /// </summary>
    public interface IReadinessConfigurator<T> where T : ReadinessBase
    {
        IReadinessConfiguration GetConfiguration();
    }
}
