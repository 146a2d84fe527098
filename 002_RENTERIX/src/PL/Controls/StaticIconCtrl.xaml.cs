/*
 * Draws an icon from a vector geometry. It exposes the fill brush, the geometry and the icon size
 * as dependency properties, so XAML can style or bind them per instance. Without settings the icon
 * is black, has no geometry and is 15 by 15.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENTERIX.PL.Controls
{
    /// <summary>
    /// Interaction logic for StaticIconCtrl.xaml
    /// </summary>
    public partial class StaticIconCtrl : UserControl
    {
        #region Props
        /// <summary>
        /// Brushes.Black is a frozen shared brush, so it can serve as the default for every
        /// instance.
        /// </summary>
        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register(
            "FillColor", typeof(Brush),
            typeof(StaticIconCtrl),
            new PropertyMetadata(Brushes.Black));

        public Brush FillColor
        {
            get { return ((Brush)(GetValue(FillColorProperty))); }
            set { SetValue(FillColorProperty, value); }
        }

        public static readonly DependencyProperty ImageDataProperty = DependencyProperty.Register(
            "ImageData",
            typeof(Geometry),
            typeof(StaticIconCtrl),
            new PropertyMetadata(null));

        public Geometry ImageData
        {
            get { return ((Geometry)(GetValue(ImageDataProperty))); }
            set { SetValue(ImageDataProperty, value); }
        }

        /// <summary>
        /// The default is written as 15.0 because WPF requires the metadata default to match the
        /// registered double type. An int literal would make registration throw.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(
            "ImageWidth",
            typeof(double),
            typeof(StaticIconCtrl),
            new PropertyMetadata(15.0));
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
            "ImageHeight",
            typeof(double),
            typeof(StaticIconCtrl),
            new PropertyMetadata(15.0));

        public double ImageHeight
        {
            get { return ((double)(GetValue(ImageHeightProperty))); }
            set { SetValue(ImageHeightProperty, value); }
        }

        #endregion

        public StaticIconCtrl()
        {
            this.InitializeComponent();
        }
    }
}
