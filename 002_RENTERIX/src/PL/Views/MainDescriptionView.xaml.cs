namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для MainDescriptionView.xaml </summary>
    public partial class MainDescriptionView : BaseView
    {
        public MainDescriptionView()
        {
            InitializeComponent();
        }
    }
}
