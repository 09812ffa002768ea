/*
 * Reads and writes the whole content of a FlowDocument as XAML text, encoded as UTF-8 in both
 * directions, mirroring RtfFormatter.
 */
namespace ReadinessCheck.View.Controls.RichTextBox.Formatters
{
  #region

  using System.IO;
  using System.Text;
  using System.Windows;
  using System.Windows.Documents;

  #endregion

  public class XamlFormatter : ITextFormatter
  {
    #region Public Methods and Operators

    public string GetText(FlowDocument document)
    {
      var textRange = new TextRange(document.ContentStart, document.ContentEnd);
      using (var stream = new MemoryStream())
      {
        textRange.Save(stream, DataFormats.Xaml);
        // The saved XAML is UTF-8 encoded, so it is decoded as UTF-8.
        return Encoding.UTF8.GetString(stream.ToArray());
      }
    }

    public void SetText(FlowDocument document, string text)
    {
      try
      {
        // Null or empty text only clears the blocks; otherwise, the load replaces everything
        // between ContentStart and ContentEnd.
        if (string.IsNullOrEmpty(text))
        {
          document.Blocks.Clear();
        }
        else
        {
          var textRange = new TextRange(document.ContentStart, document.ContentEnd);
          // Input is encoded as UTF-8 before loading.
          using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
          {
            textRange.Load(stream, DataFormats.Xaml);
          }
        }
      }
      catch
      {
        // Any failure, including malformed XAML, is rethrown as InvalidDataException, and the
        // original exception is not attached.
        throw new InvalidDataException("Data provided is not in the correct Xaml format.");
      }
    }

    #endregion
  }
}
