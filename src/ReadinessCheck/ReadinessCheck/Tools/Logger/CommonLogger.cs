/*
 * Sets up trace-based logging and writes a startup header. The constructor registers a
 * LogTraceListener with Trace, starts the shared Logging facility, then logs the executing
 * assembly's product version and the OS details read through the injected IMachineInformation. The
 * finalizer stops Logging. LogInfo and LogError forward straight to Logging.
 */
namespace ReadinessCheck.Tools.Logger
{
  #region

  using System.ComponentModel;
  using System.Diagnostics;
  using System.Reflection;

  using Installer.Common.System;

  using ReadinessCheck.Common;
  using ReadinessCheck.Tools.Interface;

  #endregion

  public class CommonLogger : ILoggingTool
  {
    #region Fields

    private readonly IMachineInformation _machineInformation;

    #endregion

    #region Constructors and Destructors

    public CommonLogger(IMachineInformation machineInformation)
    {
      // Runs first, and adds a new listener to the process-wide Trace.Listeners every time a
      // CommonLogger is constructed, so two instances register two listeners.
      this.SetUpLogging();

      // Must be assigned before LogOSInformation runs, because that method reads the OS details
      // through this field.
      _machineInformation = machineInformation;
      Logging.LogStart();
      this.LogInfo("Version " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
      this.LogOSInformation();
    }

    ~CommonLogger()
    {
      // Runs when the garbage collector finalizes the instance, so the point at which Logging is
      // stopped is not fixed.
      Logging.LogStop();
    }

    #endregion

    #region Methods

    private void SetUpLogging()
    {
      var listener = new LogTraceListener("titel", Logger.CreateLogger()) { Name= "ReadinessCheckListener" };
      Trace.Listeners.Add(listener);
      Trace.AutoFlush = true;
    }

    public void LogInfo(string message)
    {
      Logging.LogInfo(message);
    }

    public void LogError(string message)
    {
      Logging.LogError(message);
    }

    private void LogOSInformation()
    {
      this.LogInfo("#################### OS Information ####################");
      PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(_machineInformation.GetLocalOs());
      foreach (PropertyDescriptor propertyDescriptor in properties)
      {
        string propName = propertyDescriptor.Name;
        object value = propertyDescriptor.GetValue(_machineInformation.GetLocalOs());

        // Every property of the OS object is logged as Name=Value except RebootRegistryEntries,
        // which is matched case-insensitively; a null value prints as "Name=".
        if (!propName.Equals("RebootRegistryEntries", System.StringComparison.CurrentCultureIgnoreCase))
        {
          this.LogInfo(string.Format("{0}={1}", propName, value));
        }
      }

      this.LogInfo("UserDomainName=" + System.Environment.UserDomainName);
      this.LogInfo("UserName=" + System.Environment.UserName);

      this.LogInfo("########################################################");
    }

    #endregion
  }
}
