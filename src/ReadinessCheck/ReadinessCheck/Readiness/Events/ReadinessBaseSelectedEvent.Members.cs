/*
 * Carries one ReadinessBase as this event's read-only payload.
 */
namespace ReadinessCheck.Readiness.Events
{
    public partial class ReadinessBaseSelectedEvent
    {
        public readonly ReadinessBase selectedReadinesseBase;
    }
}
