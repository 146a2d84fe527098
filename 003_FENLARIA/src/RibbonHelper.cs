/*
 * Builds Revit ribbon controls from RibbonPushBtnData entries: single push buttons, a stack of
 * three buttons, pulldown buttons and split buttons. Every push button created here points at the
 * executing assembly's file and the command type's full name, so command classes must be in the
 * same assembly as this code. Icons come either from a supplied ImageSource or from ResourceHelper
 * by name. Small images are sized to 16 pixels and large ones to 32. AddRibbonCmd and
 * AddSplitButtonCmd go through ResizeImg, while the stack and pulldown paths use supplied sources
 * unchanged and only resize images loaded by name.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA
{
    public class RibbonHelper
    {
        /// <summary>
        /// 在指定的RibbonPanel中添加一个按钮，按钮的可用性类型为T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ribbonPanel"></param>
        /// <param name="data"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public static void AddRibbonCmd<T>(RibbonPanel ribbonPanel, RibbonPushBtnData data)
    where T : IExternalCommandAvailability
        {
            if (ribbonPanel == null)
                throw new ArgumentNullException(nameof(ribbonPanel));
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            // Both image names are required even when ImgSource or LargeImgSource is supplied,
            // because these checks run before any source is looked at.
            if (string.IsNullOrWhiteSpace(data.ImgName))
                throw new ArgumentNullException($"{nameof(RibbonHelper.AddRibbonCmd)}[{data.Name}]:-{nameof(data.ImgName)}不允许为空!请检查");
            if (string.IsNullOrWhiteSpace(data.LargeImgName))
                throw new ArgumentNullException($"{nameof(RibbonHelper.AddRibbonCmd)}[{data.Name}]:-{nameof(data.LargeImgName)}不允许为空!请检查");

            // The small image is fit to 16 pixels (the ResizeImg default) and the large one to 32;
            // a supplied source takes precedence over the resource name.
            var pushData = new PushButtonData(
                data.Name,
                data.Text,
                Assembly.GetExecutingAssembly().Location,
                data.CmdType.FullName
            )
            {
                Image = ResizeImg(data.ImgSource, data.ImgName),
                LargeImage = ResizeImg(data.LargeImgSource, data.LargeImgName, 32)
            };

            // AddItem returns the base RibbonItem, so the cast confirms a push button was created
            // before its availability class can be set.
            if (ribbonPanel.AddItem(pushData) is not PushButton pushButton)
            {
                throw new InvalidOperationException($"{nameof(RibbonHelper.AddRibbonCmd)}:-添加的Ribbon项不是'{nameof(PushButton)}'类型!");
            }
            // Revit looks up T by this full name to decide when the button is enabled.
            pushButton.AvailabilityClassName = typeof(T).FullName;
        }

        /// <summary>
        /// 在指定的RibbonPanel中添加三个堆叠的按钮
        /// </summary>
        /// <param name="ribbonPanel"></param>
        /// <param name="datas"></param>
        public static void AddStackedCmd(RibbonPanel ribbonPanel, ICollection<RibbonPushBtnData> datas)
        {
            // Any count other than exactly three adds nothing and reports nothing; a null
            // collection fails on this Count access.
            if (datas.Count == 3) //支持一个Stack(3合1)
            {
                var pushButtonDatas = new List<PushButtonData>();
                // The collection's enumeration order decides the order of the stacked buttons,
                // since the first three built items are passed to AddStackedItems in that order.
                foreach (var cmdData in datas)
                {
                    var pushData = new PushButtonData(
    cmdData.Name,
    cmdData.Text,
    Assembly.GetExecutingAssembly().Location,
    cmdData.CmdType.FullName
    );

                    // A supplied LargeImgSource is used at its own size; only images loaded by
                    // name are resized here, unlike ResizeImg, which also resizes supplied
                    // bitmaps.
                    if (cmdData.LargeImgSource != null)
                    {
                        pushData.LargeImage = cmdData.LargeImgSource;
                    }
                    else
                    {
                        pushData.LargeImage = BitmapHelpers.ResizeBitmapSource(ResourceHelper.GetBitmapImage(cmdData.LargeImgName), 32);
                    }
                    if (cmdData.ImgSource != null)
                    {
                        pushData.Image = cmdData.ImgSource;
                    }
                    else
                    {
                        pushData.Image = BitmapHelpers.ResizeBitmapSource(ResourceHelper.GetBitmapImage(cmdData.ImgName), 16);
                    }
                    pushButtonDatas.Add(pushData);
                }
                var pushButtons = ribbonPanel.AddStackedItems(pushButtonDatas[0], pushButtonDatas[1], pushButtonDatas[2]);
                foreach (var item in pushButtons)
                {
                    if (item is PushButton pushButton)
                    {
                        // Each stacked button reuses its own command class as the availability
                        // class, so that command type is what Revit consults for enablement.
                        pushButton.AvailabilityClassName = pushButton.ClassName;
                    }
                }
            }
        }

        /// <summary>
        /// 在指定的RibbonPanel中添加一个下拉按钮，并在其中添加一组按钮
        /// </summary>
        public static void AddPulldownButtonCmd(RibbonPanel ribbonPanel, string buttonName, string text, ICollection<RibbonPushBtnData> datas, string imageName)
        {
            // Every failure below, including exceptions from resource loading, is logged and
            // swallowed, so the caller never learns the pulldown is incomplete; buttons added
            // before the failure stay on the panel.
            try
            {
                // Nothing is added for a null or empty collection, so no empty pulldown appears on
                // the panel.
                if (datas == null || datas.Count == 0)
                    return;
                var pullDownBtnData = new PulldownButtonData(buttonName, text);
                if (ribbonPanel.AddItem(pullDownBtnData) is not PulldownButton pullDownBtn)
                {
                    LogSrv.Instance.Error($"{nameof(AddPulldownButtonCmd)}:-{nameof(pullDownBtn)}不能为空!请检查");
                    return;
                }
                // The same resource image serves both sizes, scaled to 16 and 32 pixels.
                pullDownBtn.Image = BitmapHelpers.ResizeBitmapSource(ResourceHelper.GetBitmapImage(imageName), 16);
                pullDownBtn.LargeImage = BitmapHelpers.ResizeBitmapSource(ResourceHelper.GetBitmapImage(imageName), 32);

                foreach (var item in datas)
                {
                    var pushData = new PushButtonData(
                                        item.Name,
                                        item.Text,
                                        Assembly.GetExecutingAssembly().Location,
                                        item.CmdType.FullName
                                        );
                    if (item.LargeImgSource != null)
                    {
                        pushData.LargeImage = item.LargeImgSource;
                    }
                    else
                    {
                        pushData.LargeImage = BitmapHelpers.ResizeBitmapSource(ResourceHelper.GetBitmapImage(item.LargeImgName), 32);
                    }
                    if (item.ImgSource != null)
                    {
                        pushData.Image = item.ImgSource;
                    }
                    else
                    {
                        pushData.Image = BitmapHelpers.ResizeBitmapSource(ResourceHelper.GetBitmapImage(item.ImgName), 16);
                    }
                    // Unlike AddRibbonCmd, the availability class here is the command type itself.
                    pullDownBtn.AddPushButton(pushData).AvailabilityClassName = item.CmdType.FullName;
                }
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error($"RibbonHelper.AddPulldownButtonCmd()-Error:\n\t{ex}");
                return;
            }
        }

        /// <summary>
        /// 在指定的RibbonPanel中添加一个分割按钮，并在其中添加一组按钮
        /// </summary>
        /// <param name="ribbonPanel"></param>
        /// <param name="buttonName"></param>
        /// <param name="text"></param>
        /// <param name="datas"></param>
        public static SplitButton AddSplitButtonCmd(RibbonPanel ribbonPanel, string buttonName, string text, ICollection<RibbonPushBtnData> datas)
        {
            // Unlike the pulldown path, invalid arguments throw; an empty collection is logged
            // first and then thrown as ArgumentNullException.
            if (ribbonPanel == null) throw new ArgumentNullException(nameof(ribbonPanel));
            if (buttonName == null) throw new ArgumentNullException(nameof(buttonName));
            if (text == null) throw new ArgumentNullException(nameof(text));
            if (datas == null || datas.Count == 0)
            {
                LogSrv.Instance.Error($"{nameof(AddSplitButtonCmd)}:Failed to create SplitButton: Data collection is null or empty");
                throw new ArgumentNullException(nameof(datas), "数据集合为空，无法创建SplitButton");
            }

            var doc = new SplitButtonData(buttonName, text);

            if (ribbonPanel.AddItem(doc) is not SplitButton spbt)
            {
                throw new InvalidOperationException("Failed to add SplitButton to Ribbon Panel.");
            }
            foreach (var item in datas)
            {
                // Null entries are logged and skipped, so the split button may end up with fewer
                // items than datas.Count.
                if (item == null)
                {
                    LogSrv.Instance.Error("item为空");
                    continue;
                }
                var pushData = new PushButtonData(
                item.Name,
                item.Text,
                Assembly.GetExecutingAssembly().Location,
                item.CmdType.FullName
                )
                {
                    LargeImage = ResizeImg(item.LargeImgSource, item.LargeImgName, 32),
                    Image = ResizeImg(item.ImgSource, item.ImgName)
                };
                // Split-button members get no availability class; the split button itself is
                // returned so the caller can adjust it further.
                spbt.AddPushButton(pushData);
            }
            return spbt;
        }
        /// <summary>
        /// Returns img when given, otherwise the resource named imgName, and resizes only a
        /// BitmapSource whose width or height differs from size. Example with size 32: a 32x32
        /// bitmap is returned as is, while a 16x16 or 32x16 one goes through ResizeBitmapSource. A
        /// non-bitmap ImageSource or a null lookup result is returned unchanged.
        /// </summary>
        private static ImageSource ResizeImg(ImageSource img, string imgName, int size = 16)
        {
            ImageSource imgSouce = img ?? ResourceHelper.GetBitmapImage(imgName);
            if (imgSouce is BitmapSource bitmapSource)
            {
                if (bitmapSource.PixelWidth != size || bitmapSource.PixelHeight != size)
                {
                    var adjustedIcon = BitmapHelpers.ResizeBitmapSource(bitmapSource, size);
                    return adjustedIcon;
                }
            }
            return imgSouce;
        }
    }
}
