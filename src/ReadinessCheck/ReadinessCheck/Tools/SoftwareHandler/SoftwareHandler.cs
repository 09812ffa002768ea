/*
 * Exposes the static SoftwareHandling checks through ISoftwareHandler. Each method passes its
 * arguments unchanged to the matching SoftwareHandling call and returns that result.
 */
namespace ReadinessCheck.Tools.SoftwareHandler
{
  #region

  using Installer.Common.System;

  using ReadinessCheck.Tools.Interface;

  #endregion

  public class SoftwareHandler : ISoftwareHandler
  {
    #region Public Methods and Operators

    public bool IsPatchInstalled(string patchCode, string productCode, string installProperty)
    {
      return SoftwareHandling.IsPatchInstalled(patchCode, productCode, installProperty);
    }

    public bool IsDotNetVersionInstalled(string version)
    {
      return SoftwareHandling.IsDotNetVersionInstalled(version);
    }

    /// <summary>
    /// This overload takes only a patch number, whereas the one above takes patch and product codes
    /// plus an install property.
    /// </summary>
    public bool IsPatchInstalled(string patchNumber)
    {

      return SoftwareHandling.IsPatchInstalled(patchNumber);
    }

    #endregion
  }
}
