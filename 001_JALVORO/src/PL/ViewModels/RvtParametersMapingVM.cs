/*
 * Backs a dialog where the user builds a calculation formula for a selected Revit element out of
 * rule items, each of which can reference one of the element's parameters. Each check rebuilds
 * three forms of the formula from RuleCalcListItemColl through RvtMapHelper: one for display, one
 * with values, and one for saving. It then evaluates the form with values, multiplies the result
 * by CatItem.Price and records a copy of the rule list for undo. Saving re-validates first, then
 * packs the saving form and the referenced parameters into a CatalogElement for the data provider
 * and returns to the catalog browser. FillFormulaFields reads RvtSelectedElmnt and CatItem, and
 * new rule items take their parameter choices from ParametersColl.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RENTERIX.DL;
using RENTERIX.PL.Models;
using TCADCATCOM.SL;
using TCADCATCOM.Utils;
using TCADCATCOM.PL.Models;
using TCADCATCOM.DL.Models.CalcSettings;

namespace RENTERIX.PL.ViewModels;

public class RvtParametersMapingVM : BaseDialogVM, IDataErrorInfo
{
    private ObservableCollection<ParameterM> _parametersColl = new ObservableCollection<ParameterM>();
    private RvtSelectedElmntM _rvtSelectedElmnt = new RvtSelectedElmntM();
    private string _evaluateRes = string.Empty;
    private string _evaluateResToolTip = string.Empty;
    private string _evaluateResPrice = string.Empty;
    private string _expressionFormula = string.Empty;
    private string _titleVal = "Карта расчета проекта";
    private StaticTypeItem _actionItem;
    private ObservableCollection<CalculationUnitM> _calculationUnitColl = new ObservableCollection<CalculationUnitM>();
    private TreeItemM _catItem = new TreeItemM();
    private ObservableCollection<RuleCalcListItem> _ruleCalcListItemColl = new ObservableCollection<RuleCalcListItem>();
    private Brush _expressionBorderColor = Brushes.Black;
    private List<string> _contentAssistSource = new List<string>();
    private List<char> _contentAssistTriggers= new List<char> { '[' };
    private double _evaluateResNum = 0.0;
    private double _evaluateResPriceNum = 0.0;
    private string _descriptionWatermark = "UnitsCatalog.UnitValue, UnitsCatalog.Id, Price";
    private string _expressionFormulaWithValues = string.Empty;
    private string _expressionFormulaForSaving= string.Empty;
    private bool _isExpandedRule = true;
    /// <summary>
    /// Undo history: each entry is a new list copied from the rule collection after a check. The
    /// entries hold the same item objects as the live collection, so they keep which items were
    /// present and in what order, not separate copies of each item's state.
    /// </summary>
    private  List<List<RuleCalcListItem>> _undoRevertedRuleCalcList = new();

    public RvtParametersMapingVM()
    {
        CommandsInit();
    }

    /// <summary>
    /// Current revit element properties
    /// </summary>
    public ObservableCollection<ParameterM> ParametersColl
    {
        get => _parametersColl; set
        {
            SetProperty(ref _parametersColl, value, nameof(ParametersColl));
            OnPropertyChanged(nameof(ParametersColl));
            // Autocomplete names are rebuilt only when the whole collection is replaced; adding to
            // or removing from the current collection leaves ContentAssistSource as it was.
            PopulateContentAssistSource();

        }
    }

    private void PopulateContentAssistSource()
    {
        // Clears and refills the existing list in place, so the list instance handed out by
        // ContentAssistSource stays the same object.
        ContentAssistSource.Clear();
        ParametersColl.ToList().ForEach(p => ContentAssistSource.Add(p.ParameterName));
    }

    /// <summary>
    /// Selected revit element colected parameters and members
    /// </summary>
    public RvtSelectedElmntM RvtSelectedElmnt { get => _rvtSelectedElmnt; set
        {
            SetProperty(ref _rvtSelectedElmnt,value,nameof(RvtSelectedElmnt));
            OnPropertyChanged(nameof(RvtSelectedElmnt));
        }
    }

    /// <summary>
    /// Evaluated expression calculation
    /// </summary>
    public string EvaluateRes
    {
        get => _evaluateRes; set
        {
            SetProperty(ref _evaluateRes, value, nameof(EvaluateRes));
            OnPropertyChanged(nameof(EvaluateRes));
        }
    }
    /// <summary>
    /// IDataErrorInfo hook used by WPF binding validation: only EvaluateRes whose text is exactly
    /// "0" reports an error (the text "0"); every other property or value returns null, meaning no
    /// error.
    /// </summary>
    public string this[string columnName] {
        get {
            if (columnName == nameof(EvaluateRes) && _evaluateRes.Equals("0"))
            {
                return "0";
            }
            return null;
        }
    }
    public string Error => string.Empty;

    /// <summary>
    /// Raw result of the last evaluation; it is 0.0 after a failed evaluation or after ClearFields.
    /// </summary>
    public double EvaluateResNum
    {
        get => _evaluateResNum; set
        {
            SetProperty(ref _evaluateResNum, value, nameof(EvaluateResNum));
            OnPropertyChanged(nameof(EvaluateResNum));
        }
    }

    /// <summary>
    /// Evaluated expression calculation tool tip
    /// </summary>
    public string EvaluateResToolTip
    {
        get => _evaluateResToolTip; 
        set
        {
            SetProperty(ref _evaluateResToolTip, value, nameof(EvaluateResToolTip));
            OnPropertyChanged(nameof(EvaluateResToolTip));
        }
    }

    /// <summary>
    /// Evaluated expression calculation value_price
    /// </summary>
    public string EvaluateResPrice
    {
        get => _evaluateResPrice;
        set
        {
            SetProperty(ref _evaluateResPrice, value, nameof(EvaluateResPrice));
            OnPropertyChanged(nameof(EvaluateResPrice));
        }
    }
    /// <summary>
    /// EvaluateResNum multiplied by CatItem.Price, for example 2.5 × 4 = 10.
    /// </summary>
    public double EvaluateResPriceNum
    {
        get => _evaluateResPriceNum; set
        {
            SetProperty(ref _evaluateResPriceNum, value, nameof(EvaluateResPriceNum));
            OnPropertyChanged(nameof(EvaluateResPriceNum));
        }
    }
    public string ExpressionFormula
    {
        get => _expressionFormula; set
        {
            SetProperty(ref _expressionFormula, value, nameof(ExpressionFormula));
            OnPropertyChanged(nameof(ExpressionFormula));
        }
    }

    public string TitleVal
    {
        get => _titleVal; set
        {
            SetProperty(ref _titleVal, value, nameof(TitleVal));
            OnPropertyChanged(nameof(TitleVal));
        }
    }

    public StaticTypeItem ActionItem
    {
        get => _actionItem; set
        {
            SetProperty(ref _actionItem, value, nameof(ActionItem));
            OnPropertyChanged(nameof(ActionItem));
        }
    }

    public ObservableCollection<CalculationUnitM> CalculationUnitColl
    {
        get => _calculationUnitColl; set
        {
            SetProperty(ref _calculationUnitColl, value, nameof(CalculationUnitColl));
            OnPropertyChanged(nameof(CalculationUnitColl));

        }
    }

    public TreeItemM CatItem
    {
        get => _catItem; set
        {
            SetProperty(ref _catItem, value, nameof(CatItem));
            OnPropertyChanged(nameof(CatItem));

        }
    }

    public ObservableCollection<RuleCalcListItem> RuleCalcListItemColl
    {
        get => _ruleCalcListItemColl; set
        {
            SetProperty(ref _ruleCalcListItemColl, value, nameof(RuleCalcListItemColl));
            OnPropertyChanged(nameof(RuleCalcListItemColl));
        }
    }
    /// <summary>
    /// Brush color of caculation formula winget
    /// </summary>
    public Brush ExpressionBorderColor
    {
        get => _expressionBorderColor; set
        {
            SetProperty(ref _expressionBorderColor, value, nameof(ExpressionBorderColor));
            OnPropertyChanged(nameof(ExpressionBorderColor));
        }
    }
    /// <summary>
    /// autocomplete variables
    /// </summary>
    public List<string> ContentAssistSource
    {
        get => _contentAssistSource; set
        {
            SetProperty(ref _contentAssistSource, value, nameof(ContentAssistSource));
            OnPropertyChanged(nameof(ContentAssistSource));
        }
    }
    public List<char> ContentAssistTriggers
    {
        get => _contentAssistTriggers; set
        {
            SetProperty(ref _contentAssistTriggers, value, nameof(ContentAssistTriggers));
            OnPropertyChanged(nameof(ContentAssistTriggers));
        }
    }
    public string DescriptionWatermark
    {
        get => _descriptionWatermark; set
        {
            SetProperty(ref _descriptionWatermark, value, nameof(DescriptionWatermark));
            OnPropertyChanged(nameof(DescriptionWatermark));
        }
    }
    public string ExpressionFormulaWithValues
    {
        get => _expressionFormulaWithValues;
        set
        {
            SetProperty(ref _expressionFormulaWithValues, value, nameof(ExpressionFormulaWithValues));
            OnPropertyChanged(nameof(ExpressionFormulaWithValues));
        }
    }
    /// <summary>
    /// Only built-ins
    /// </summary>
    public string ExpressionFormulaForSaving
    {
        // This setter raises no change notification, unlike the other properties; CheckValidation
        // and the check command write it as a side effect of building the formula.
        get => _expressionFormulaForSaving; 
        set=> _expressionFormulaForSaving=value;
    }
    public bool IsExpandedRule
    {
        get => _isExpandedRule;
        set
        {
            SetProperty(ref _isExpandedRule, value, nameof(IsExpandedRule));
            OnPropertyChanged(nameof(IsExpandedRule));
        }
    }
    /// <summary>
    /// Each command is assigned in CommandsInit, which the constructor calls; the null!
    /// initializers only cover the time before that.
    /// </summary>
    public RelayCommand CloseRvtPrmCmd { get; private set; } = null!;
    public RelayCommand SavePrmsMapCmd { get; private set; } = null!;
    public RelayCommand AddNewRulePartCmd { get; private set; } = null!;
    public RelayCommand<object?> DeleteRulePartCmd { get; private set; } = null!;
    public RelayCommand<object?> CheckValidationCmd { get; private set; } = null!;
    public RelayCommand<object?> UndoCmd { get; private set; } = null!;
    private void CommandsInit()
    {
        CloseRvtPrmCmd = new RelayCommand(OnCloseRvtPrmCmdExecute, CanCloseRvtPrmCmdExecute);
        SavePrmsMapCmd = new RelayCommand(OnSavePrmsMapCmdExecute, CanSavePrmsMapCmdExecute);
        AddNewRulePartCmd = new RelayCommand(OnAddNewRulePartCmdExecute, CanAddNewRulePartCmdExecute);
        DeleteRulePartCmd = new RelayCommand<object?>(OnDeleteRulePartCmdExecute, CanDeleteRulePartCmdExecute);
        CheckValidationCmd = new RelayCommand<object?>(OnCheckValidationCmdCmdExecute, CanCheckValidationCmdCmdExecute);
        UndoCmd= new RelayCommand<object?>(OnUndoCmdExecute, CanUndoCmdExecute);

    }

    private bool CanCloseRvtPrmCmdExecute()
    {
        return true;
    }
    /// <summary>
    /// Leaves without saving: resolves the shared MainVM from the host's services and runs its
    /// catalog-browser command with a null argument.
    /// </summary>
    private void OnCloseRvtPrmCmdExecute()
    {
        MainVM mvm = HostApp.IHstApp.GetService<MainVM>();
        mvm.ShowCatBrowserCmd.Execute(null);
    }

    private bool CanSavePrmsMapCmdExecute()
    {
        return true;
    }

    private void OnSavePrmsMapCmdExecute()
    {
        IRvtDlgSrv dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
        IDataProvider dataProvider = HostApp.IHstApp.GetService<IDataProvider>();
        MainVM mvm = HostApp.IHstApp.GetService<MainVM>();
        // CheckValidation also refreshes ExpressionFormulaForSaving, so the element built below
        // uses the formula from the current rule list even if no check ran after the last edit.
        if (!CheckValidation())
        {
            dlgSrv.Warning("Карта расчета проекта не валидна");
            return;
        }
        // Ties the active catalog and the chosen catalog item to the saving form of the formula.
        CatalogElement catalogElement = new CatalogElement(mvm.ActiveCatalogInfo.Uid, CatItem.ItemId, ExpressionFormulaForSaving);
        List<ParameterM> parameterMs = GetRvtParameterMList();
        // Only items whose parameter has a name and whose parameter box is visible contribute; a
        // parameter used by two such items is added twice.
        foreach (ParameterM p in parameterMs) {
            // The third argument is always empty here.
            Parameter parameter = new Parameter(p.GetBuiltInParameterName(), p.IsBuiltInParameter, string.Empty);
            catalogElement.Parameters.Add(parameter);
        }
        //save new calcul
        dataProvider.UpdateRvtElmntColl(RvtSelectedElmnt.RvtCmdType,catalogElement, RvtSelectedElmnt.Inst_UId);
        mvm.ShowCatBrowserCmd.Execute(null);

    }

    /// <summary>
    /// Evaluates the form with values after SetScale(20) and returns false if evaluation throws.
    /// The result is discarded, so no display field or undo entry changes here; only
    /// ExpressionFormulaForSaving is overwritten.
    /// </summary>
    private bool CheckValidation() {
        ExpressionFormulaForSaving= RvtMapHelper.BuildForOutputMathExpression(RuleCalcListItemColl.ToList());
        MathEval.Expression expression = new MathEval.Expression(RvtMapHelper.BuildForCalculationMathExpression(RuleCalcListItemColl.ToList()));
        expression.SetScale(20);
        try
        {
            double val = expression.Eval<double>();

        }
        catch (Exception ex)
        {
            return false;
        }
        return true;
    }

    private bool CanAddNewRulePartCmdExecute()
    {
        return true;
    }
    private void OnAddNewRulePartCmdExecute()
    {
        // Adding an item runs no check, so results and undo history stay as they were until the
        // next check.
        RuleCalcListItemColl.Add(BuildEmptyRuleListItem());
    }

    private bool CanDeleteRulePartCmdExecute(object? obj)
    {
        return true;
    }
    /// <summary>
    /// After removal, a check runs with a null argument, so the shortened list is evaluated and
    /// also pushed as a new undo entry.
    /// </summary>
    private void OnDeleteRulePartCmdExecute(object? obj)
    {
        RuleCalcListItem ruleCalcListItem= obj as RuleCalcListItem;
        RuleCalcListItemColl.Remove(ruleCalcListItem);
        OnCheckValidationCmdCmdExecute(null);
    }

    private bool CanCheckValidationCmdCmdExecute(object? obj)
    {
        return true;
    }
    /// <summary>
    /// Any string argument skips the snapshot (undo passes "Undo"); null or any non-string argument
    /// pushes one.
    /// </summary>
    private void OnCheckValidationCmdCmdExecute(object? obj)
    {
        this.ExpressionFormula = RvtMapHelper.BuildForShowMathExpression(RuleCalcListItemColl.ToList()); 
        ExpressionFormulaWithValues = RvtMapHelper.BuildForCalculationMathExpression(RuleCalcListItemColl.ToList());
        ExpressionFormulaForSaving = RvtMapHelper.BuildForOutputMathExpression(RuleCalcListItemColl.ToList());
        try
        {
            if (obj is not string)
            {
                // The push sits inside the try before evaluation, so a list whose formula fails to
                // evaluate is still recorded.
                _undoRevertedRuleCalcList.Add(RuleCalcListItemColl.ToList());
            }
            EvaluateResNum = RvtMapHelper.CalculateMathExpression(ExpressionFormulaWithValues);
            // "F5" fixes five decimals, e.g. 2.5 shows as 2.50000 using the current culture's
            // separator; the tooltip keeps the default full-precision text.
            EvaluateRes = EvaluateResNum.ToString("F5");
            EvaluateResToolTip = EvaluateResNum.ToString();
            EvaluateResPriceNum = EvaluateResNum * CatItem.Price;
            EvaluateResPrice = EvaluateResPriceNum.ToString("F5");
        }
        catch (Exception ex)
        {
            // On any failure both numbers drop to 0.0, both result texts go empty, and the tooltip
            // carries the exception message.
            EvaluateResNum = 0.0;
            EvaluateRes = string.Empty;
            EvaluateResToolTip = ex.Message;
            EvaluateResPriceNum = 0.0;
            EvaluateResPrice = string.Empty;
        }
    }

    /// <summary>
    /// Resets results, formulas and the watermark, empties the rule list and drops the undo
    /// history; TitleVal, ParametersColl, RvtSelectedElmnt and CatItem keep their values.
    /// </summary>
    public void ClearFields() {
        this.ExpressionFormula=string.Empty;
        EvaluateRes = string.Empty;
        EvaluateResNum = 0.0;
        EvaluateResToolTip = string.Empty;
        EvaluateResPriceNum = 0.0;
        EvaluateResPrice = string.Empty;
        ExpressionFormulaWithValues = string.Empty;
        ExpressionFormulaForSaving = string.Empty;
        DescriptionWatermark = string.Empty;
        IsExpandedRule = true;
        
        RuleCalcListItemColl.Clear();
        _undoRevertedRuleCalcList.Clear();
    }

    /// <summary>
    /// Sets the title and watermark, then runs the check command only if the formula evaluates.
    /// That run takes the first undo snapshot, and undo needs two; with an invalid formula nothing
    /// is recorded and the result fields keep what they held.
    /// </summary>
    public void FillFormulaFields()
    {
        OnFillFormulaFieldsFixed();
        bool isValid= CheckValidation();
        if (!isValid) {
            return;
        }

        CheckValidationCmd.Execute(null);
    }

    private void OnFillFormulaFieldsFixed()
    {
        // Joins category, family and type names with " : ".
        TitleVal = $"{RvtSelectedElmnt.CategoryName} : {RvtSelectedElmnt.FamilyName} : {RvtSelectedElmnt.TypeName}";
        DescriptionWatermark = $"{CatItem.ItemId} : {CatItem.UnitsCatalogM.UnitValue} : {CatItem.Price}";
    }

    private bool CanUndoCmdExecute(object? obj)
    {
        return true;
    }

    /// <summary>
    /// Drops the newest snapshot, which matches the current rules, and restores the one before it
    /// into a new collection, which raises a change for the whole list, then recalculates with a
    /// string argument so nothing is pushed. Fewer than two snapshots does nothing.
    /// </summary>
    private void OnUndoCmdExecute(object? obj)
    {
        if (_undoRevertedRuleCalcList.Count > 1)
        {
            _undoRevertedRuleCalcList.RemoveAt(_undoRevertedRuleCalcList.Count - 1);
            List<RuleCalcListItem> undoRevertedRuleCalcItemLast= _undoRevertedRuleCalcList.LastOrDefault();
            // Assigning through the setter hands bindings a whole new collection; its items are
            // the same objects the snapshot holds.
            RuleCalcListItemColl=new ObservableCollection<RuleCalcListItem>(undoRevertedRuleCalcItemLast);
            CheckValidationCmd.Execute("Undo");
        }
    }

    /// <summary>
    /// Builds the parameter list saved with the element, in rule order.
    /// </summary>
    private List<ParameterM> GetRvtParameterMList()
    {
        List<ParameterM> parameterMs = new List<ParameterM>();
        foreach (RuleCalcListItem ruleCalcListItem in RuleCalcListItemColl)
        {
            if (!string.IsNullOrEmpty(ruleCalcListItem.RvtParameter.ParameterName) && ruleCalcListItem.IsVisibleParamCmbBox)
            {
                parameterMs.Add(ruleCalcListItem.RvtParameter);
            }
        }
        return parameterMs;

    }
    /// <summary>
    /// Smallest item in calculation formula
    /// </summary>
    private RuleCalcListItem BuildEmptyRuleListItem() {
        // Gives the new item the current parameter collection for its choices and shows its delete
        // button.
        return new RuleCalcListItem(ParametersColl) { IsVisibleDltBtn = true };
    }
}
