namespace ReadinessCheck.View.Controls.RichTextBox.Formatters
{
  #region

  using System.Windows.Documents;

  #endregion

  /// <summary>
  /// Reads and writes the text of a document in one format.
  /// </summary>
  public interface ITextFormatter
  {
    string GetText(FlowDocument document);

    void SetText(FlowDocument document, string text);
  }
}
