/*
 * Presentation model for one project node in a tree view. It holds the project's area-schema data,
 * a grouped view of its children (buildings with their area plans, then the sheet collection) and
 * the warnings found by checking it. Commands created in the constructor open dialogs for renaming
 * the project, creating buildings, creating or copying area plans and numbering apartments, and
 * several dialogs refresh the tree or the item when they close. GroupProjectChildren rebuilds
 * GroupedChildren from Children and Data, so it must run after both are set; the expand, collapse,
 * data-filled and sheet members read that grouped view. CheckProject rebuilds Warnings by
 * validating the whole subtree, and IsValidToExport reads those warnings.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FENLARIA.BL.Models;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Mappers;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Windows;
using FENLARIA.SL;

namespace FENLARIA.PL.Models;

[SupportedOSPlatform("windows7.0")]
public class ProjectPM : BasePM, System.ComponentModel.IDataErrorInfo
{
   #region &&&&&&&&&& Fields

   /// <summary>
   /// Name being edited in the rename dialog; OpenEdit seeds it from Name and the indexer validates
   /// it.
   /// </summary>
   private string _NewName;
   private AreaSchemaDataPM _Data;
   private ObservableCollection<WarningPM> _Warnings;
   private ObservableCollection<BasePM> _GroupedChildren;

   #endregion

   #region &&&&&&&&&& Locale Props

   /// <summary>
   /// Each localized string is fetched from ResourceEmbeddedSrv on every read, keyed by
   /// GetPropertyName().
   /// </summary>
   public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

   public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

   public string EDIT_AREA_SCHM_BOX_HEADER_SET_PROJ_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string EDIT_AREA_SCHM_TEXT_WATERMARK_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

   public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_PROJ_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_AREA_PLANS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COPY_PLANS_ANOTHER_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_SET_APART_NUM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_CHLIDRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_CHLIDRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

   public string WRN_IMAGE_CLICK_TO_SHOW_WRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());


   //Тултипы:
   public string TREE_VIEW_PAGE_IMG_TOOLTIP_CREATE_AREA_PLANS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_IMG_TOOLTIP_CREATE_AREA_PLANS_DBL_CLICK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_IMG_TOOLTIP_ACTIVE_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_EXPAND => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

   public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PROJ_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_TEXT_TOOLTIP_DBL_CLICK_PROJ_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
   public string TREE_VIEW_PAGE_TEXT_TOOLTIP_MUNI_TYPE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName()); 
   public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PROJ_ELEVATION_BASE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

   #endregion

   #region &&&&&&&&&& Cosntructors

   /// <summary>
   /// EditProjectCommand is the only asynchronous command; the others run their handlers
   /// synchronously.
   /// </summary>
   public ProjectPM()
   {
      CopyAreaPlansFromAnotherProjectCommand = new RelayCommand<object>(CopyAreaPlansFromAnotherProject);
      OpenEditProjectCommand = new RelayCommand<object>(OpenEdit);
      EditProjectCommand = new AsyncRelayCommand<object>(Edit);
      OpenBuildingsSettingsCommand = new RelayCommand<object>(OpenBuildingSettings);
      CreateNewBuildingCommand = new RelayCommand(CreateNewBuilding);

      // The handler is attached to this object's own PropertyChanged, so it sees every
      // notification raised below, including the extra one each setter raises.
      PropertyChanged += OnDataPropertyChanged;
   }

   #endregion

   #region &&&&&&&&&& Props

   public string NewName
   {
      get => _NewName;
      set
      {
         // SetProperty is followed by an unconditional OnPropertyChanged, so listeners are
         // notified even when the assigned value is unchanged.
         SetProperty(ref _NewName, value);
         OnPropertyChanged(nameof(NewName));
      }
   }

   public AreaSchemaDataPM Data
   {
      get => _Data;
      set
      {
         SetProperty(ref _Data, value);
         OnPropertyChanged(nameof(Data));
      }
   }


   public ObservableCollection<WarningPM> Warnings
   {
      get => _Warnings;
      set
      {
         SetProperty(ref _Warnings, value);
         OnPropertyChanged(nameof(Warnings));
      }
   }


   public ObservableCollection<BasePM> GroupedChildren
   {
      get => _GroupedChildren;
      set
      {
         SetProperty(ref _GroupedChildren, value);
         OnPropertyChanged(nameof(GroupedChildren));
      }
   }

   /// <summary>
   /// Builds a new collection on every read from the SheetCollectionPM entries of GroupedChildren,
   /// or an empty one when GroupedChildren is null. Adding to or removing from the returned
   /// collection does not change GroupedChildren.
   /// </summary>
   public ObservableCollection<SheetCollectionPM> GroupedSheets
   {
      get
      {
         var grouped =
             GroupedChildren?
             .OfType<SheetCollectionPM>() ??
             Enumerable.Empty<SheetCollectionPM>();

         return new ObservableCollection<SheetCollectionPM>(grouped);
      }
   }

   /// <summary>
   /// Adds up the child counts of the grouped sheet collections, counting a collection with null
   /// Children as zero; for example, collections with 3 and 4 sheets give 7.
   /// </summary>
   public int TotalSheets
   {
      get
      {
         var groupedSheets = GroupedSheets;

         return groupedSheets?
             .OfType<SheetCollectionPM>()
             .Sum(sheetCollection => sheetCollection.Children?.Count ?? 0)
             ?? 0;
      }
   }



   #endregion

   #region &&&&&&&&&& Commands

   public ICommand CopyAreaPlansFromAnotherProjectCommand { get; private set; }
   public ICommand OpenEditProjectCommand { get; protected set; }
   public ICommand EditProjectCommand { get; protected set; }
   public ICommand OpenBuildingsSettingsCommand { get; protected set; }
   public ICommand CreateNewBuildingCommand { get; protected set; }

   #endregion

   #region &&&&&&&&&& Validations

   /// <summary>
   /// Only NewName can produce an error message. An invalid name returns the validator's text and
   /// clears IsVerified without calling Validate. Every other column, and a valid name, goes
   /// through Validate, so any binding query re-evaluates IsVerified from NewName. An empty string
   /// means no error.
   /// </summary>
   public string this[string columnName]
   {
      get
      {
         if (columnName == nameof(NewName))
         {
            var b = RevitNamingValidator.IsValidRevitName(NewName, out var error);

            if (!b)
            {
               IsVerified = false;
               return error;
            }
         }

         Validate();

         return string.Empty;
      }
   }

   /// <summary>
   /// Runs the same Revit name check as the indexer but discards the error text and keeps only the
   /// pass or fail result.
   /// </summary>
   private void Validate()
   {
      IsVerified = isValid();

      bool isValid()
      {
         var isvalid = RevitNamingValidator.IsValidRevitName(NewName, out var error);

         return isvalid;
      }
   }

   /// <summary>
   /// Object-level error is always empty; all messages come from the per-property indexer.
   /// </summary>
   public string Error => string.Empty;

   #endregion

   #region &&&&&&&&&& Commands

   /// <summary>
   /// Acts only when given a Page. After the user confirms a message that embeds the project Name,
   /// the project is deleted by Id inside a transaction group named from resources. Because the
   /// method is async void, callers cannot await it, and every exception is caught here and passed
   /// to WriteError.
   /// </summary>
   public override async void RemoveItem(object obj)
   {
      if (!(obj is Page page)) return;

      try
      {
         string message = $"{ResourceEmbeddedSrv.Instance.GetResource("Wrn_AreYouWantDeleteAreaPlanCollection")}" +
                          $"\n" +
                          $"\"{Name}{ResourceEmbeddedSrv.Instance.GetResource("Wrn_DeleteAreaPlanCollectionPageContinues")}" +
                          $"\n";

         var confirm = await ConfirmActionHelper.ShowConfirmPage(message);

         if (confirm)
         {
            await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("SetupGroupTransactionDeleteProject"), action);
         }
      }
      catch (Exception ex)
      {
         WriteError(ex);
      }

      // Local function handed to the transaction helper so the delete runs inside the group.
      async Task action()
      {
         await ProjectService.Delete(Id);
      }

   }
   /// <summary>
   /// Returns early when there are no children or every child is virtual. Otherwise it recurses
   /// through each non-virtual entry of Children, which reaches the area plans and sheets. It then
   /// marks each non-virtual grouped entry as expanded without recursing, which opens the building
   /// nodes. A null entry in GroupedChildren is skipped.
   /// </summary>
   public override void ExpandAllChildren()
   {
      if (Children == null) return;

      if (Children.All(x => x.IsVirtual)) return;

      IsExpanded = true;

      foreach (var child in Children)
      {
         if (child == null || child.IsVirtual) continue;

         child.ExpandAllChildren();
      }

      foreach (var child in GroupedChildren)
      {
         if (child == null || child.IsVirtual) continue;

         child.IsExpanded = true;
      }
   }

   /// <summary>
   /// Mirror of ExpandAllChildren, with the same early returns, recursion through Children and flat
   /// pass over GroupedChildren.
   /// </summary>
   public override void CollapseAllChildren()
   {
      if (Children == null) return;

      if (Children.All(x => x.IsVirtual)) return;

      IsExpanded = false;

      foreach (var child in Children)
      {
         if (child == null || child.IsVirtual) continue;

         child.CollapseAllChildren();
      }

      foreach (var child in GroupedChildren)
      {
         if (child == null || child.IsVirtual) continue;

         child.IsExpanded = false;
      }
   }

   /// <summary>
   /// Rebuilds GroupedChildren from scratch. With IsShowEmptyBuildings on, every building in
   /// Data.Buildings appears, and plans whose Building matches no building id are left out. With it
   /// off, only buildings that have plans appear, and an unknown id gets a placeholder. Example:
   /// plans A(b1), B(b2), C(b1) with buildings b1, b2 and b3. With the setting off this gives
   /// b1[A,C] and b2[B]. With it on it gives b1[A,C], b2[B] and an empty b3.
   /// </summary>
   public void GroupProjectChildren()
   {
      // Deferred query over Children; the first branch re-enumerates it once per building.
      var areaplans = Children.Where(x => x is BaseAreaPlanPM).Cast<BaseAreaPlanPM>();

      // The previous groups are kept only to copy each building's IsExpanded, so regrouping keeps
      // what the user had open; buildings not found there start collapsed.
      var oldGroups = GroupedChildren;

      GroupedChildren = new ObservableCollection<BasePM>();

      if (ApplicationSettingsService.ApplicationSettings.IsShowEmptyBuildings)
      {
         foreach (var building in Data.Buildings)
         {
            GroupedChildren.Add(building);
         }

         foreach (var building in Data.Buildings)
         {
            building.Children = new ObservableCollection<BasePM>();

            foreach (var areaplan in areaplans)
            {
               if (areaplan.Building == building.Id)
               {
                  building.Children.Add(areaplan);
               }
            }
            var oldbuilding = oldGroups?.FirstOrDefault(g => g?.Id == building?.Id) as BuildingPM;

            building.Parent = this;
            building.IsExpanded = oldbuilding?.IsExpanded ?? false;
         }
      }
      else
      {
         // GroupBy yields groups in the order their key first appears among the area plans, so
         // buildings follow plan order, not Data.Buildings order.
         foreach (var building in areaplans
            .GroupBy(x => x.Building)
            .Select(x =>
            {
               var building = Data.Buildings.FirstOrDefault(y => y.Id == x.Key);

               // Plans whose Building id has no match are gathered under a new collapsed
               // placeholder with Id "null" and empty name and number.
               if (building == null)
               {
                  return new BuildingPM
                  {
                     Id = "null",
                     Name = string.Empty,
                     Number = string.Empty,
                     Children = new ObservableCollection<BasePM>(x),
                     Parent = this,
                     IsExpanded = false,
                  };
               }

               var oldbuilding = oldGroups?.FirstOrDefault(g => g?.Id == building?.Id) as BuildingPM;
               building.Parent = this;
               building.IsExpanded = oldbuilding?.IsExpanded ?? false;
               building.Children = new ObservableCollection<BasePM>(x);
               return building;


            }))
         {
            GroupedChildren.Add(building);
         }
      }

      // Appends the first SheetCollectionPM in Children. If there is none, null is appended, which
      // the expand, collapse and data-filled loops skip.
      GroupedChildren.Add(Children.FirstOrDefault(x =>
      {
         return x is SheetCollectionPM;
      }));

      OnPropertyChanged(nameof(Children));
      OnPropertyChanged(nameof(GroupedChildren));
   }

   /// <summary>
   /// A null GroupedChildren leaves IsDataFilled unchanged. Otherwise the result is true only when
   /// every non-null grouped entry is filled, and All also gives true for an empty collection.
   /// </summary>
   public override void DataFilledValidation()
   {
      if (GroupedChildren == null) return;

      if (GroupedChildren.Count == 0)
      {
         IsDataFilled = true;
      }

      IsDataFilled = GroupedChildren.All(child => child == null || child.IsDataFilled);
   }

   /// <summary>
   /// Hashes the business model before showing the settings window. When the window closes,
   /// automatic validation runs if enabled, and the tree for the Page is refreshed when the hash
   /// changed or the active project's Id differs from this one. Exceptions thrown inside the
   /// Closing handler happen later and are outside this try.
   /// </summary>
   public override void OpenSettings(object obj)
   {
      if (!(obj is Page p)) return;
      try
      {
         var oldModel = this.ToBuisiness();
         var oldHash = ComparerHelper.GetHash(oldModel);

         var window = ApplicationDialogsService.ShowWindow<ProjectSettigsWindow>();
         window.Closing += Window_Closing;

         void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs arg)
         {
            if (ApplicationSettingsService.ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
            {
               Validation();
            }

            var project = ProjectService.GetActiveProject();

            var newModel = this.ToBuisiness();
            var newHash = ComparerHelper.GetHash(newModel);

            if (!oldHash.Equals(newHash) || project.Id != Id)
            {
               RefreshTree(p);
            }


         }

      }
      catch (Exception ex)
      {
         StatusManager.IsService = false;
         StatusManager.IsLoading = false;

         WriteError(ex);
      }
   }

   /// <summary>
   /// The Page argument only gates the call; the create-plans window is shown without it.
   /// </summary>
   public override void OpenSettings2(object obj)
   {
      if (!(obj is Page p)) return;
      try
      {
         var window = ApplicationDialogsService.ShowWindow<CreatePlansWindow>();
      }
      catch (Exception ex)
      {
         StatusManager.IsService = false;
         StatusManager.IsLoading = false;

         WriteError(ex);
      }
   }

   /// <summary>
   /// Collects every BaseAreaPM descendant of this project and hands them to the
   /// apartment-numbering view model.
   /// </summary>
   public override void OpenSettings3(object obj)
   {
      if (!(obj is Page p)) return;

      try
      {
         var child = InheritanceHelper.GetAllChildren<BaseAreaPM>(this);

         var window = ApplicationDialogsService.ShowWindow<SetAreaApartamentNumberWindow>(new SetAreaApartmetViewModel(child), null);
      }
      catch (Exception ex)
      {
         StatusManager.IsService = false;
         StatusManager.IsLoading = false;

         WriteError(ex);
      }
   }

   /// <summary>
   /// Needs the dialog Window as parameter. A blank NewName returns without closing it. Name is
   /// updated locally only after the service call succeeds, and the window closes in finally even
   /// when renaming fails.
   /// </summary>
   private async Task Edit(object obj)
   {
      if (!(obj is Window window)) return;

      if (string.IsNullOrWhiteSpace(NewName)) return;

      try
      {
         await ProjectService.SetProjectName(this, NewName);
         Name = NewName;
      }
      catch (Exception ex)
      {
         WriteError(ex);
      }
      finally
      {
         window.Close();
      }
   }

   /// <summary>
   /// Finds the window that owns the clicked control, copies the current Name into NewName so the
   /// dialog starts from it, and shows the edit dialog with this model and that owner.
   /// </summary>
   private void OpenEdit(object a)
   {
      if (!(a is UserControl c)) return;

      var window = c.FindParent<Window>();

      NewName = Name;

      var mm = ApplicationDialogsService.ShowWindow<EditAreaSchemaWindow>(this, window);
   }

   private void OpenBuildingSettings(object a)
   {
   }

   /// <summary>
   /// When the create-building window closes, the item is refreshed and its children re-sorted.
   /// </summary>
   public void CreateNewBuilding()
   {
      try
      {
         var window = ApplicationDialogsService.ShowWindow<CreateBuildingWindow>();

         window.Closing += Window_Closing;

         void Window_Closing(object sender, System.ComponentModel.CancelEventArgs a)
         {
            RefreshItem();
            SortChildren();
         }
      }
      catch (Exception ex)
      {
         StatusManager.IsService = false;

         WriteError(ex);
      }
   }

   #endregion

   #region &&&&&&&&&& Methods

   /// <summary>
   /// Runs base validation first, then replaces Exceptions with the business model's Valid()
   /// results. IsVerified is true only when there are none, and the messages are joined one per
   /// line.
   /// </summary>
   public override void Validation()
   {
      base.Validation();

      Exceptions = new ObservableCollection<Exception>(this.ToBuisiness().Valid());

      IsVerified = !Exceptions.Any();

      ExceptionMessages = string.Join("\n", Exceptions.Select(x => x.Message));
   }

   /// <summary>
   /// The Page argument only gates the call; the copy window is shown without it.
   /// </summary>
   public void CopyAreaPlansFromAnotherProject(object obj)
   {
      if (!(obj is Page p)) return;

      try
      {
         var window = ApplicationDialogsService.ShowWindow<CopyNotActiveProjectAreaPlansWindow>();
      }
      catch (Exception ex)
      {
         StatusManager.IsService = false;
         StatusManager.IsLoading = false;

         WriteError(ex);
      }
   }

   /// <summary>
   /// Sorts each child's subtree first, then orders this level. All BaseAreaPlanPM come first, by
   /// GetSortKey(); the rest follow by Name. Children is replaced with a new collection rather than
   /// reordered in place. GroupedChildren is not rebuilt here.
   /// </summary>
   public override void SortChildren()
   {
      foreach (var child in Children)
      {
         child.SortChildren();
      }

      var sorted = Children
          // Упорядочиваем по группе: сначала все BaseAreaPlanPM, потом все прочие
          .OrderBy(x => x is not BaseAreaPlanPM)
          .ThenBy(x => x is BaseAreaPlanPM area
              ? (0, (object)area.GetSortKey())
              : (1, (object)x.Name));

      Children = new ObservableCollection<BasePM>(sorted);
   }

   /// <summary>
   /// Проверяет является ли проект валидным для экспорта
   /// </summary>
   /// <returns></returns>
   public bool IsValidToExport()
   {
      // Matches warnings by their localized message text, so Warnings must already have been
      // filled by CheckProject.
      if (Warnings.Any(x => x.Exception.Message == ResourceEmbeddedSrv.Instance.GetResource("Wrn_NoAreaPlansFound")
                            || x.Exception.Message == ResourceEmbeddedSrv.Instance.GetResource("Wrn_InvalidAreaPlansMuniCode")))
      {
         return false;
      }

      return true;
   }

   /// <summary>
   /// Starts from an empty Warnings list and clears the service's warning marks before walking the
   /// tree from this project. A failure is only logged, leaving whatever warnings were collected.
   /// </summary>
   public void CheckProject()
   {
      try
      {
         Warnings = new ObservableCollection<WarningPM>();

         ProjectService.ClearWarningMarks();

         Check_Children(this);
      }
      catch (Exception e)
      {
         LogSrv.Instance.Error(e.Message);
      }
   }

   /// <summary>
   /// Depth-first walk over Children, not GroupedChildren. Null and virtual nodes are skipped
   /// together with their subtrees. Each validation exception becomes a WarningPM tied to its node,
   /// and a failure in one child's subtree is logged while its siblings are still checked.
   /// </summary>
   private void Check_Children(BasePM child)
   {
      if (child == null) return;

      if (child.IsVirtual) return;

      child.Validation();

      if (child.Exceptions?.Count > 0)
      {
         foreach (var i in child?.Exceptions)
         {
            var d = new WarningPM(child, i);
            Warnings.Add(d);
         }
      }

      if (child.Children != null)
      {
         foreach (var i in child.Children)
         {

            try
            {
               Check_Children(i);
            }
            catch (Exception e)
            {
               LogSrv.Instance.Error(e.Message);
            }

         }
      }
   }
   #endregion
}
