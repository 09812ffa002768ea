/*
 * Reads and writes the whole content of a FlowDocument as RTF text.
 */
namespace ReadinessCheck.View.Controls.RichTextBox.Formatters
{
  #region

  using System.IO;
  using System.Text;
  using System.Windows;
  using System.Windows.Documents;

  #endregion

  public class RtfFormatter : ITextFormatter
  {
    #region Public Methods and Operators

    public string GetText(FlowDocument document)
    {
      var textRange = new TextRange(document.ContentStart, document.ContentEnd);
      using (var stream = new MemoryStream())
      {
        textRange.Save(stream, DataFormats.Rtf);
        return Encoding.Default.GetString(stream.ToArray());
      }
    }

    public void SetText(FlowDocument document, string text)
    {
      try
      {
        // Null or empty text only clears the blocks; otherwise, loading into a range that spans
        // the whole document replaces its content.
        if (string.IsNullOrEmpty(text))
        {
          document.Blocks.Clear();
        }
        else
        {
          var textRange = new TextRange(document.ContentStart, document.ContentEnd);
          // ASCII encoding turns any character above 127 into '?' before the RTF parser sees it.
          using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(text)))
          {
            textRange.Load(stream, DataFormats.Rtf);
          }
        }
      }
      catch
      {
        // Every failure, including malformed RTF, surfaces as InvalidDataException without the
        // original exception.
        throw new InvalidDataException("Data provided is not in the correct RTF format.");
      }
    }

    #endregion
  }
}
