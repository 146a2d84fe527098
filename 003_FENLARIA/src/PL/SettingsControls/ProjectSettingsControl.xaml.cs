/*
 * Shows the project pickers that suit whichever view model is the DataContext, and passes picker
 * selection changes to that view model's commands. Visibility is set once, in the Loaded handler,
 * so the DataContext must be in place by then. Each selection handler casts the DataContext again
 * on every change and does nothing when it is the other view-model type.
 */
using System.Windows;
using System.Windows.Controls;


namespace FENLARIA.PL.SettingsControls
{
    /// <summary>
    /// Interaction logic for ProjectSettingsControl.xaml
    /// </summary>
    public partial class ProjectSettingsControl : UserControl

    {
        public ProjectSettingsControl()
        {
            InitializeComponent();
            // Visibility depends on DataContext, so it is decided on Loaded instead of in the
            // constructor.
            Loaded += ProjectSettingsControl_Loaded;
        }

        private void ProjectSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Both pickers start collapsed. With any other DataContext, or none, neither picker
            // shows, and the two radio buttons keep their XAML visibility.
            edit_project_cb.Visibility = Visibility.Collapsed;
            select_project_cb.Visibility = Visibility.Collapsed;

            if (DataContext is DocPaneViewModels.ProjectSettingsViewModel)
            {

                // In settings mode only the edit picker shows, and both area schema choices are
                // hidden.
                edit_project_cb.Visibility = Visibility.Visible;
                create_new_Area_schema_rb.Visibility = Visibility.Collapsed;
                choose_existing_area_schema_rb.Visibility = Visibility.Collapsed;


            }
            else if (DataContext is DocPaneViewModels.ProjectCreationWizardViewModel)
            {
                select_project_cb.Visibility = Visibility.Visible;
                create_new_Area_schema_rb.Visibility = Visibility.Visible;
                choose_existing_area_schema_rb.Visibility = Visibility.Visible;

            }

        }

        // The pickers hand this control (or the municipality box) to their view-model commands.
        private void SelectProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as DocPaneViewModels.ProjectCreationWizardViewModel)?.SetProjectCommand.Execute(this);
        }

        private void EditProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as DocPaneViewModels.ProjectSettingsViewModel)?.SetEditProjectCommand.Execute(this);
        }

        private void MuniType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as DocPaneViewModels.ProjectSettingsViewModel)?.SetMuniTypeCommand.Execute(sender);
        }
    }
}
