/*
 * Implements IProcessHandler without launching anything. Methods return fixed ProcessResult
 * values, some after blocking the calling thread with Thread.Sleep, while others throw
 * NotSupportedException, and the license-manager query returns an empty list.
 */
namespace ReadinessCheck.Tools.Process
{
  #region

  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Threading;

  using ReadinessCheck.Tools.Interface;

  #endregion

  public class ProcessGeneratorDummy : IProcessHandler
  {
    #region Fields

    /// <summary>
    /// Collects the strings passed to AddArgument.
    /// </summary>
    private readonly List<string> arguments = new List<string>();

    #endregion

    #region Public Methods and Operators

    public IEnumerable<string> GetProcessesWhichUseTheLicenseManager()
    {
      return new List<string>();
    }

    public ProcessResult CheckRoleAndFeature(string roleAndFeature, string argument)
    {
      throw new NotSupportedException();
    }

    public void AddArgument(string argument)
    {
      this.arguments.Add(argument);
    }

    public ProcessResult InstallRoleAndFeature(string roleAndFeature, string argument)
    {
      throw new NotSupportedException();
    }

    public ProcessResult StartProcess(string arguments)
    {
      // Blocks the calling thread for 500 ms, then reports exit code 0.
      Thread.Sleep(500);
      return new ProcessResult { ExitCode = 0 } ;
    }

    public ProcessResult StartProcess()
    {
      // Blocks for 5000 ms and reports exit code -1, unlike the overload that takes arguments.
      Thread.Sleep(5000);
      return new ProcessResult { ExitCode = -1 } ;
    }

    public ProcessResult StartRolesAndFeaturesDismProcess(string argument)
    {
      Thread.Sleep(500);
      // Reports -1 after a 500 ms block.
      return new ProcessResult { ExitCode = -1 } ;
    }

    public ProcessResult StartRolesAndFeaturesPowerShellProcess(string argument)
    {
      throw new NotSupportedException();
    }

    public void UseRolesAndFeaturesProcess()
    {
    }

    #endregion
  }
}
