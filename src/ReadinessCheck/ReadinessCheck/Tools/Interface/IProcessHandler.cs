using System.Collections.Generic;
using ReadinessCheck.Tools.Process;

namespace ReadinessCheck.Tools.Interface
{
    /// <summary>
    /// Starts the outside processes the checks need: the role and feature query and install, and
    /// the task list.
    /// </summary>
    public interface IProcessHandler
    {
        IEnumerable<string> GetProcessesWhichUseTheLicenseManager();

        ProcessResult CheckRoleAndFeature(string name, string argument);

        ProcessResult InstallRoleAndFeature(string name, string argument);
    }
}
