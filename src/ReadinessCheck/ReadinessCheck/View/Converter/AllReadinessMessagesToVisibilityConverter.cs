/*
 * Turns readiness results into a Visibility for WPF bindings: Visible when any entry carries an
 * info or error message, and Hidden otherwise. ConvertBack is not supported.
 */
namespace ReadinessCheck.View.Converter
{
  #region

  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Windows;
  using System.Windows.Data;

  using ReadinessCheck.Readiness;

  #endregion

  [ValueConversion(typeof(List<ReadinessStateAndMessage>), typeof(Visibility))]
  public class AllReadinessMessagesToVisibilityConverter : IValueConverter
  {
    #region Methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var readinessBase = value as ReadinessBase;
      // Accepts either a ReadinessBase, whose AllReadinessStatesAndMessages list is used, or the
      // list itself; any other value, including null, ends up Hidden.
      List<ReadinessStateAndMessage> readinessStateAndMessages = readinessBase == null
                                                                   ? value as List<ReadinessStateAndMessage>
                                                                   : readinessBase.AllReadinessStatesAndMessages;

      if (readinessStateAndMessages == null)
      {
        // Hidden rather than Collapsed, so the bound element keeps its layout space.
        return Visibility.Hidden;
      }

      var hasInfoMessage = readinessStateAndMessages.Any(arm => arm.InfoMessage.Any());
      var hasErrorMessage = readinessStateAndMessages.Any(arm => arm.ErrorMessage.Any());

      // For example, two entries with no messages plus one entry with a single error message give
      // Visible.
      return (hasInfoMessage || hasErrorMessage) ? Visibility.Visible : Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
