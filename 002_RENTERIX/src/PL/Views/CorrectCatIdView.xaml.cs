/*
 * Code-behind that only builds the view's XAML content through InitializeComponent and adds no
 * logic of its own.
 */
using System.Windows.Controls;

namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для CorrectCatIdView.xaml </summary>
    public partial class CorrectCatIdView : BaseView
    {
        #region Constructors
        public CorrectCatIdView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
