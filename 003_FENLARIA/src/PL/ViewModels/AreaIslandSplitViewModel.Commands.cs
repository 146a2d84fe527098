/*
 * View model for a window that previews and then submits a split of two selected Revit areas,
 * using the direction and angle the user picks. Any change to direction or angle text clears the
 * computed parameters and starts RefreshPreviewAsync without awaiting it. That method validates
 * the angle, checks for exactly two areas, asks the split service for parameters and draws them on
 * the canvas. UpdateCanSplit is re-run after each state change so the split button follows the
 * result. Initialize must hand over the canvas before anything can be drawn, because DrawPreview
 * returns early without one.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.Input;
using FENLARIA.DL.RevitAccess;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.ViewModels;

public partial class AreaIslandSplitViewModel : BasePageViewModel
{
    /// <summary>
    /// CanSplit only reads the cached CanSplitExecute, so the split button changes state only when
    /// UpdateCanSplit recomputes that flag and raises NotifyCanExecuteChanged.
    /// </summary>
    public AreaIslandSplitViewModel(IRevitAreaSplitService revitAreaSplitService, ICanvasSrv canvasService)
    {
        this.revitAreaSplitService = revitAreaSplitService;
        this.canvasService = canvasService;
        windowLoadedCommand = new RelayCommand<object>(this.Initialize);
        splitCommand = new RelayCommand<object>(this.Split, this.CanSplit);
        this.SetTitle();
    }

    /// <summary>
    /// Any argument that is not a Canvas is ignored, so no preview is computed until the loaded
    /// command passes the canvas.
    /// </summary>
    public void Initialize(object obj)
    {
        if (obj is Canvas canvas)
        {
            PreviewCanvas = canvas;
            this.UpdateCanSplit();
            _ = this.RefreshPreviewAsync();
        }
    }

    public override void SetTitle()
    {
        base.SetTitle();
        Title += "-" + ResourceEmbeddedSrv.Instance.GetResource("Functional");
    }

    /// <summary>
    /// The flag is true only when preview parameters exist, the angle has no validation message and
    /// exactly two areas are selected; for example, three selected areas give false.
    /// </summary>
    private void UpdateCanSplit()
    {
        bool canExecute;
        if (currentParameters != null && string.IsNullOrEmpty(AngleValidationMessage))
        {
            List<Area> areas = selectedAreas;
            canExecute = areas != null && areas.Count == 2;
        }
        else
        {
            canExecute = false;
        }

        CanSplitExecute = canExecute;
        SplitCommand.NotifyCanExecuteChanged();
    }

    private bool CanSplit(object parameter)
    {
        return CanSplitExecute;
    }

    /// <summary>
    /// The window must be passed as the command parameter so it can be closed after a successful
    /// submit. On failure the error is logged, the window stays open and the button state is
    /// recomputed. Because the method is async void, exceptions are caught here.
    /// </summary>
    private async void Split(object parameter)
    {
        if (parameter is AreaIslandSplitWindow win && this.CanSplitExecute && currentParameters != null)
        {
            try
            {
                if (currentParameters is null)
                {
                    return;
                }

                PreviewStatus = "正在提交...";
                await this.revitAreaSplitService.SplitAsync(currentParameters);
                PreviewStatus = "提交完成。";
                win.Close();
            }
            catch (Exception ex)
            {
                var error = ExceptionMsg.GetMsg(ex);
                LogSrv.Instance.Error(error);
                PreviewStatus = "提交失败。";
                this.UpdateCanSplit();
            }
        }
    }

    /// <summary>
    /// Clears the validation message first, then sets it on each failure, which UpdateCanSplit
    /// reads. For example, "45,5" passes the pattern and parses as 45.5, which returns 0.79412 rad.
    /// </summary>
    private bool TryParseAngle(out double degrees)
    {
        degrees = 0d;
        AngleValidationMessage = string.Empty;
        // A null text is treated as "0", but an empty or blank text trims to "" and fails the
        // pattern.
        var raw = AngleText?.Trim() ?? "0";
        // Accepts an optional minus sign and digits, plus up to two decimals after a dot or comma.
        // "+5", ".5" and "1.234" are rejected.
        if (!Regex.IsMatch(raw, @"^-?\d+([.,]\d{1,2})?$"))
        {
            AngleValidationMessage = "最多两位小数。";
            return false;
        }

        if (!double.TryParse(raw.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double num))
        {
            AngleValidationMessage = "请输入数字。";
            return false;
        }

        // Both bounds are inclusive, so -90 and 90 are accepted.
        if (num < -90 || num > 90)
        {
            AngleValidationMessage = "角度范围需为 -90° ~ 90°。";
            return false;
        }

        degrees = num * Math.PI / 180d;
        return true;
    }

    private async Task RefreshPreviewAsync()
    {
        // Clearing the parameters before the await keeps the split disabled while a preview is
        // being computed or after it fails.
        currentParameters = null;
        this.UpdateCanSplit();
        if (!this.TryParseAngle(out double angleRad))
        {
            PreviewStatus = "请输入有效角度。";
            canvasService.Clear(PreviewCanvas);
            this.UpdateCanSplit();
            return;
        }
        if (selectedAreas.Count != 2)
        {
            PreviewStatus = "请选择两个房间。";
            canvasService.Clear(PreviewCanvas);
            this.UpdateCanSplit();
            return;
        }

        // If both direction flags are false, the split runs along X.
        var direction = IsDirectionY ? SplitDirection.Y : SplitDirection.X;
        try
        {
            PreviewStatus = "正在计算预览...";
            AeaIslandSplitParameters parameters = await this.revitAreaSplitService.ComputePreviewAsync(selectedAreas, direction, angleRad);
            currentParameters = parameters;
            PreviewStatus = "预览已生成。";
            this.DrawPreview(parameters);
            this.UpdateCanSplit();
        }
        catch (Exception ex)
        {
            currentParameters = null;
            PreviewStatus = "预览失败: " + ex.Message;
            canvasService.Clear(PreviewCanvas);
            this.UpdateCanSplit();
        }
    }

    /// <summary>
    /// Both boundary loops use the finish-face location. They feed one point set, so outer and
    /// inner areas share a single scale and offset on the canvas.
    /// </summary>
    private void DrawPreview(AeaIslandSplitParameters parameters)
    {
        if (PreviewCanvas == null)
        {
            return;
        }

        canvasService.Clear(PreviewCanvas);

        SpatialElementBoundaryOptions boundaryOptions = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
        };
        IList<IList<BoundarySegment>> outerBoundary = parameters.OuterArea.GetBoundarySegments(boundaryOptions);
        IList<IList<BoundarySegment>> innerBoundary = parameters.InnerArea.GetBoundarySegments(boundaryOptions);

        List<XYZ> points = new List<XYZ>();
        points.AddRange(canvasService.GatherLoopPoints(outerBoundary));
        points.AddRange(canvasService.GatherLoopPoints(innerBoundary));
        // Uses a margin of 20; the second value returned is not used.
        var (map, _) = canvasService.BuildMapper(PreviewCanvas, points, 20d);

        canvasService.DrawPolylines(PreviewCanvas, outerBoundary, map, System.Windows.Media.Brushes.Black, 1.5, true, false);
        canvasService.DrawPolylines(PreviewCanvas, innerBoundary, map, System.Windows.Media.Brushes.DodgerBlue, 1.8, true, false);

        // LineMin and LineMax are mapped with the same function, so the two dashed lines line up
        // with the drawn boundaries.
        System.Windows.Point pA1 = map(parameters.LineMin.GetEndPoint(0));
        System.Windows.Point pA2 = map(parameters.LineMin.GetEndPoint(1));
        System.Windows.Point pB1 = map(parameters.LineMax.GetEndPoint(0));
        System.Windows.Point pB2 = map(parameters.LineMax.GetEndPoint(1));

        PreviewCanvas.Children.Add(canvasService.BuildDashedLine(pA1, pA2, 2));
        PreviewCanvas.Children.Add(canvasService.BuildDashedLine(pB1, pB2, 2));
    }

    /// <summary>
    /// Setting one direction true clears the other, whose handler then starts a second refresh.
    /// Setting one false never sets the other true.
    /// </summary>
    partial void OnIsDirectionYChanged(bool value)
    {
        if (value)
        {
            IsDirectionX = false;
        }
        currentParameters = null;
        _ = this.RefreshPreviewAsync();
    }

    partial void OnIsDirectionXChanged(bool value)
    {
        if (value)
        {
            IsDirectionY = false;
        }
        currentParameters = null;
        _ = this.RefreshPreviewAsync();
    }

    /// <summary>
    /// Every edit triggers validation and a new preview, including partial input such as "-" that
    /// fails the pattern.
    /// </summary>
    partial void OnAngleTextChanged(string value)
    {
        currentParameters = null;
        _ = this.RefreshPreviewAsync();
    }
}
