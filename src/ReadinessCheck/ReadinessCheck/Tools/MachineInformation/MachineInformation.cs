/*
 * Answers questions about the local Windows machine. Most getters read one VersionInfo created
 * with the instance, while the host name and the 2012 domain-controller check come from Dns and
 * DomainValidation. GetServerVersion first maps the registry ReleaseId to 2016 or 2019 and, when
 * that gives Unknown, falls back to mapping the VersionNT number.
 */
namespace ReadinessCheck.Tools.MachineInformation
{
  #region

  using System;
  using System.Net;

  using Installer.Common.OS;
  using Installer.Common.System;

  using Microsoft.Win32;

  using ReadinessCheck.Constants;
  using ReadinessCheck.Tools.Interface;

  #endregion

  public class MachineInformation : IMachineInformation
  {
    #region Fields

    /// <summary>
    /// Created once per instance; GetLocalOs and the getters below all read this field.
    /// </summary>
    private readonly VersionInfo _localOs = new VersionInfo();

    #endregion

    #region Public Methods and Operators

    public VersionInfo GetLocalOs()
    {
      return _localOs;
    }

    public ServerVersion GetServerVersion()
    {
      // For example, ReleaseId 1809 returns WindowsServer2019 here. A missing or non-numeric
      // ReleaseId gives Unknown, and then VersionNT decides, so 63 gives WindowsServer2012R2.
      if (this.GetServerVersionByReleaseID() != ServerVersion.Unknown)
      {
        return this.GetServerVersionByReleaseID();
      }

      return this.GetServerVersionByMajorMinor();
    }

    public bool IsRebootPending()
    {
      return _localOs.RebootPending;
    }

    public int GetServicePack()
    {
      return _localOs.ServicePack;
    }

    public bool IsServer()
    {
      return _localOs.IsServer;
    }

    public string GetServerName()
    {
      return Dns.GetHostName();
    }

    public string GetOsName()
    {
      return _localOs.OSName;
    }

    public string GetServicePackName()
    {
      return _localOs.ServicePackName;
    }

    public bool IsServerWindowsCore()
    {
      return _localOs.IsCore;
    }

    public bool IsDomainControllerServer2012()
    {
      return DomainValidation.IsDomainControllerServer2012();
    }

    private ServerVersion GetServerVersionByMajorMinor()
    {
      ServerVersion serverVersion;
      // VersionNT values not listed below return Unknown.
      switch (_localOs.VersionNT)
      {
        case 61:
          serverVersion = ServerVersion.WindowsServer2008R2;
          break;
        case 62:
          serverVersion = ServerVersion.WindowsServer2012;
          break;
        case 63:
          serverVersion = ServerVersion.WindowsServer2012R2;
          break;
        case 100:
          serverVersion = ServerVersion.WindowsServer2016;
          break;
        case -59:
          serverVersion = ServerVersion.DepricatedVersion;
          break;
        default:
          serverVersion = ServerVersion.Unknown;
          break;
      }

      return serverVersion;
    }

    private ServerVersion GetServerVersionByReleaseID()
    {
      string releaseID = string.Empty;
      ServerVersion serverVersion;
      try
      {
        // Picks the registry view by OS bitness, so a 32-bit process on 64-bit Windows still reads
        // the 64-bit CurrentVersion key instead of the redirected one.
        var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
        var windowsVersion = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
        if(windowsVersion != null)
        {
          // If the ReleaseId value is absent, GetValue returns null and ToString throws; the catch
          // below turns that, like any other registry failure, into "0".
          releaseID = windowsVersion.GetValue("ReleaseId").ToString();
        }
      }
      catch (Exception)
      {
        // "0" parses but matches neither version, so the result stays Unknown.
        releaseID = "0";
      }

      serverVersion = ServerVersion.Unknown;

      if (this.IsWindowsServer2016(releaseID))
        serverVersion = ServerVersion.WindowsServer2016;

      if (this.IsWindowsServer2019(releaseID))
        serverVersion = ServerVersion.WindowsServer2019;

      return serverVersion;
    }

    private bool IsWindowsServer2016(string ID)
    {
      int parsedID;
      if (!int.TryParse(ID, out parsedID))
        return false;

      return ((parsedID == 1607)
              || (parsedID == 1709)
              || (parsedID == 1803));
    }

    private bool IsWindowsServer2019(string ID)
    {
      int parsedID;
      if (!int.TryParse(ID, out parsedID))
        return false;

      // Any ReleaseId of 1809 or higher counts as 2019; every ID in the 2016 set is below 1809, so
      // the two checks never both match.
      return ((parsedID >= 1809)
              || (parsedID == 1903));
    }

    #endregion
  }
}
