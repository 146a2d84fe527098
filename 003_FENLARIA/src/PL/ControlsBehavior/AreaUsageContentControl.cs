/*
 * A WPF content control carrying a StrokeThickness dependency property that defaults to 1 and is
 * read and written through GetValue/SetValue, so styles and bindings can set it.
 */
namespace FENLARIA.PL.ControlsBehavior
{
  public class AreaUsageContentControl : System.Windows.Controls.ContentControl
  {
    public static readonly System.Windows.DependencyProperty StrokeThicknessProperty;

    public double StrokeThickness
    {
      get { return (double) GetValue(StrokeThicknessProperty); }
      set { SetValue(StrokeThicknessProperty, value); }
    }

    static AreaUsageContentControl()
    {
      StrokeThicknessProperty = System.Windows.DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(AreaUsageContentControl),
        new System.Windows.PropertyMetadata(1d));
      // Makes WPF look up a theme style keyed to this type rather than reuse ContentControl's
      // default style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(AreaUsageContentControl), new System.Windows.FrameworkPropertyMetadata(typeof(AreaUsageContentControl)));
    }
  }
}
