using System;

namespace RENTERIX.RVT
{
    /// <summary>
    /// Revit's main window as an owner for the add-in's forms.
    /// </summary>
    public class RvtWindow : System.Windows.Forms.IWin32Window
    {
        public IntPtr Handle { get; }

        public RvtWindow(IntPtr handle)
        {
            Handle = handle;
        }
    }
}
