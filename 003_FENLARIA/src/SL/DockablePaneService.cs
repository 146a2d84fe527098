using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using FENLARIA.Utils;

namespace FENLARIA.SL {
    /// <summary>
    /// Quản lý dịch vụ Dockable
    /// </summary>
    public class DockablePaneService {
        #region singleton
        /// <summary>
        /// Lock for creating the instance in Instance.
        /// </summary>
        private static readonly object _syncRoot = new object();
        private static UIControlledApplication _application = null;                   // revit application
        /// <summary>
        /// Keyed by the provider type. Only Register fills it, so Get&lt;T&gt; finds a pane only
        /// after Register&lt;T&gt; has recorded it.
        /// </summary>
        private static Dictionary<Type, DockablePaneId> _typePaneMap = null;                   // mapping
        private static bool _isInitialized = false;                             // is initialize
        private static volatile DockablePaneService _instance = null;           // instance

        /// <summary>
        /// Thuộc tính singleton
        /// </summary>
        public static DockablePaneService Instance {
            get {
                lock (_syncRoot) {
                    if (_instance == null) {
                        // Instance cannot be created before Initialization. Reading it earlier
                        // throws InvalidOperationException.
                        if (!_isInitialized) {
                            throw new InvalidOperationException($"{ResourceEmbeddedSrv.Instance.GetResource("Msg_305")}");
                        }
                        _instance = new DockablePaneService();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Hàm khởi tạo
        /// </summary>
        private DockablePaneService() {
        }
        #endregion

        #region delegate
        /// <summary>
        /// Gửi cho các panel biết thuộc tính Visibility của nó vừa mới thay đổi
        /// </summary>
        public delegate void PanelVisisbleChangeHandler(bool value);
        #endregion

        #region event
        /// <summary>
        /// Event phát tín hiệu, báo rằng Dockable panel vừa mới thay đổi IsShow->Visibility
        /// </summary>
        public event PanelVisisbleChangeHandler OnPanelVisisbleChanged;
        #endregion

        #region public method
        /// <summary>
        /// khởi tạo service, gọi ở hàm OnStartup
        /// </summary>
        /// <param name="UIApplication"></param>
        public static void Initialization(UIControlledApplication UIApplication) {
            // This must run before the first read of Instance. Calling it again replaces the map,
            // and Get then no longer finds panes that were registered earlier.
            _application = UIApplication;
            _typePaneMap = new Dictionary<Type, DockablePaneId>();
            _isInitialized = true;
        }

        /// <summary>
        /// phương thức đăng ký DockablePane
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool Register<T>(Guid guid) where T : IDockablePaneProvider, new() {
            // When the id is already registered, the type is not recorded, so Get<T> returns null
            // for it. Any exception from creating T or from Revit registration is logged and
            // reported as false.
            try {
                // Khởi tạo đối tượng dockablePanel
                T dop = new T();
                // Tạo dockpaneid từ guid
                DockablePaneId id = new DockablePaneId(guid);

                // Nếu chưa nạp
                if (!DockablePane.PaneIsRegistered(id)) {
                    // khởi tạo project name
                    string paneName = string.Empty;
                    // ép kiểu
                    if (dop is Page page && !string.IsNullOrWhiteSpace(page.Title)) {
                        // A provider that is a WPF Page with a non-blank Title supplies the pane
                        // caption. Otherwise the name stays empty.
                        paneName = page.Title;
                    }
                    // đăng ký dockblepanel
                    _application.RegisterDockablePane(id, paneName, dop);
                    // lưu type
                    _typePaneMap[dop.GetType()] = id;
                }

                // check
                return DockablePane.PaneIsRegistered(id);
            }
            catch (Exception e) {
                // On failure the result is false even if Revit registered the pane before the
                // throw.
                LogSrv.Instance.Error("Msg_158: " + ExceptionMsg.GetMsg(e));
                return false;
            }
        }
        /// <summary>
        /// Lấy dockable frame
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public DockablePane Get<T>() where T : IDockablePaneProvider {
            // Lấy type
            Type type = typeof(T);
            // thử lấy
            if (_typePaneMap.TryGetValue(type, out DockablePaneId id)) {
                // Returns null in two cases: T was never recorded by Register, or Revit fails to
                // return the pane. The failure is only logged.
                try {
                    return _application.GetDockablePane(id);
                }
                catch (Exception e) {
                    LogSrv.Instance.Error("Msg_159 " + ExceptionMsg.GetMsg(e));
                }
            }
            // null
            return null;
        }

        /// <summary>
        /// Show/Hide dockable panel
        /// </summary>
        /// <typeparam name="T"></typeparam> 
        public void ShowHide<T>() where T : IDockablePaneProvider {
            // dockable frame
            DockablePane dfrm = Get<T>();
            // check
            if (dfrm == null) {
                // A missing pane is only logged, and no visibility event is raised.
                LogSrv.Instance.Error("Msg_160");
                return;
            }
            // tình trạng
            if (!dfrm.IsShown()) {
                // hiện thị
                dfrm.Show();
                // thông báo
                OnPanelVisisbleChanged?.Invoke(true);
                // đổi tên ribbon
                this.SetRibbonButtonName(SD.CMD_AAREA_PANEL_SHOW_HIDE_ID, SD.RIBBON_CMD_AAREA_PANEL_SHOW);
            }
            else {
                // ẩn
                dfrm.Hide();
                // thông báo
                OnPanelVisisbleChanged?.Invoke(false);
                // đổi tên ribbon
                this.SetRibbonButtonName(SD.CMD_AAREA_PANEL_SHOW_HIDE_ID, SD.RIBBON_CMD_AAREA_PANEL_SHOW);
            }
        }

        /// <summary>
        /// set ribbon item text
        /// </summary>
        /// <param name="itemName">item name</param>
        /// <param name="newText">item text</param>
        public void SetRibbonButtonName(string itemName, string newText) {
            // Renames every item on the configured panel whose name contains itemName, so one call
            // may rename several items. Errors are logged and swallowed.
            try {
                // check ribbon
                foreach (RibbonPanel ribbonPanel in _application.GetRibbonPanels(SD.RIBBON_NAME)) {
                    // Nếu đúng là bảng
                    if (ribbonPanel.Name == SD.RIBBON_PANEL_NAME) {
                        // kiểm tra đối tượng
                        foreach (RibbonItem item in ribbonPanel.GetItems()) {
                            // This is a substring match, not equality.
                            if (item.Name.Contains(itemName)) {
                                item.ItemText = newText;
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                // ghi log
                LogSrv.Instance.Error($"SetRibbonButtonName: {ExceptionMsg.GetMsg(e)}");
            }
        }

        /// <summary>
        /// Load Panel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void SetPanelLayout<T>() where T : IDockablePaneProvider {
            // initial
            DockablePane panel = null;
            // Any lookup failure, including the null case below, is rethrown with the message
            // flattened by ExceptionMsg.GetMsg and the original as InnerException.
            try {
                // Nếu lần đầu tiên
                panel = this.Get<T>();

                // check
                if (panel == null) {
                    // Thrown inside the try, so the catch below wraps it.
                    throw new Exception(SD.EXCEPTION_FAIL_RETRIEVE_DOCK_PANE);
                }
            }
            catch (Exception e) {
                throw new Exception(ExceptionMsg.GetMsg(e), e);
            }

            // unload
            panel.Dispose();
        }
        #endregion
    }
}
