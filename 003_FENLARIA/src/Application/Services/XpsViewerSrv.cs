/*
 * Opens a user guide XPS document in a viewer window, choosing the document by the active
 * project's municipality type. Both public entry points lead into one internal method. It maps the
 * type to a file name, validates it, and builds both a pack resource URI and a file path under the
 * application folder. The view model then loads from either source before the window is created on
 * the UI dispatcher. Failures while loading or showing are logged and answered with a dialog when
 * a dispatcher exists.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using FENLARIA.PL.Models;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.BL.BuisinessServices;

namespace FENLARIA.Application.Services
{
    /// <summary>
    /// PL → BL wrapper that opens our XPS viewer window (user guide per municipality type).
    /// </summary>
    public sealed class XpsViewerSrv
    {
        // Base URI for pack resources
        private const string BASE_COMPONENT_URI = "pack://application:,,,/FENLARIA;component/PL/assets/doc/";

        // Fallback search base folder
        private static readonly string _docsBase =
            Path.Combine(AppContext.BaseDirectory, "PL", "assets", "doc", "USER_GUIDE");

        /// <summary>
        /// Page numbers of zero or below are later clamped to 1.
        /// </summary>
        public Task ShowUserGuideAsync(int startPage)
            => ShowUserGuideInternalAsync(startPage);

        public Task ShowUserGuideAsync()
            => ShowUserGuideInternalAsync(1);

        private async Task ShowUserGuideInternalAsync(int startPage)
        {
            // 1) Resolve active project's municipality type
            var bl = HostApp.GetSrv<IProjectService>();
            MUNI_TYPE? muniType = bl?.ActiveProject?.Data?.MuniType;
            // Without an active project, its data or a municipality type there is nothing to map,
            // so the call returns without opening any window.
            if (!muniType.HasValue) return;

            string name = MapMuniTypeToFileName(muniType); // e.g., COMMON_2 -> common_user_guide.xps
            // A name with characters other than letters, digits, '-', '_' or '.' throws here,
            // before the try block, so that exception reaches the caller rather than the error
            // dialog.
            string safeName = SanitizeFileName(name);
            // For example common_user_guide becomes common_user_guide.xps, while a name already
            // ending in .xps in any letter case is kept as is.
            string fileName = safeName.EndsWith(".xps", StringComparison.OrdinalIgnoreCase) ? safeName : (safeName + ".xps");

            // 2) Prepare physical fallback path and pack resource URI
            string fsPath = Path.Combine(_docsBase, fileName);
            string packUri = $"{BASE_COMPONENT_URI}{fileName}";

            try
            {
                // 3) Prepare VM
                var vm = new XpsViewerViewModel
                {
                    StartPage = startPage <= 0 ? 1 : startPage
                };
                // ConfigureAwait(false) lets the continuation run off the UI thread, which is why
                // the window below is created through the dispatcher.
                await vm.LoadAsync(packUri, fsPath).ConfigureAwait(false);      // resource or file

                // 4) Show window on UI thread
                var dispatcher = System.Windows.Application.Current?.Dispatcher
                    ?? throw new InvalidOperationException("No UI dispatcher available.");
                await dispatcher.InvokeAsync(() =>
                {
                    var win = new XpsViewerWindow
                    {
                        DataContext = vm,
                        Title = $"ماšـاŘـial User Guide {safeName}",
                        Width = 800,
                        Height = 600
                    };
                    win.RemoveHelpButton();
                    win.Show();
                });
            }
            catch (Exception ex)
            {
                // The muniType label in this message carries the mapped file name, not the enum
                // value.
                LogSrv.Instance.Error($"[XpsViewerSrv] Failed to show muniType={name}, startPage={startPage}: {ex}");
                // User notification if dispatcher available
                var uiDispatcher = System.Windows.Application.Current?.Dispatcher;
                if (uiDispatcher != null)
                    await uiDispatcher.InvokeAsync(() =>
                    {
                        new BaseDialogWindow { Title = "Failed to open User Guide" }.Show();
                    });
            }
        }

        // Keep simple: only allow letters/digits/-_.
        private static string SanitizeFileName(string input)
        {
            // Null, empty or whitespace input falls back to the common guide name.
            if (string.IsNullOrWhiteSpace(input)) return "common_user_guide";
            var s = input.Trim();
            foreach (var ch in s)
                if (!(char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == '.'))
                    throw new ArgumentException($"Invalid filename: {input}");
            return s;
        }

        /// <summary>
        /// Null and any type without its own arm map to the common guide.
        /// </summary>
        private static string MapMuniTypeToFileName(MUNI_TYPE? type) => type switch
        {
            MUNI_TYPE.COMMON or MUNI_TYPE.COMMON_2 => "common_user_guide",
            MUNI_TYPE.JERUSALEM => "jer_user_guide",
            MUNI_TYPE.TEL_AVIV => "ta_user_guide",
            _ => "common_user_guide"
        };
    }
}
