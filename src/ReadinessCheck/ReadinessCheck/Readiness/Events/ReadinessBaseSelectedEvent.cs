/*
 * Wraps the ReadinessBase passed to the constructor by storing it in selectedReadinesseBase.
 */
namespace ReadinessCheck.Readiness.Events
{
    public partial class ReadinessBaseSelectedEvent
    {
        public ReadinessBaseSelectedEvent(ReadinessBase selectedReadinessBase)
        {
            this.selectedReadinesseBase = selectedReadinessBase;
        }
    }
}
