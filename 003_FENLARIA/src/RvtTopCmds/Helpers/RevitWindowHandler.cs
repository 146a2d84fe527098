/*
 * Finds the WPF Window behind the application's main window handle, returning null when no
 * HwndSource or Window is found.
 */
using Autodesk.Windows;
using System.Windows;
using System.Windows.Interop;


namespace FENLARIA.RvtTopCmds.Helpers
{
    public static class RevitWindowHandler
    {
        public static Window GetRevitWindow()
        {
            return HwndSource.FromHwnd(ComponentManager.ApplicationWindow)?.RootVisual as Window;
        }
    }
}
