/*
 * Backs the welcome page. When the page loads, it asks the project service for the active project
 * and exposes it as ActiveProject for binding. One command opens an introductory window, and once
 * that window closes it opens the project creation wizard. When the wizard closes, the active
 * project is read again; if one exists, the page manager switches to the tree view page. In both
 * lookups, a failure switches to a notification page and is logged. The other command shows the
 * user guide.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using FENLARIA.Application.Services;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.Exceptions;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.RvtTopCmds.Helpers;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
    public class WelcomePageViewModel : BasePageViewModel
    {
        #region Services
        private readonly IProjectService _projectService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IApplicationDialogsService _applicationDialogsService;
        #endregion

        #region Page Resources
        /// <summary>
        /// Each text is looked up in the embedded resources under the name returned by
        /// GetPropertyName, on every read.
        /// </summary>
        public string WELCOME_PAGE_MAIN_MSG_NOTES => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string WELCOME_PAGE_BTN_SET_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        #endregion


        #region ActiveProject

        /// <summary>
        /// Информация о текущем проекте (отображается в приложении)
        /// </summary>
        public ProjectPM ActiveProject
        {
            get => _activeProject;
            set
            {
                SetProperty(ref _activeProject, value);
                OnPropertyChanged(nameof(ActiveProject));
            }
        }
        private ProjectPM _activeProject;

        #endregion

        /// <summary>
        /// Команда открытия окна для создания нового проекта
        /// </summary>
        public RelayCommand OpenSettingsCommand { get; private set; }

        public RelayCommand OpenHelpCmd { get; private set; }

        public WelcomePageViewModel(IProjectService projectService,
                                    IApplicationSettingsService applicationSettingsService,
                                    IApplicationDialogsService applicationDialogsService)
        {
            this._projectService = projectService;
            this._applicationSettingsService = applicationSettingsService;
            this._applicationDialogsService = applicationDialogsService;

            OpenSettingsCommand = new RelayCommand(OpenSettings);
            // The task from ShowUserGuideAsync is discarded, so the command returns without
            // awaiting the viewer.
            OpenHelpCmd = new RelayCommand(() => _ = new XpsViewerSrv().ShowUserGuideAsync());
        }

        /// <summary>
        /// Runs on every load of the page, so ActiveProject is fetched again each time.
        /// </summary>
        public override void PageLoaded(object obj)
        {
            InitData();
        }


        private void InitData()
        {

            // An AAreaException's own message is shown to the user. Any other exception shows the
            // generic BL_EXCEPT_UNEXPECTED_TMPLT text instead. In both cases the full text from
            // ExceptionMsg.GetMsg goes to the log.
            try
            {
                ActiveProject = _projectService.GetActiveProject();
            }
            catch (AAreaException ex)
            {
                var msgToUser = ex.Message;
                var msgToLog = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msgToUser);
                LogSrv.Instance.Error(msgToLog);
            }
            catch (Exception ex)
            {
                var msgTemplateToUser = ResourceEmbeddedSrv.Instance.GetResource("BL_EXCEPT_UNEXPECTED_TMPLT");
                var msgToLog = ExceptionMsg.GetMsg(ex);
                PageMngr.SetActivePage<NotificationPage>(msgTemplateToUser);
                LogSrv.Instance.Error(msgToLog);
            }
        }

        private void OpenSettings()
        {
            // The window is modeless and owned by the main Revit window, so Show returns at once.
            // The wizard opens only later, from the Closed handler.
            var window = new WelcomeToProjCreationWindow();
            window.Owner = RevitWindowHandler.GetRevitWindow();
            window.Show();

            window.Closed += (s, e) =>
            {
                ShowProjectCreationWizard();
            };
        }


        /// <summary>
        /// Открытие окна мастера создания проекта ADRVT
        /// </summary>
        private void ShowProjectCreationWizard()
        {
            // Passes null as the argument to ShowWindow.
            var window = _applicationDialogsService.ShowWindow<ProjectCreationWizardWindow>(null);

            // Runs as the wizard starts closing. If no active project exists yet, the current page
            // stays as it is.
            window.Closing += (sender, arg) =>
            {
                try
                {
                    ProjectPM activeProject = _projectService.GetActiveProject();
                    if (activeProject != null)
                    {
                        PageMngr.SetActivePage<TreeViewPage>(null);
                    }
                }
                catch (AAreaException ex)
                {
                    var msgToUser = ex.Message;
                    var msgToLog = ExceptionMsg.GetMsg(ex);
                    PageMngr.SetActivePage<NotificationPage>(msgToUser);
                    LogSrv.Instance.Error(msgToLog);
                }
                catch (Exception ex)
                {
                    var msgTemplateToUser = ResourceEmbeddedSrv.Instance.GetResource("BL_EXCEPT_UNEXPECTED_TMPLT");
                    var msgToLog = ExceptionMsg.GetMsg(ex);
                    PageMngr.SetActivePage<NotificationPage>(msgTemplateToUser);
                    LogSrv.Instance.Error(msgToLog);
                }
            };
        }
    }
}
