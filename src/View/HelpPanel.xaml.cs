/*
 * A user control whose code exposes two brush dependency properties that markup can set, style or
 * bind.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ImmerseLib.View {
  public partial class HelpPanel : UserControl {
    /// <summary>
    /// The gray default brush lives in the metadata, so every panel shares it until that panel is
    /// given its own brush.
    /// </summary>
    public static readonly DependencyProperty InputLabelBrushProperty =
      DependencyProperty.Register("InputLabelBrush", typeof(Brush), typeof(HelpPanel),
      new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(128, 128, 128))));
    public Brush InputLabelBrush {
      get { return (Brush)GetValue(InputLabelBrushProperty); }
      set { SetValue(InputLabelBrushProperty, value); }
    }

    /// <summary>
    /// Defaults to black; bindings and styles go through the dependency property system directly,
    /// not through this wrapper.
    /// </summary>
    public static readonly DependencyProperty TextBackgroundBrushProperty =
      DependencyProperty.Register("TextBackgroundBrush", typeof(Brush), typeof(HelpPanel),
      new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 0, 0))));
    public Brush TextBackgroundBrush {
      get { return (Brush)GetValue(TextBackgroundBrushProperty); }
      set { SetValue(TextBackgroundBrushProperty, value); }
    }



    /// <summary>
    /// InitializeComponent loads the XAML half of this partial class.
    /// </summary>
    public HelpPanel() {
      InitializeComponent();
    }
  }
}
