namespace ReadinessCheck.Common
{
  #region

  using System.Diagnostics;

  using Installer.Common.System;

  #endregion

  /// <summary>
  /// Hands trace output to a Logger. Installer.Common's Logging writes a LogMessageInfo as the
  /// value and the text as the category, so those carry the entry type and source.
  /// </summary>
  public class LogTraceListener : TraceListener
  {
    #region Fields

    private readonly Logger logger;

    private readonly string title;

    #endregion

    #region Constructors and Destructors

    public LogTraceListener(string title, Logger logger)
    {
      this.title = title;
      this.logger = logger;
    }

    #endregion

    #region Public Methods and Operators

    public override void Write(string message)
    {
      logger.Write(TraceEventType.Information, title, message);
    }

    public override void WriteLine(string message)
    {
      logger.Write(TraceEventType.Information, title, message);
    }

    public override void WriteLine(object o, string category)
    {
      var info = o as LogMessageInfo;
      if (info == null)
      {
        base.WriteLine(o, category);
        return;
      }

      logger.Write(info.EventType, info.Source, category);
    }

    #endregion
  }
}
