/*
 * Dialog for assigning an apartment number to areas. It opens at its 300 by 200 minimum size, and
 * resizing is switched off.
 */
using System.Windows;
using System.Windows.Controls;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика окна задания номера квартиры помещениям
    /// </summary>
    public partial class SetAreaApartamentNumberWindow : BaseDialogWindow
    {
        public SetAreaApartamentNumberWindow()
        {
            MinWidth = 300;
            MinHeight = 200;

            Width = MinWidth;
            Height = MinHeight;

            ResizeMode = ResizeMode.NoResize;

            InitializeComponent();
        }
    }
}
