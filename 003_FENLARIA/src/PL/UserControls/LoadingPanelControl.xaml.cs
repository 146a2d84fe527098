namespace FENLARIA.PL.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="LoadingPanelControl.xaml"/>.
    /// </summary>
    public partial class LoadingPanelControl : UserControl
    {
        public LoadingPanelControl()
        {
            // Builds the visual tree from the XAML markup for this control.
            this.InitializeComponent();
        }
    }
}
