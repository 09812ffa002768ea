/*
 * Defines the opening and closing underline tags, and a regex whose capture group lets Split keep
 * each tagged span as a separate part.
 */
namespace ReadinessCheck.View.Controls.RichTextBox.Formatters.ReadinessStateTextMarkups
{
  #region

  using System.Text.RegularExpressions;

  #endregion

  public static class ReadinessStateTextMarkups
  {
    #region Constants

    public const string Underline = @"<u>";

    public const string UnderlineEnd = @"</u>";

    #endregion

    #region Static Fields

    public static Regex UnderlineRegEx = new Regex(@"(<u>.*</u>)");

    #endregion
  }
}
