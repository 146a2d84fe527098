using System.Windows.Controls;

namespace JALVORO.PL.Views;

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
