using System.Windows.Controls;

namespace RENTERIX.PL.Views;

/// <summary>
/// Interaction logic for CalculateReportSelectionView.xaml
/// </summary>
public partial class CalculateReportSelectionView : BaseDialogView
{
    public CalculateReportSelectionView()
    {
        InitializeComponent();
    }
}
