/*
 * Holds the state behind the area split window. Fields marked ObservableProperty generate the
 * bindable properties and the On…Changed hooks that trigger preview refreshes. The defaults start
 * on the Y direction with an angle text of "0".
 */
#pragma warning disable

using System.Collections.Generic;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FENLARIA.DL.RevitAccess;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.SL;

namespace FENLARIA.PL.ViewModels;

public partial class AreaIslandSplitViewModel : BasePageViewModel
{
    [ObservableProperty]
    private bool isDirectionY=true;

    [ObservableProperty]
    private bool isDirectionX;

    [ObservableProperty]
    private string angleText = "0";

    [ObservableProperty]
    private string previewStatus = "待开始";

    [ObservableProperty]
    private string angleValidationMessage = string.Empty;

    /// <summary>
    /// Setting Angle writes AngleText, so it also runs OnAngleTextChanged and a preview refresh.
    /// </summary>
    private int angle;

    private System.Windows.Controls.Canvas previewCanvas;

    private readonly IRevitAreaSplitService revitAreaSplitService;

    private readonly ICanvasSrv canvasService;

    private AeaIslandSplitParameters currentParameters;

    private bool canSplitExecute;

    private readonly IRelayCommand<object> windowLoadedCommand;

    private readonly IRelayCommand<object> splitCommand;

    public int Angle
    {
        get => angle;
        set
        {
            base.SetProperty(ref angle, value, nameof(Angle));
            base.OnPropertyChanged(nameof(Angle));
            this.AngleText = value.ToString();
        }
    }

    public System.Windows.Controls.Canvas PreviewCanvas { get => previewCanvas; set => previewCanvas = value; }

    /// <summary>
    /// This is a plain field, so changing it raises no notification and starts no refresh. Preview
    /// and split need exactly two areas here.
    /// </summary>
    public List<Area> selectedAreas = new List<Area>();

    /// <summary>
    /// Only UpdateCanSplit sets this value.
    /// </summary>
    public bool CanSplitExecute
    {
        get => canSplitExecute;
        private set => base.SetProperty(ref canSplitExecute, value, nameof(CanSplitExecute));
    }

    public IRelayCommand<object> WindowLoadedCommand => windowLoadedCommand;

    public IRelayCommand<object> SplitCommand => splitCommand;
}
