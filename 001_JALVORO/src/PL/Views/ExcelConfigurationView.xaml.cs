/*
 * WPF code-behind for an Excel configuration dialog derived from BaseDialogView; construction only
 * builds the elements declared in XAML.
 */
using System.Windows;

using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для ExcelConfigurationView.xaml
    /// </summary>
    public partial class ExcelConfigurationView : BaseDialogView
    {
        public ExcelConfigurationView()
        {
            InitializeComponent();
        }
    }
}
