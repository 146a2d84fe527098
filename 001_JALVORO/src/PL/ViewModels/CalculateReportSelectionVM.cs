// NuGet
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENTERIX.PL.Views;

namespace RENTERIX.PL.ViewModels
{
    /// <summary>
    /// Holds the choice of which Revit elements a calculation covers: selected, visible or all
    /// document elements. SelectionType and the three IsChecked flags are kept in step.
    /// </summary>
    public class CalculateReportSelectionVM : BaseDialogVM
    {
        public RelayCommand SelectedElementsCmd { get; private set; }
        public RelayCommand VisibleElementsCmd { get; private set; }
        public RelayCommand AllProgectElementsCmd { get; private set; }

        /// <summary>
        /// Exactly one of these three flags is meant to be true, matching _SelectionType. All three
        /// start false, even though the rule defaults to VisibleMembers.
        /// </summary>
        private bool isCheckedSelectedElement = false;
        private bool isCheckedVisibleElements = false;
        private bool isCheckedAllProgectElements = false;

        public TCADCATCOM.Utils.GetRvtElementsRule SelectionType
        {
            get => _SelectionType;
            set
            {
                // Syncs the flags before storing the rule. The flags are written to their fields,
                // so no change notification is raised for the IsChecked properties.
                ResetSelectionType(value);
                _SelectionType = value;
            }
        }

        private void ResetSelectionType(TCADCATCOM.Utils.GetRvtElementsRule newValue)
        {
            // Each known rule sets only its own flag. A rule not listed here leaves the flags as
            // they were.
            if (newValue.Equals(TCADCATCOM.Utils.GetRvtElementsRule.SelectedOnly))
            {
                isCheckedSelectedElement = true;
                isCheckedVisibleElements = false;
                isCheckedAllProgectElements = false;
            } 
            else if (newValue.Equals(TCADCATCOM.Utils.GetRvtElementsRule.VisibleMembers))
            {
                isCheckedSelectedElement = false;
                isCheckedVisibleElements = true;
                isCheckedAllProgectElements = false;
            }
            else if (newValue.Equals(TCADCATCOM.Utils.GetRvtElementsRule.AllDocElements))
            {
                isCheckedSelectedElement = false;
                isCheckedVisibleElements = false;
                isCheckedAllProgectElements = true;
            }
        }

        public bool IsCheckedSelectedElement
        {
            get { return isCheckedSelectedElement; }
            set { 
                SetProperty(ref isCheckedSelectedElement, value); 
                OnPropertyChanged(nameof(IsCheckedSelectedElement));
            }
        }
        public bool IsCheckedVisibleElements
        {
            get { return isCheckedVisibleElements; }
            set
            {
                SetProperty(ref isCheckedVisibleElements, value);
                OnPropertyChanged(nameof(IsCheckedVisibleElements));
            }
        }
        public bool IsCheckedAllProgectElements { 
            get { return isCheckedAllProgectElements; }
            set
            {
                SetProperty(ref isCheckedAllProgectElements, value);
                OnPropertyChanged(nameof(IsCheckedAllProgectElements));
            }     
        }

        /// <summary>
        /// Rule used when neither SelectionType nor a command sets one.
        /// </summary>
        private TCADCATCOM.Utils.GetRvtElementsRule _SelectionType = TCADCATCOM.Utils.GetRvtElementsRule.VisibleMembers; //Defult

        public CalculateReportSelectionVM():base() 
        {
            InitializeCommand();
        }
        private void InitializeCommand()
        {
            SelectedElementsCmd = new RelayCommand(OnSelectedElements, CanSelectedElements);
            VisibleElementsCmd = new RelayCommand(OnVisibleElements, CanVisibleElements);
            AllProgectElementsCmd = new RelayCommand(OnAllProgectElements, CanAllProgectElements);
        }

        private void OnSelectedElements() { SelectedElementsCommand(); }
        private bool CanSelectedElements() { return CanSelectedElementsCommand(); }
        private void OnVisibleElements() { VisibleElementsCommand(); }
        private bool CanVisibleElements() { return CanVisibleElementsCommand(); }
        private void OnAllProgectElements() { AllProgectElementsCommand(); }
        private bool CanAllProgectElements() { return CanAllProgectElementsCommand(); }

        /// <summary>
        /// Each command sets its flag alone and the matching rule together, so a later read of
        /// SelectionType reflects the last command. Fields are written directly, so bound radio
        /// buttons are not notified.
        /// </summary>
        private void SelectedElementsCommand()
        {
            isCheckedSelectedElement = true;
            isCheckedVisibleElements = false;
            isCheckedAllProgectElements = false;
            _SelectionType = TCADCATCOM.Utils.GetRvtElementsRule.SelectedOnly;
        }
        private bool CanSelectedElementsCommand() { return true; }

        private void VisibleElementsCommand()
        {
            isCheckedSelectedElement = false;
            isCheckedVisibleElements = true;
            isCheckedAllProgectElements = false;
            _SelectionType = TCADCATCOM.Utils.GetRvtElementsRule.VisibleMembers;
        }
        private bool CanVisibleElementsCommand() { return true; }

        private void AllProgectElementsCommand()
        {
            isCheckedSelectedElement = false;
            isCheckedVisibleElements = false;
            isCheckedAllProgectElements = true;
            _SelectionType = TCADCATCOM.Utils.GetRvtElementsRule.AllDocElements;
        }
        private bool CanAllProgectElementsCommand() { return true; }
    }
}
