namespace ReadinessCheck.Common
{
  #region

  using System;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;

  #endregion

  /// <summary>
  /// Appends log lines to ReadinessCheck.log in the temp folder, one line per entry.
  /// </summary>
  public class Logger
  {
    #region Fields

    private readonly object sync = new object();

    #endregion

    #region Constructors and Destructors

    private Logger(string path)
    {
      Path = path;
    }

    #endregion

    #region Public Properties

    public string Path { get; }

    #endregion

    #region Public Methods and Operators

    public static Logger CreateLogger()
    {
      return new Logger(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ReadinessCheck.log"));
    }

    /// <summary>
    /// Writes "time [type] source: message"; a failed write is dropped, so logging never stops
    /// the checks.
    /// </summary>
    public void Write(TraceEventType eventType, string source, string message)
    {
      string line = string.Format(
          CultureInfo.InvariantCulture,
          "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}",
          DateTime.Now,
          eventType,
          source,
          message,
          Environment.NewLine);
      try
      {
        lock (sync)
        {
          File.AppendAllText(Path, line);
        }
      }
      catch (IOException)
      {
      }
      catch (UnauthorizedAccessException)
      {
      }
    }

    #endregion
  }
}
