/*
 * WPF code-behind for a BaseView-derived description view; its constructor only loads the layout
 * declared in XAML.
 */
using System.Windows;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для MainDescriptionView.xaml
    /// </summary>
    public partial class MainDescriptionView : BaseView
    {
        public MainDescriptionView()
        {
            InitializeComponent();
        }
    }
}
