namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для CatalogEditorView.xaml </summary>
    public partial class CatalogEditorView : BaseDialogView
    {
        public CatalogEditorView()
        {
            // Builds the catalog editor dialog from its XAML.
            InitializeComponent();
        }
    }
}
