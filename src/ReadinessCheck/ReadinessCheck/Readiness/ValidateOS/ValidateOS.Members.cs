/*
 * Holds the machine information this check reads, set at construction.
 */
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.ValidateOS
{
    public partial class ValidateOS
    {
        private readonly IMachineInformation _machineInformation;
    }
}
