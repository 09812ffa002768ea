/*
 * Carries no data, so its type alone is what it conveys.
 */
namespace ReadinessCheck.Readiness.Events
{
    public class InvalidOperationSystemEvent
    {
        public InvalidOperationSystemEvent() { }
    }
}
