using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using TCADCATCOM.Utils;

namespace RENTERIX.RVT
{
    public class Ribbon
    {
        /// <summary>
        /// Host application handle, set once in the constructor and used for every tab and panel
        /// lookup or creation.
        /// </summary>
        private readonly UIControlledApplication _ctrlApp;

        public Ribbon(UIControlledApplication ctrlApp)
        {
            _ctrlApp = ctrlApp;
        }

        public void InitRibbon(string ribbonName)
        {
            // The tab is created only when no ribbon tab already has this Id, so calling
            // InitRibbon repeatedly with the same name adds no second tab.
            if (!IsRibbonExist(ribbonName))
            {
                _ctrlApp.CreateRibbonTab(ribbonName);
            }
        }

        public RibbonPanel InitRibbonPanel(string ribbonName, string ribbonPanelName)
        {
            // Panel names are matched ignoring case, so "Tools" reuses an existing "TOOLS" panel;
            // if several match, the first is returned.
            var list = _ctrlApp.GetRibbonPanels(ribbonName).Where(x => string.Compare(x.Name, ribbonPanelName, StringComparison.OrdinalIgnoreCase) == 0);
            RibbonPanel ribbonPanel;
            if (list.Count() == 0)
            {
                ribbonPanel = _ctrlApp.CreateRibbonPanel(ribbonName, ribbonPanelName);
            }
            else
            {
                ribbonPanel = list.First();
            }
            return ribbonPanel;
        }

        public void AddTopCmdPushButton(RibbonPanel ribbonPanel, string name, string title, Type rvtTopCmdType, System.Windows.Media.Imaging.BitmapImage img, double iconWidth, double iconHeight, string toolTip = "", string helpUrl = "")
        {
            if (img == null)
            {
                throw new Exception("*img is NULL in" + title);
            }

            // The command class is named by its full type name and located in the assembly that
            // contains this Ribbon class.
            PushButtonData pushButtonData = new PushButtonData(name, title, Assembly.GetExecutingAssembly().Location, rvtTopCmdType.FullName);
            pushButtonData.LargeImage = BitmapHelper.ResizeBitmapSource(img, iconWidth, iconHeight);
            // Small icon is half the large size, e.g. 32x32 becomes 16x16.
            pushButtonData.Image = BitmapHelper.ResizeBitmapSource(img, iconWidth / 2, iconHeight / 2);

            var pushButton = ribbonPanel.AddItem(pushButtonData) as PushButton;
            // The command type also serves as the availability class.
            pushButton.AvailabilityClassName = rvtTopCmdType.FullName;
            pushButton.ToolTip = toolTip;

            // Help is attached even when helpUrl keeps its empty default.
            ContextualHelp help = new ContextualHelp(ContextualHelpType.Url, helpUrl);
            pushButton.SetContextualHelp(help);
        }

        public bool IsRibbonExist(string ribbonName)
        {
            bool flag = false;
            foreach (var item in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
            {
                // Exact, case-sensitive Id comparison, unlike the panel lookup above.
                if (item.Id == ribbonName)
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
    }
}
