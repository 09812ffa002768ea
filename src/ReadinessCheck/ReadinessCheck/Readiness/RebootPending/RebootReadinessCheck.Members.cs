/*
 * Holds the machine information source, which can report a pending reboot.
 */
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RebootPending
{
    public partial class RebootReadinessCheck
    {
        private readonly IMachineInformation _machineInformation;
    }
}
