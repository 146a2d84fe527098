#region Namespaces

using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using NPOI.SS.Formula;
using Autodesk.Revit.UI.Events;
using TCADCATCOM.Utils;
using System.Windows.Media.Imaging;
using System.Windows.Forms.VisualStyles;
using RvtColor = Autodesk.Revit.DB.Color;
using Autodesk.Windows;
using Button = Autodesk.Revit.UI.Button;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;
#endregion

namespace RENTERIX.RVT
{
    /// <summary>
    /// Manupulates Ribbon on Revit
    /// </summary>
    public class Ribbon
    {
        /// <summary>
        /// Ribbon changes can only be made during startup, so this object is meant to be used from
        /// that stage.
        /// </summary>
        private readonly UIControlledApplication _ctrlApp;
        public Ribbon(UIControlledApplication ctrlApp)
        {
            _ctrlApp = ctrlApp;
        }

        /// <summary>
        /// Initial Ribbon in Revit 
        /// </summary>
        /// <param name="ribbonName"></param>
        public void InitRibbon(string ribbonName)
        {
            // Creating a tab whose name already exists is not allowed, so this check lets the
            // method run more than once.
            if(!IsRibbonExist(ribbonName))
            _ctrlApp.CreateRibbonTab(ribbonName); //Tạo Ribbon trên Revit 
        }

        /// <summary>
        /// Initial Ribbon Panel Button
        /// </summary>
        /// <param name="ribbonName"></param>//Tên Ribbon được tạo
        /// <param name="ribbonPanelName"></param> //Tên Ribbon bảng được tạo
        /// <returns></returns>
        public RibbonPanel InitRibbonPanel(string ribbonName, string ribbonPanelName)
        {
            /// Gán Tên Ribbon bảng được tạo
            var rbbPanelName = ribbonPanelName;

            /// Lấy danh sách Ribbon Pannel sẵn có trên Revit
            var ribbonPanels = _ctrlApp.GetRibbonPanels(ribbonName);

            /// Kiểm tra ribbonPanelName nhập vào có sẵn trên Ribbon Revit hay không
            var panelWhere = ribbonPanels.Where(x =>
                string.Compare(x.Name, rbbPanelName, true) == 0);

            /// Trả về giá trị ribbonPanel
            RibbonPanel ribbonPanel;

            //// Sử dụng câu lệnh if else để so sánh ribbon Panel
            if (panelWhere.Count() == 0)
            {
                /// Nếu Ribbon Panel không có trên Revit thì sẽ tạo mới sử dụng lệnh CreateRibbonPanel
                ribbonPanel = _ctrlApp.CreateRibbonPanel(ribbonName, rbbPanelName);
            }
            else
            {
                /// Nếu Ribbon Panel có trên Revit thì sử dụng lệnh First để lấy tên ribbon Panel hiện có
                ribbonPanel = panelWhere.First();
            }
            /// Trả về giá trị Ribbon Panel Revit
            return ribbonPanel;
        }

        /// <summary>
        /// Add PushButton on Ribbon
        /// </summary>
        /// <param name="ribbonPanel"></param> Tên Ribbon Panel muốn thêm Push Button
        /// <param name="name"></param> Tên Push Button
        /// <param name="title"></param> Tên hiển thị của đối tượng muốn tạo
        /// <param name="rvtTopCmdType"></param> Đường dẫn đến assembly và tên lớp của lệnh
        /// <param name="img"></param>
        /// <param name="iconWidth"></param> Kích thước chiều rộng Icon
        /// <param name="iconHeight"></param> Kích thước chiều cao Icon
        /// <param name="toolTip"></param> Tiêu đề mô tả chức năng của Push Button
        /// <param name="helpUrl"></param> Hỗ trợ thêm về chức năng Button
        public void AddTopCmdPushButton(RibbonPanel ribbonPanel, string name, string title, Type rvtTopCmdType, BitmapImage img, double iconWidth, double iconHeight, string toolTip = "", string helpUrl = "")
        {
            // Checked before any ribbon object is built, so a missing icon stops the button from
            // being added at all, and the message names the button by its title.
            if(img==null) throw new Exception(QuickLang.CannotFindImg + title);
            
            ///Tạo Push Button Input
            var pushButtonData = new PushButtonData(name, title, Assembly.GetExecutingAssembly().Location, rvtTopCmdType.FullName );

            ///Thay đổi Kích thước Icon
            pushButtonData.LargeImage = img.ResizeBitmapSource(iconWidth, iconHeight);
            // The small image is half the size of the large one in both directions, for example a
            // 32 by 32 large icon gives a 16 by 16 small icon.
            pushButtonData.Image = img.ResizeBitmapSource(iconWidth / 2, iconHeight / 2);

            ///Tạo Push Button trên Revit
            var btn = ribbonPanel.AddItem(pushButtonData) as PushButton;

            // Uses the command type's full name as the availability class, so that same class must
            // also implement the availability check or the host cannot decide when the button is
            // enabled.
            btn.AvailabilityClassName = rvtTopCmdType.FullName;

            //Tạo mô tả công dụng Push Button
            btn.ToolTip = toolTip;

            // With the default empty help link, a contextual help entry of URL type is still
            // attached.
            var contextualHelper = new ContextualHelp(ContextualHelpType.Url, helpUrl);
            btn.SetContextualHelp(contextualHelper);
        }
        /// <summary>
        /// Kiem tra Ribbon Name nhap vao co bi trung khong
        /// </summary>
        /// <param name="ribbonName"></param> 
        /// <returns></returns>
        public bool IsRibbonExist(string ribbonName)
        {
            bool IsRibbonExist = false;
            // Reads the host's live ribbon through AdWindows, which also sees tabs created by
            // other add-ins, and not only tabs known to this add-in.
            RibbonControl ribbon = ComponentManager.Ribbon;
            foreach (RibbonTab tab in ribbon.Tabs)
            {
                // Compares the tab Id exactly, so a tab that differs only in letter case counts as
                // missing, while panel lookup ignores case.
                if (tab.Id == ribbonName)
                {
                    IsRibbonExist = true;
                    break;
                }
            }

            return IsRibbonExist;
        }
    }
}
