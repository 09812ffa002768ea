/*
 * Builds a Product from an upgrade code and copies its Installed flag, name and version string
 * into ProductInformation.
 */
namespace ReadinessCheck.Tools.ProductHandler
{
  #region using

  using Installer.Common.Objects;

  using ReadinessCheck.Tools.Interface;
  #endregion

  public class ProductHandler : IProductHandler
  {
    #region Public Methods and Operators

    public ProductInformation GetProductInformationFor(string upgradeCode)
    {
      var product = new Product(upgradeCode);
      return new ProductInformation
      {
        IsInstalled = product.Installed,
        ProductName = product.Properties.ProductName,
        VersionString = product.Properties.VersionString
      };
    }
    #endregion
  }

  /// <summary>
  /// A plain settable holder for the copied values; changing it does not affect the Product it came
  /// from.
  /// </summary>
  public class ProductInformation
  {
    public bool IsInstalled { get; set; }

    public string VersionString { get; set; }

    public string ProductName { get; set; }
  }
}
