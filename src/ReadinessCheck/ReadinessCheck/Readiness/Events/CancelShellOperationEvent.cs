/*
 * An immutable event that carries a cancel message and whether the user chose to cancel; the
 * constructor sets both values.
 */
using ReadinessCheck.Annotations;

namespace ReadinessCheck.Readiness.Events
{
    public class CancelShellOperationEvent
    {
        public CancelShellOperationEvent([NotNull] string cancelMessage, [NotNull] bool userCancel)
        {
            CancelMessage = cancelMessage;
            UserCancel = userCancel;
        }

        public string CancelMessage { get; }

        public bool UserCancel { get; }
    }
}
