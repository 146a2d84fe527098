/*
 * Dialog for adding or editing an area schema. Its title joins the plugin name, the executing
 * assembly version and the schemas resource string. The title is set before InitializeComponent,
 * so any Title given in the XAML would replace it.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.SL;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно добавления/редактирования схемы помещений
    /// </summary>
    public partial class EditAreaSchemaWindow : BaseDialogWindow
    {
        public EditAreaSchemaWindow()
        {
            SetWindowTitle();
            InitializeComponent();
        }

        /// <summary>
        /// Изменить имя окна на версию плагина
        /// </summary>
        private void SetWindowTitle()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Title = $"{SL.ResourceEmbeddedSrv.Instance.GetResource(RESOURCE_NAME.PluginName)} - {version}" +
                $" - {SL.ResourceEmbeddedSrv.Instance.GetResource(RESOURCE_NAME.FileTypes_Schemas)}";
        }
    }
}
