/*
 * Dialog for exporting a project to a template. Its title joins the plugin name, the executing
 * assembly version and the export-schemas resource string. The title is set before
 * InitializeComponent, so any Title given in the XAML would replace it.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.SL;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Окно экспорта проекта в шаблон
    /// </summary>
    public partial class ExportProjectWindow : BaseDialogWindow
    {
        public ExportProjectWindow()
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
                $" - {SL.ResourceEmbeddedSrv.Instance.GetResource(RESOURCE_NAME.Documents_ExportSchemas)}";
        }
    }
}
