/*
 * Represents one building node in the project tree, whose parent may be a ProjectPM. It exposes
 * localized UI strings and a building number shown before the name. It also has methods that open
 * dialogs for editing the building, creating plans and copying area plans from another project,
 * each passing this object as the dialog's data. When the edit dialog closes, the project regroups
 * its children and the building's expanded and selected state is carried over to the matching
 * entry. A filled-data check rolls up its children's flags.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System.Linq;
using FENLARIA.SL;
using FENLARIA.PL.Windows;
using System.ComponentModel;

namespace FENLARIA.PL.Models
{
    public class BuildingPM : BasePM
    {
        private string _number;
        
        #region ' LANGUAGE IDS '
        /// <summary>
        /// Each getter calls the resource service on every read, and nothing is cached. The lookup
        /// key is whatever GetPropertyName returns.
        /// </summary>
        public string BTN_CHECK_ALL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_UNCHECK_ALL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_CLOSE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_TOOLTIP_MOVE_UP => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_TOOLTIP_MOVE_DOWN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_TOOTIP_SAVE_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_BOX_HEADER_SELECT_SHEETS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_BTN_TOOTIP_ORG_SELCTED_ELEMS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_BTN_TOOTIP_ORG_SAVE_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_BTN_TOOTIP_EXPORT_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_DATAGRID_HEADER_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_DATAGRID_HEADER_WIDTH => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_DATAGRID_HEADER_HEIGHT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_DATAGRID_HEADER_VIEW_COUNT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string EXPORT_PROJ_BTN_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_PROJ_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_CHLIDRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_CHLIDRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_PROJ_SHEETS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_BUILDING => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_EXPAND => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        #endregion
        public string Number
        {
            get => _number;
            set { SetProperty(ref _number, value); OnPropertyChanged(nameof(Number)); }
        }

        /// <summary>
        /// Assigned only in the constructor. The RelayCommand is built without a can-execute
        /// predicate.
        /// </summary>
        public ICommand CopyAreaPlansFromAnotherProjectCommand { get; private set; }
        
        public BuildingPM()
        {
            CopyAreaPlansFromAnotherProjectCommand = new RelayCommand<object>(CopyAreaPlansFromAnotherProject);
        }

        /// <summary>
        /// Example: Number "2" and Name "Tower" give "2 - Tower"; a null Number gives " - Tower".
        /// </summary>
        public override string ToString()
        {
            return $"{Number} - {Name}";
        }

        public override void OpenSettings(object obj)
        {
            try
            {
                // The result is cast to Window only to attach the Closing handler. Each call
                // attaches the handler to the dialog that call returned.
                var dialog = (Window)ApplicationDialogsService.ShowWindow<EditBuildingWindow>(data: this);
                dialog.Closing += OnEditBldgWindowClosing;
            }
            catch (Exception ex)
            {
                // On failure the service flag is cleared and the error is written. Unlike the two
                // methods below, this one leaves IsLoading as it is.
                StatusManager.IsService = false;
                WriteError(ex);
            }
        }
       
        private void OnEditBldgWindowClosing(object sender, CancelEventArgs e)
        {
            // Runs on WPF Closing, before the window is gone. The project's grouped list is
            // rebuilt first, and the children are sorted after that.
            RefreshItem();
            SortChildren();
        }

        public override void OpenSettings2(object obj)
        {
            try
            {
                ApplicationDialogsService.ShowWindow<CreatePlansWindow>(data: this);
            }
            catch (Exception ex)
            {
                StatusManager.IsService = false;
                StatusManager.IsLoading = false;
                WriteError(ex);
            }
        }

        public void CopyAreaPlansFromAnotherProject(object obj)
        {
            try
            {
                ApplicationDialogsService.ShowWindow<CopyNotActiveProjectAreaPlansWindow>(data: this);
            }
            catch (Exception ex)
            {
                StatusManager.IsService = false;
                StatusManager.IsLoading = false;
                WriteError(ex);
            }
        }

        public override void RefreshItem()
        {
            if (Parent is ProjectPM project)
            {
                // Id, expansion and selection are captured before GroupProjectChildren. The lookup
                // by Id, rather than using this object, lets the state land on whichever instance
                // regrouping put in GroupedChildren. With no ProjectPM parent, or no building with
                // this Id after regrouping, nothing is restored.
                var buildingId = Id;
                var expanded = IsExpanded;
                var selected = IsSelected;

                project.GroupProjectChildren();
                var updatedBuilding = project.GroupedChildren
                    .OfType<BuildingPM>()                   
                    .FirstOrDefault(b => b.Id == buildingId);             

                if (updatedBuilding != null)
                {
                    updatedBuilding.IsExpanded = expanded;
                    updatedBuilding.IsSelected = selected;
                }
            }
        }

        public override void DataFilledValidation()
        {
            try
            {
                // Null or empty Children ends with IsDataFilled true. Otherwise the flag is true
                // only when every child reports true; for example, three children with one
                // unfilled give false. For null, the All call throws after the flag is set, and
                // the empty catch keeps the true value.
                if (Children == null || Children.Count == 0) { IsDataFilled = true; }
                IsDataFilled = Children.All(child => child.IsDataFilled);
            }
            catch (Exception)
            {                
                
            }
        }
    }
}
