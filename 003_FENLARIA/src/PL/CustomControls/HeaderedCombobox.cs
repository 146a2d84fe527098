using System.Windows.Controls;

namespace FENLARIA.PL.CustomControls
{
    /// <summary>
    /// The municipality picker of the project settings; ProjectSettingsViewModel.SetMuniType
    /// recognises its sender by this type.
    /// </summary>
    public class HeaderedCombobox : ComboBox
    {
    }
}
