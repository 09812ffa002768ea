/*
 * Holds machine information and a length limit, both fixed at construction.
 */
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.ServerName
{
    public partial class ServerName
    {
        private readonly IMachineInformation _machineInformation;

        private readonly int _maxLength;
    }
}
