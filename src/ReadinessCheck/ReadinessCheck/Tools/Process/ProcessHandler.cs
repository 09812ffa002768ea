/*
 * Launches system tools through ProcessHandling and wraps each exit code and the captured text in
 * a ProcessResult. A role or feature name must pass IsSafeFeatureName before a command line is
 * built; a rejected name returns ExitCode -1 without starting a process. Install runs dism.exe
 * from the system directory, the check runs Get-WindowsFeature in powershell.exe, and the
 * license-manager query parses tasklist output into executable names and logs the raw output.
 */
namespace ReadinessCheck.Tools.Process
{
  #region

  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Text.RegularExpressions;

  using Installer.Common.System;

  using ReadinessCheck.Annotations;
  using ReadinessCheck.Tools.Interface;

  using Extensions = Installer.Common.Objects.Extensions;

  #endregion

  public class ProcessHandler : IProcessHandler
  {
    #region Fields

    /// <summary>
    /// Allows word characters, hyphen, dot, comma, asterisk, slash, colon and space (DISM's
    /// "/FeatureName:..."), which keeps quotes and shell separators out of the command line.
    /// </summary>
    private static readonly Regex SafeFeatureNameExpression = new Regex(@"^[\w\-\.,\*/: ]+$");

    private readonly ILoggingTool _loggingTool;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// The logger is required because GetProcessesWhichUseTheLicenseManager writes the raw tasklist
    /// output to it.
    /// </summary>
    public ProcessHandler([NotNull] ILoggingTool loggingTool)
    {
      if (loggingTool == null)
      {
        throw new ArgumentNullException("loggingTool");
      }
      _loggingTool = loggingTool;
    }

    #endregion

    #region Public Methods and Operators

    public ProcessResult InstallRoleAndFeature(string name, string argument)
    {
      string errorMessage;
      string informationMessage;

      if (!IsSafeFeatureName(name))
      {
        return new ProcessResult { ErrorMessage = "Invalid role or feature name: " + name, ExitCode = -1, InformationMessage = string.Empty };
      }

      // argument is placed directly before name with no separator, so it must end with one:
      // argument "/FeatureName:" and name "NetFx3" give "/Online /Enable-Feature
      // /FeatureName:NetFx3 /NoRestart".
      int errorCode = new ProcessHandling(
          Environment.SystemDirectory,
          "dism.exe",
          string.Empty,
          false,
          string.Empty,
          ProcessWindowStyle.Hidden) { Arguments = "/Online /Enable-Feature " + argument + name + " /NoRestart" }.LaunchAnExecutable(
              out errorMessage,
              out informationMessage,
              true,
              true,
              false,
              true);
      return new ProcessResult { ErrorMessage = errorMessage, ExitCode = errorCode, InformationMessage = informationMessage };
    }

    public ProcessResult CheckRoleAndFeature(string name, string argument)
    {
      string errorMessage;
      string informationMessage;

      if (!IsSafeFeatureName(name))
      {
        return new ProcessResult { ErrorMessage = "Invalid role or feature name: " + name, ExitCode = -1, InformationMessage = string.Empty };
      }

      // An empty working directory is passed and powershell.exe is named without a path, unlike
      // the dism call, which runs from the system directory.
      int errorCode = new ProcessHandling(
          string.Empty,
          "powershell.exe",
          string.Empty,
          false,
          string.Empty,
          ProcessWindowStyle.Hidden) { Arguments = "Get-WindowsFeature " + name }.LaunchAnExecutable(
              out errorMessage,
              out informationMessage,
              true,
              false,
              false,
              true);
      return new ProcessResult { ErrorMessage = errorMessage, ExitCode = errorCode, InformationMessage = informationMessage };
    }

    public IEnumerable<string> GetProcessesWhichUseTheLicenseManager()
    {
      // Filters to processes that have TPLicMMC.dll loaded, excluding WmiPrvSE.exe; /nh drops the
      // header row and /FO TABLE gives one line per process.
      var tasklistProcess = new ProcessHandling(
        Environment.SystemDirectory,
        "tasklist.exe",
        "/FI \"MODULES eq TPLicMMC.dll\" /FI \"IMAGENAME ne WmiPrvSE.exe\" /nh /V /FO TABLE",
        false,
        "",
        ProcessWindowStyle.Hidden);

      string errorMessage = string.Empty;
      string informationMessage = string.Empty;
      tasklistProcess.LaunchAnExecutable(out errorMessage, out informationMessage, true, true, false, true);

      _loggingTool.LogInfo(informationMessage);

      // get processes name
      string[] listTasksVerbose = informationMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
      // Contains is case-sensitive, so only lines with a lowercase ".exe" are kept; empty output
      // yields an empty list.
      List<string> stringsWithExe = listTasksVerbose.Where(i => i.Contains(".exe")).ToList();
      var processes = new HashSet<string>();
      Extensions.ForEachWithCatch(
          stringsWithExe,
          p =>
          {
            // Keeps the text up to and including the first ".exe", so "mmc.exe   4120 Console ..."
            // becomes "mmc.exe"; the HashSet drops duplicates when several instances run.
            processes.Add(p.Substring(0, p.IndexOf(".exe") + 4));
          });
      return processes.ToList();
    }
    #endregion

    #region Methods

    /// <summary>
    /// Null or empty names are accepted. Otherwise the whole name must match
    /// SafeFeatureNameExpression, so "NetFx3" passes, while "a;b" or a quoted name fails.
    /// </summary>
    private static bool IsSafeFeatureName(string name)
    {
      return string.IsNullOrEmpty(name) || SafeFeatureNameExpression.IsMatch(name);
    }

    #endregion
  }
}
