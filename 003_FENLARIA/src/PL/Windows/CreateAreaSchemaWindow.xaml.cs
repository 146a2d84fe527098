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
            // Установить курсор в поле ввода схемы при загрузке окна.
            text.Focus();
        }
    }
}
