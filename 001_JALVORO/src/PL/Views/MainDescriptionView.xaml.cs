using System.Windows;
using JALVORO.PL.ViewModels;

namespace JALVORO.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для MainDescriptionView.xaml
    /// </summary>
    public partial class MainDescriptionView : BaseView
    {
        public MainDescriptionView()
        {
            // Builds the description view from its XAML.
            InitializeComponent();
        }
    }
}
