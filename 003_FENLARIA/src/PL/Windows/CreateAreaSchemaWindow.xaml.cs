using System.Windows;

namespace FENLARIA.PL.Windows
{
    public partial class CreateAreaSchemaWindow : BaseDialogWindow
    {
        public CreateAreaSchemaWindow()
        {
            MinWidth = 500;
            // Reset Width, because the base constructor sized it from its own minimum of 540.
            Width = MinWidth;
            MinHeight = 300;
            Height = MinHeight;
            InitializeComponent();
            // The caller sets the view model; it is told of the loading through its page command.
            Loaded += (_, _) => (DataContext as ViewModels.BasePageViewModel)?.PageLoadedCommand.Execute(this);
            // Установить курсор в поле ввода схемы при загрузке окна.
            text.Focus();
        }
    }
}
