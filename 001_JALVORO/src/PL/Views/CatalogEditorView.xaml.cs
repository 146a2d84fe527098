/*
 * WPF code-behind for a dialog view derived from BaseDialogView; its constructor only loads the
 * layout defined in XAML.
 */
using System.Windows;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для CatalogEditorView.xaml
    /// </summary>
    public partial class CatalogEditorView : BaseDialogView
    {
        public CatalogEditorView()
        {
            InitializeComponent();
        }
    }
}
