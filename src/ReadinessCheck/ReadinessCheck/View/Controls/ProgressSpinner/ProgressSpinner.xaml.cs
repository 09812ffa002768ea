/*
 * Code-behind for a spinner user control. It looks up its "spinner" Storyboard resource once,
 * after InitializeComponent, and stops that storyboard whenever the control stops being visible.
 */
namespace ReadinessCheck.View.Controls.ProgressSpinner
{
  #region

  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media.Animation;

  #endregion

  /// <summary>
  /// Interaktionslogik für ProgressSpinner.xaml
  /// </summary>
  public partial class ProgressSpinner : UserControl
  {
    #region Fields

    private readonly Storyboard storyBoard;

    #endregion

    #region Constructors and Destructors

    public ProgressSpinner()
    {
      this.InitializeComponent();
      this.storyBoard = this.FindResource("spinner") as Storyboard;
      this.IsVisibleChanged += this.ChangeAnimationActivityByVisibility;
    }

    #endregion

    #region Methods

    private void ChangeAnimationActivityByVisibility(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (!(sender is UserControl))
      {
        return;
      }

      // IsVisible also turns false when an ancestor is hidden, so hiding the containing panel or
      // window stops the animation too; becoming visible again does nothing here.
      if (!this.IsVisible)
      {
        this.storyBoard.Stop();
      }
    }

    #endregion
  }
}
