namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для CalculateReportSelectionView.xaml </summary>
    public partial class CalculateReportSelectionView : BaseDialogView
    {
        public CalculateReportSelectionView()
        {
            // Builds the report-selection dialog from its XAML.
            InitializeComponent();
        }
    }
}
