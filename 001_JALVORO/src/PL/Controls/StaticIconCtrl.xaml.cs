/*
 * Holds an icon's fill brush, geometry, width and height as dependency properties, so each can be
 * set or bound from XAML, with defaults of a black fill, no geometry and a size of 15 by 15.
 */
using System.Windows;
using System.Windows.Media;

namespace RENTERIX.PL.Controls;

public partial class StaticIconCtrl
{
    public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register(StringTable.Get(20002), typeof(Brush), typeof(StaticIconCtrl), new PropertyMetadata(Brushes.Black));
    /// <summary>
    /// There is no default geometry, so ImageData stays null until a caller sets one.
    /// </summary>
    public static readonly DependencyProperty ImageDataProperty = DependencyProperty.Register(StringTable.Get(20024), typeof(Geometry), typeof(StaticIconCtrl), new PropertyMetadata(null));
    /// <summary>
    /// The defaults are written as 15.0 because WPF requires the metadata default to match the
    /// registered double type; an int literal would make registration throw.
    /// </summary>
    public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(StringTable.Get(20046), typeof(double), typeof(StaticIconCtrl), new PropertyMetadata(15.0));
    public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(StringTable.Get(20070), typeof(double), typeof(StaticIconCtrl), new PropertyMetadata(15.0));

    public Brush FillColor
    {
        get => (Brush)GetValue(FillColorProperty);
        set => SetValue(FillColorProperty, value);
    }

    public Geometry ImageData
    {
        get => (Geometry)GetValue(ImageDataProperty);
        set => SetValue(ImageDataProperty, value);
    }

    public double ImageWidth
    {
        get => (double)GetValue(ImageWidthProperty);
        set => SetValue(ImageWidthProperty, value);
    }

    public double ImageHeight
    {
        get => (double)GetValue(ImageHeightProperty);
        set => SetValue(ImageHeightProperty, value);
    }
    public StaticIconCtrl() => InitializeComponent();

}
