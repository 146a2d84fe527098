/*
 * Holds the dialog's choice of which Revit elements to calculate: the selected ones, those visible
 * in the view, or the whole project. The choice is stored in _eSelectionType and three mutually
 * exclusive flags. The SelectionType setter and the three commands each set all four together by
 * writing the fields directly, so none of these paths raises PropertyChanged. Visible elements is
 * the default.
 */
using CommunityToolkit.Mvvm.Input;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;

namespace RENTERIX.PL.ViewModels;

public class CalculateReportSelectionVM : BaseDialogVM
{
    private GetRvtElementsRule _eSelectionType = GetRvtElementsRule.VisEls;
    /// <summary>
    /// The setter delegates to IsCheckedToSelectionType and does not use SetProperty, so assigning
    /// it notifies no binding.
    /// </summary>
    public GetRvtElementsRule SelectionType
    {
        get { return _eSelectionType; }
        set
        {
            IsCheckedToSelectionType(value);
        }
    }

    /// <summary>
    /// Each known rule sets exactly one flag. A value matching none of the three leaves the flags
    /// unchanged but is still stored as the selection type. For example, SelEls followed by an
    /// unknown value keeps IsCheckedSelectedElement true.
    /// </summary>
    private void IsCheckedToSelectionType(GetRvtElementsRule eValue)
    {
        if (eValue.Equals(GetRvtElementsRule.SelEls))
        {
            _isCheckedSelectedElement = true;
            _isCheckedVisibleElements = false;
            _isCheckedAllProgectElements = false;
        }
        else if (eValue.Equals(GetRvtElementsRule.VisEls))
        {
            _isCheckedSelectedElement = false;
            _isCheckedVisibleElements = true;
            _isCheckedAllProgectElements = false;
        }
        else if(eValue.Equals(GetRvtElementsRule.AllRvt))
        {
            _isCheckedSelectedElement = false;
            _isCheckedVisibleElements = false;
            _isCheckedAllProgectElements = true;
        }
        _eSelectionType = eValue;
    }
    /// <summary>
    /// Setting a flag through its property changes only that flag. _eSelectionType and the other
    /// two flags stay as they were, so the selection type changes only through the commands or
    /// SelectionType.
    /// </summary>
    public bool IsCheckedSelectedElement
    {
        get { return _isCheckedSelectedElement; }
        set { SetProperty(ref _isCheckedSelectedElement, value); OnPropertyChanged(nameof(IsCheckedSelectedElement)); }
    }
    private bool _isCheckedSelectedElement = false;

    public bool IsCheckedVisibleElements
    {
        get { return _isCheckedVisibleElements; }
        set { SetProperty(ref _isCheckedVisibleElements, value); OnPropertyChanged(nameof(IsCheckedVisibleElements)); }
    }
    /// <summary>
    /// Starts true to match the VisEls default of _eSelectionType.
    /// </summary>
    private bool _isCheckedVisibleElements = true;

    public bool IsCheckedAllProgectElements
    {
        get { return _isCheckedAllProgectElements; }
        set { SetProperty(ref _isCheckedAllProgectElements, value); OnPropertyChanged(nameof(IsCheckedAllProgectElements)); }
    }
    private bool _isCheckedAllProgectElements = false;

    public RelayCommand? SelectedElementsCmd { get; private set; }
    public RelayCommand? VisibleElementsCmd { get; private set; }
    public RelayCommand? AllProgectElementsCmd { get; private set; }
    public CalculateReportSelectionVM()
    {
        InitCommands();
    }

    private void InitCommands()
    {
        SelectedElementsCmd = new RelayCommand(OnSelectedElementsExecuted, CanSelectedElementsExecute);
        VisibleElementsCmd = new RelayCommand(OnVisibleElementsExecuted, CanVisibleElementsExecute);
        AllProgectElementsCmd = new RelayCommand(OnAllProgectElementsExecuted, CanAllProgectElementsExecute);
    }

    /// <summary>
    /// Each command repeats the mapping in IsCheckedToSelectionType for its own rule.
    /// </summary>
    private void OnSelectedElementsExecuted()
    {
        _isCheckedSelectedElement = true;
        _isCheckedVisibleElements = false;
        _isCheckedAllProgectElements = false;
        _eSelectionType = GetRvtElementsRule.SelEls;
    }
    private bool CanSelectedElementsExecute() { return true; }

    private void OnVisibleElementsExecuted()
    {
        _isCheckedSelectedElement = false;
        _isCheckedVisibleElements = true;
        _isCheckedAllProgectElements = false;
        _eSelectionType = GetRvtElementsRule.VisEls;
    }
    private bool CanVisibleElementsExecute() { return true; }

    private void OnAllProgectElementsExecuted()
    {
        _isCheckedSelectedElement = false;
        _isCheckedVisibleElements = false;
        _isCheckedAllProgectElements = true;
        _eSelectionType = GetRvtElementsRule.AllRvt;
    }
    private bool CanAllProgectElementsExecute() { return true; }
}
