namespace ReadinessCheck.View.Controls.ProgressSpinner
{
  #region

  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Animation;
  using System.Windows.Shapes;

  #endregion

  /// <summary>
  /// What the XAML build makes of ProgressSpinner.xaml, which is not compiled here: the same
  /// tree, built in code.
  /// </summary>
  public partial class ProgressSpinner
  {
    #region Fields

    /// <summary>
    /// Canvas.Left, Canvas.Top and Opacity of the twelve dots, clockwise from the right.
    /// </summary>
    private static readonly double[,] Dots =
    {
      { 39, 21, 1.0 }, { 36.6, 30, 0.92 }, { 30, 36.6, 0.84 }, { 21, 39, 0.76 },
      { 12, 36.6, 0.68 }, { 5.4, 30, 0.60 }, { 3, 21, 0.52 }, { 5.4, 12, 0.44 },
      { 12, 5.4, 0.36 }, { 21, 3, 0.28 }, { 30, 5.4, 0.20 }, { 36.6, 12, 0.12 }
    };

    private bool _contentLoaded;

    #endregion

    #region Public Methods and Operators

    public void InitializeComponent()
    {
      if (_contentLoaded)
      {
        return;
      }

      _contentLoaded = true;
      NameScope.SetNameScope(this, new NameScope());

      // The "spinner" storyboard turns the canvas once every 1.2 seconds, for ever.
      var animation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1.2)));
      Storyboard.SetTargetName(animation, "spinnerCanvas");
      Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)", UIElement.RenderTransformProperty, RotateTransform.AngleProperty));
      var storyboard = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
      storyboard.Children.Add(animation);
      this.Resources.Add("spinner", storyboard);

      var loadedTrigger = new EventTrigger(FrameworkElement.LoadedEvent);
      loadedTrigger.Actions.Add(new BeginStoryboard { Storyboard = storyboard });
      this.Triggers.Add(loadedTrigger);

      var spinnerCanvas = new Canvas
      {
        Width = 50,
        Height = 50,
        RenderTransformOrigin = new Point(0.5, 0.5),
        RenderTransform = new RotateTransform(0)
      };
      this.RegisterName("spinnerCanvas", spinnerCanvas);
      for (int i = 0; i < Dots.GetLength(0); i++)
      {
        var ellipse = new Ellipse { Width = 8, Height = 8, Fill = Brushes.SteelBlue, Opacity = Dots[i, 2] };
        Canvas.SetLeft(ellipse, Dots[i, 0]);
        Canvas.SetTop(ellipse, Dots[i, 1]);
        spinnerCanvas.Children.Add(ellipse);
      }

      this.Content = spinnerCanvas;
    }

    #endregion
  }
}
