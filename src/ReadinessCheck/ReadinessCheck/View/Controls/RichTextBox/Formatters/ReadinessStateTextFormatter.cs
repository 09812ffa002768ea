namespace ReadinessCheck.View.Controls.RichTextBox.Formatters
{
  #region

  using System;
  using System.Diagnostics;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Windows.Documents;
  using System.Windows.Navigation;

  #endregion

  public class ReadinessStateTextFormatter : ITextFormatter
  {
    #region Fields

    private readonly Regex hyperLinkRegularExpression
        = new Regex(@"(http:\/\/[^\s]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    #endregion

    #region Methods

    public string GetText(FlowDocument document)
    {
      return new TextRange(document.ContentStart, document.ContentEnd).Text;
    }

    public void SetText(FlowDocument document, string text)
    {
      try
      {
        document.Blocks.Clear();
        if (string.IsNullOrEmpty(text))
        {
          return;
        }

        // StringSplitOptions.None keeps empty lines, so "a", "", "b" on three lines give a
        // paragraph, an empty paragraph and a paragraph.
        foreach (string line in text.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList())
        {
          if (string.IsNullOrEmpty(line))
          {
            AddLineBreak(document);
          }
          else
          {
            this.AddParagraph(document, line);
          }
        }
      }
      catch
      {
        // Any failure, such as a UriFormatException from AddHyperlink, is rethrown as
        // NotSupportedException with no inner exception.
        throw new NotSupportedException();
      }
    }

    private void AddParagraph(FlowDocument document, string text)
    {
      var paragraph = new Paragraph();
      string[] splittedAtLinks = this.hyperLinkRegularExpression.Split(text);
      foreach (string part in splittedAtLinks)
      {
        // Split yields empty strings when a link starts or ends the line, and these are skipped.
        if (string.IsNullOrEmpty(part))
        {
          continue;
        }

        if (this.hyperLinkRegularExpression.IsMatch(part))
        {
          this.AddHyperlink(paragraph, part);
        }
        else
        {
          this.AddText(paragraph, part);
        }
      }

      document.Blocks.Add(paragraph);
    }

    private void AddText(Paragraph paragraph, string text)
    {
      string[] splittedAtUnderline = ReadinessStateTextMarkups.ReadinessStateTextMarkups.UnderlineRegEx.Split(text);
      foreach (string part in splittedAtUnderline)
      {
        if (string.IsNullOrEmpty(part))
        {
          continue;
        }

        // The matched part still contains its tags; AddUnderlineText strips them.
        if (ReadinessStateTextMarkups.ReadinessStateTextMarkups.UnderlineRegEx.IsMatch(part))
        {
          this.AddUnderlineText(paragraph, part);
        }
        else
        {
          paragraph.Inlines.Add(new Run(part));
        }
      }
    }

    private void AddUnderlineText(Paragraph paragraph, string text)
    {
      // Removes every opening and closing tag in the part, not just the outer pair.
      string withOutUnderline
          = text.Replace(ReadinessStateTextMarkups.ReadinessStateTextMarkups.Underline, string.Empty)
              .Replace(ReadinessStateTextMarkups.ReadinessStateTextMarkups.UnderlineEnd, string.Empty);
      paragraph.Inlines.Add(new Underline(new Run(withOutUnderline)));
    }

    private void AddHyperlink(Paragraph paragraph, string text)
    {
      var link = new Hyperlink(new Run(text));
      // The Uri constructor throws on a malformed link, which aborts the whole SetText call.
      link.NavigateUri = new Uri(text);
      link.RequestNavigate += this.HyperlinkNavigationHandler;
      paragraph.Inlines.Add(link);
    }

    private void AddLineBreak(FlowDocument document)
    {
      document.Blocks.Add(new Paragraph(new Run(string.Empty)));
    }

    private void HyperlinkNavigationHandler(object sender, RequestNavigateEventArgs e)
    {
      var hyperlink = sender as Hyperlink;

      if (hyperlink == null)
      {
        return;
      }

      // Hands the link text to Process.Start.
      Process.Start(hyperlink.NavigateUri.ToString());
    }

    #endregion
  }
}
