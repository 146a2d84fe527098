using Autodesk.Private.Windows.System;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Models;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Мастер создания проекта
    /// </summary>
    public partial class ProjectCreationWizardWindow : BaseDialogWindow
    {
        public ProjectCreationWizardWindow(ProjectCreationWizardViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            // The view model reads its data once the window is loaded.
            Loaded += (_, _) => vm.PageLoadedAsyncCommand.Execute(this);
            // The wizard shows no help button, like the document viewer.
            RemoveHelpButton();
        }
    }
}
