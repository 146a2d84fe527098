/*
 * Presentation model for one area node. It sits under a plan parent in the tree and in the flat
 * grid. It stores the export fields and sends show, remove, double-click and refresh actions to
 * ViewsManager and ProjectService. It validates itself by mapping to a business model, and it
 * turns its values into strings per column for grid display, filtering and export. Validation
 * fills Exceptions, IsVerified and ExceptionMessages. StatusColumn and WarningDoubleClick then
 * read that state, so their results are only current after Validation has run.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using FENLARIA.DL.Models;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Helpers;
using FENLARIA.BL.Models;
using FENLARIA.Exceptions;
using System.Collections.ObjectModel;
using FENLARIA.PL.Models.Enums;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.Mappers;

namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Base representation model for Area Page
    /// </summary>
    public class BaseAreaPM : BasePM
    {
        /// <summary>
        /// Backing fields for the export properties below. Those setters assign directly and raise
        /// no change notification, unlike Number, Area and the two colour properties.
        /// </summary>
        private string _codeNew;
        private string _codePrev;
        private double _areaByUser;
        private string _asset;
        private double _height_1;
        private double _height_2;
        private string _appartmenNum;
        private double _areaIdNum;
        private string _apartment;
        private double _height;
        private string _heter;
        private string _buildingName;
        private string _buildingNumber;
        private string _number;
        private double _area;
        private string _hexColorNew;
        private string _hexColorPrev;

        /// <summary>
        /// All three commands are created in the constructor. SetMuniCodeByName returns a completed
        /// task in this class, so its command does nothing unless a derived model overrides it.
        /// </summary>
        public ICommand SetAreaNameByCodeCommand { get; private set; }
        public ICommand SetMuniCodeByNameCommand { get; private set; }
        public ICommand WarningDoubleClickCommand { get; private set; }

        /// <summary>
        /// Данное свойство нужно для отображения в гриде плоских помещений
        /// кроме этого оно используется в экспорте экселя
        /// Исh за чего в методе GetPropByName() для конкретных свойств приходится указывать значение вручную
        /// </summary>
        public string FloorName => Parent.Name;

        /// <summary>
        /// The status image of the row; the table groups by it.
        /// </summary>
        public string StatusColumn => GetPropByName(ColumnName.StatusColumn);

        #region Props for Export

        /// <summary>
        /// Код помещения из предоставленного здания
        /// </summary>
        public virtual string CodeNew { get => _codeNew; set => _codeNew = value; }

        /// <summary>
        /// Код помещения из архива
        /// </summary>
        public virtual string CodePrev { get => _codePrev; set => _codePrev = value; }

        /// <summary>
        /// Площадь помещения, введенная пользователем
        /// </summary>
        public virtual double AreaByUser { get => _areaByUser; set => _areaByUser = value; }

        /// <summary>
        /// Наименование помещения
        /// </summary>
        public virtual string Asset { get => _asset; set => _asset = value; }

        /// <summary>
        /// Высота помещения 1
        /// </summary>
        public virtual double Height_1 { get => _height_1; set => _height_1 = value; }

        /// <summary>
        /// Высота помещения 2
        /// </summary>
        public virtual double Height_2 { get => _height_2; set => _height_2 = value; }

        /// <summary>
        /// Номер квартиры
        /// </summary>
        public virtual string AppartmentNum { get => _appartmenNum; set => _appartmenNum = value; }

        /// <summary>
        /// Id номер площади
        /// </summary>
        public virtual double AreaIdNum { get => _areaIdNum; set => _areaIdNum = value; }

        /// <summary>
        /// Помещение - Квартира
        /// </summary>
        public virtual string Apartment { get => _apartment; set => _apartment = value; }

        /// <summary>
        /// Высота 
        /// </summary>
        public virtual double Height { get => _height; set => _height = value; }

        /// <summary>
        /// Хетер
        /// </summary>
        public virtual string Heter { get => _heter; set => _heter = value; }

        /// <summary>
        /// Наименование здания
        /// </summary>
        public virtual string BuildingName { get => _buildingName; set => _buildingName = value; }

        /// <summary>
        /// Номер здания
        /// </summary>
        public virtual string BuildingNumber { get => _buildingNumber; set => _buildingNumber = value; }

        #endregion

        #region Resources
        /// <summary>
        /// Each getter calls ResourceEmbeddedSrv with the key returned by GetPropertyName() on
        /// every read. Nothing is cached here, so the text follows whatever the resource service
        /// returns at binding time.
        /// </summary>
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_SHOW_ON_VIEW => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_AREA_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REFRESH => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_REMOVE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_AREA_NAME_BY_CODE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CODE_BY_AREA_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string WRN_IMAGE_WARNINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string WRN_IMAGE_CLICK_TO_SHOW_WRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string AREA_IMG_TOOLTIP_AREA => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_SHOW_AREA_ON_PLAN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_DBL_CLICK_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        #endregion

        #region Props from AArea
        public string Number
        {
            get => _number; set
            {
                SetProperty(ref _number, value);
                OnPropertyChanged();
            }
        }
        public double Area
        {
            get => _area; set
            {
                SetProperty(ref _area, value);
                OnPropertyChanged();
            }
        }

        public string HexColorNew
        {
            get => _hexColorNew; set
            {
                SetProperty(ref _hexColorNew, value); OnPropertyChanged();
            }
        }
        public string HexColorPrev
        {
            get => _hexColorPrev; set
            {
                SetProperty(ref _hexColorPrev, value); OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// The commands wrap the async methods of this instance, so every row in the tree or grid
        /// carries its own command objects.
        /// </summary>
        public BaseAreaPM()
        {
            SetAreaNameByCodeCommand = new AsyncRelayCommand(SetAreaNameByCode);
            SetMuniCodeByNameCommand = new AsyncRelayCommand(SetMuniCodeByName);
            WarningDoubleClickCommand = new AsyncRelayCommand<object>(WarningDoubleClick);
        }

        /// <summary>
        /// Данный метод нужен для переопределения метода OpenSettings, с правками для экспорта
        /// Проблема: метод каждый раз сбрасывал экспортируемые свойства
        /// </summary>
        /// <param name="obj"></param>
        public override void OpenSettings(object obj)
        {
            // Any argument that is not a Page is ignored. The settings window then opens for every
            // selected area, not only this one.
            if (obj is not Page page) return;
            OpenMyAreaSettings(page);
        }

        /// <summary>
        /// Метод отображает область (1-ну или множество)
        /// </summary>
        /// <param name="obj"></param>
        public async override void ShowItem(object obj)
        {
            try
            {
                // The selection is gathered across the whole active project, not only across this
                // area's plan.
                ObservableCollection<BaseAreaPM> selectedItems = GetSelectedAreas();

                // With zero or one selected area, only this area is shown, even when the single
                // selected area is a different one.
                if(selectedItems.Count == 1 || selectedItems.Count == 0)
                {
                    await ViewsManager.ShowElementOnView(Parent.Id, Id);
                    return;
                }
                else if(selectedItems.Count > 1)
                {
                    // The group is shown only when this area is part of the selection.
                    // Double-clicking an unselected row while others are selected shows just that
                    // row. All ids are shown against this area's Parent.Id.
                    if (selectedItems.Contains(this))
                    {
                        List<string> SelectedAreasI = selectedItems.Select(area => area.Id).ToList();
                        await ViewsManager.ShowElementsOnView(Parent.Id, SelectedAreasI);
                    }
                    else
                    {
                        await ViewsManager.ShowElementOnView(Parent.Id, Id);
                    }
                    return;
                }
                else
                {
                    throw new Exception("\n" + "Ошибка при поиске выбранных помещений. Вы пытаетесь отобразить на виде -1 помещений!" + "\n" + "Пояснение: вы пытаетесь отобразить на виде -1 помещений!" + "\n");
                }
            }
            catch (Exception e)
            {
                // Because the method is async void, an exception would otherwise escape to the
                // synchronization context. Here it is reported through WriteError instead.
                WriteError(e);
            }
        }

        /// <summary>
        /// Удаляет помещение или помещения
        /// </summary>
        public async override void RemoveItem(object obj)
        {
            // Only a Page argument starts deletion. Other callers get no effect.
            if (obj is not Page) return;

            try
            {
                var selectedItems = this.GetSelectedItems<BaseAreaPM>();
                // The selection is passed to ViewsManager before the confirmation prompt, so the
                // selection there matches the list named in the question.
                await ViewsManager.SelectElements(selectedItems.Select(x => x.Id).ToList());
                // Names are joined with a comma and a space, for example "A1, A2", and put between
                // the two resource texts of the prompt.
                string removedItems = string.Join(", ", selectedItems.Select(x => x.Name));
                bool actionResult = await ConfirmActionHelper.ShowConfirmPage(
                    $"{ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_TEXT_QUESTION_ACTION_DELETE")}" +
                    $": {removedItems}" +
                    $"{ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_TEXT_QUESTION_ACTION_SELECTED_AREA")} ");
                
                if (actionResult)
                {
                    // The progress total equals the number of selected items. Each Delete call
                    // below advances it by one.
                    StatusManager.StartLong(selectedItems.Count, true);
                    // All deletions run inside one transaction group titled by the resource text,
                    // one ProjectService.Delete per item id.
                    await new TransactionHelper().UsingTransactionGroupAsync(
                        ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_REMOVING_AREAS"), async () =>
                        {
                            foreach (var item in selectedItems)
                            { 
                                await ProjectService.Delete(item.Id);
                                StatusManager.UpdateProgress();
                            }     
                        });
                }

            }
            catch (Exception ex)
            {
                // On failure the loading flag is cleared before the error is written. StopLong in
                // the finally block runs in every case, including when the user declines and
                // StartLong was never called.
                StatusManager.IsLoading = false;
                WriteError(ex);
            }
            finally
            {
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Данный метод выполняет задачу,настроенную пользователем в настройках пр нажатии на элемент
        /// </summary>
        /// <param name="obj"></param>
        public override async void DoubleClick(object obj)
        {
            if (obj is not Page page) return;

            //Получаем событие закрепленное за данным элементом в Application.Settings 
            var eventItem = ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.TreeViewEvents
                .DoubleClickNodeEvents.FirstOrDefault(x => x.Name == NODE_NAME.AREA)?.Event ?? NODE_EVENTS.SHOW;

            // Event values other than SHOW and SETTINGS do nothing.
            if (eventItem == NODE_EVENTS.SHOW)
            {
                try
                {
                    await ViewsManager.ShowElementOnView(Parent.Id, Id);
                }
                catch (Exception ex)
                {
                    WriteError(ex);
                }
            }
            else if (eventItem == NODE_EVENTS.SETTINGS)
            {
                OpenMyAreaSettings(page);
            }
        }

        /// <summary>
        /// Двойное нажатие на предупреждения помещения
        /// </summary>
        /// <param name="obj"></param>
        public async Task WarningDoubleClick(object obj)
        {
            try
            {
                // The check for the inside-red-perimeter warning uses exact message equality with
                // the resource text and takes priority over the contour warnings, so only the area
                // is shown.
                if (Exceptions.Select(x => x.Message).Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_INSIDE_RED_PERIMETR")))
                {
                    ShowItem(obj);
                }
                else if (Exceptions.Select(x => x.Message).Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_MORE_THAN_TWO_CONTOURS")) ||
                    Exceptions.Select(x => x.Message).Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_SELF_INTERSECTION_CONTOUR")) ||
                    Exceptions.Select(x => x.Message).Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_CONTOUR_IS_NOT_CLOSED")) ||
                    Exceptions.Select(x => x.Message).Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_INTERSECTION_OF_CONTOURS")))
                {
                    //Поиск помещения через ошибки, который вызвали подозрение на ошибку
                    List<object> a = Exceptions.Where(x => x.Message.Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_INTERSECTION_OF_CONTOURS"))
                    || x.Message.Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_CONTOUR_IS_NOT_CLOSED"))
                    || x.Message.Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_SELF_INTERSECTION_CONTOUR"))
                    || x.Message.Contains(ResourceEmbeddedSrv.Instance.GetResource("TREE_VIEW_PAGE_HEADER_MORE_THAN_TWO_CONTOURS")))
                    .Cast<AAreaException>().FirstOrDefault()?.Data;

                    // The points are the Data of the first exception whose message contains one of
                    // the four contour texts. That exception is cast to AAreaException, so any
                    // other exception type there throws and is caught below. With no substring
                    // match, a is null.
                    await ProjectService.ShowAreaWarningPoints(Parent.Id, a);
                }
                else
                {
                    // For any other warning the area is shown and its settings are opened. Both
                    // calls are async void and are not awaited, so they proceed independently.
                    ShowItem(obj);
                    OpenMyAreaSettings(obj);
                }
            }
            catch (Exception ex)
            {
                // The logged text is the key string itself, joined directly to the exception
                // message. It is not the resource text.
                LogSrv.Instance.Error("TREE_VIEW_PAGE_HEADER_ERROR_WARNING_DOUBLE_CLICK" + ex.Message);
            }
        }

        public override void Validation()
        {
            // Base validation runs first. If no building is found below, only its result remains
            // and Exceptions keeps its previous contents.
            base.Validation();

            //Получение плана помещения(плоские помещения)
            BuildingPM building = ProjectService.ActiveProject.Data.Buildings
                .ToList().FirstOrDefault(x => x.Name == BuildingName || x.Number == BuildingNumber);
            // The building is the first one whose name or number matches, so a name match on one
            // building can win over a number match on another.
            if (building?.Children == null) return;
            // Every child of the building must be a BaseAreaPlanPM. Otherwise Cast throws here.
            List<BaseAreaPlanBM> areaPlans = building.Children.Cast<BaseAreaPlanPM>().Select(ch => ch.ToBuisiness()).ToList();

            //Конвертация схемы в дочернем виде для дальнейшей проверки помещения через корутину валидации
            var areaPlan = building.ToBuisiness();

            // The validation data holds the building's business model together with all of its
            // plan models. The area's own Valid call checks against them.
            var data = new AreaValidationData(areaPlan, areaPlans);

            // Exceptions is replaced by a new collection rather than updated in place. IsVerified
            // is true only when it is empty, and ExceptionMessages joins the messages with
            // newlines, so "A" and "B" become "A\nB".
            Exceptions = new ObservableCollection<Exception>(AreaMapper.ToBuisiness(this).Valid(data));
            IsVerified = !Exceptions.Any();
            ExceptionMessages = string.Join("\n", Exceptions.Select(x => x.Message));
        }

        public override void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both code properties are re-announced on any data change. The filled state is
            // re-evaluated only when one of the two codes changed.
            OnPropertyChanged(nameof(CodeNew));
            OnPropertyChanged(nameof(CodePrev));
            if (e.PropertyName == nameof(CodeNew) || e.PropertyName == nameof(CodePrev))
            {
                DataFilledValidation();
            }
        }

        public override void DataFilledValidation()
        {
            try
            {
                // When either code is null, nothing runs and IsDataFilled keeps its earlier value.
                if (CodeNew != null && CodePrev != null)
                {
                    // Both codes must be non-empty, and at least one must differ from "_". For
                    // example, CodeNew "_" with CodePrev "12" gives true, while both "_" gives
                    // false.
                    IsDataFilled = !string.IsNullOrEmpty(CodeNew) && !string.IsNullOrEmpty(CodePrev) && (CodeNew != "_" || CodePrev != "_");
                    // The parent re-evaluates its own filled state after every change here. Any
                    // exception in this chain is swallowed.
                    Parent?.DataFilledValidation();
                }
            }
            catch (Exception) { }
        }

        private async void OpenMyAreaSettings(object obj)
        {
            try
            {
                var dialogService = HostApp.GetSrv<IApplicationDialogsService>();
                // Duplicates with the same Id are collapsed, keeping the first occurrence in
                // selection order.
                var selectedItems = new ObservableCollection<BaseAreaPM>(
                    GetSelectedItems<BaseAreaPM>()
                    .GroupBy(x => x.Id)
                    .Select(g => g.First())
                    .ToList());

                // The data argument is a one-element array whose only element is the collection of
                // selected areas.
                var mkLevelSettingsWindow = dialogService.ShowWindow<AreaSettingsWindow>(obj, data: new[] { selectedItems });
                mkLevelSettingsWindow.Closing += (sender, arg) =>
                {
                };
            }
            catch (Exception ex)
            {
                // On failure the service flag is cleared so the status display does not stay in
                // service mode.
                StatusManager.IsService = false;
                WriteError(ex);
            }
        }

        public ObservableCollection<BaseAreaPM> GetSelectedAreas()
        {
            var dialogService = HostApp.GetSrv<IApplicationDialogsService>();

            //Получение всех комнат в проекте
            var rooms = InheritanceHelper.GetAllChildren<BaseAreaPM>(HostApp.GetSrv<IProjectService>().ActiveProject);

            // A new collection is returned on each call. It is empty when nothing is selected.
            return new ObservableCollection<BaseAreaPM>(rooms.Where(x => x.IsSelected).ToList());
        }

        /// <summary>
        /// Данный метод нужен для получения имени помещения через код в поле CodeNew согласно объединенной схеме
        /// </summary>
        private async Task SetAreaNameByCode()
        {
            try
            {
                // Name is overwritten with the Name of the returned object. If the service returns
                // null, the resulting NullReferenceException is caught and written like any other
                // error.
                this.Name = (await ProjectService.GetAreaNameByCode(this)).Name;
            }
            catch (Exception e)
            {
                WriteError(e);
            }
        }

        public virtual Task SetMuniCodeByName()
        {
            return Task.CompletedTask;
        }


        /// <summary>
        /// Проверка совпадения в текущем либо дочернем объекте 
        /// </summary>
        /// <param name="search">Строка поиска</param>
        /// <returns></returns>
        public override bool IsMatchFilter(string search)
        {
            // The base name match is kept and combined with the number match below.
            bool inName = base.IsMatchFilter(search);

            // The number is matched only when the search is not blank and the naming settings show
            // area numbers. The check is a case-insensitive substring test, so "a1" matches "A12".
            bool isMatchNumber = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaNumber
                && Number.ToString().ToLower().Contains(search.ToLower());

            if (isMatchNumber)
            {
                // Ancestors are expanded only for a number match, so the match is visible in the
                // tree.
                ExpandAllParents(this);
            }


            // The result is stored in IsFiltered as well as returned, so bindings can read it.
            IsFiltered = inName || isMatchNumber;
            return IsFiltered;
        }

        public override void RefreshItem()
        {
            //Помещение из бд
            var resreshedArea = ProjectService.UpdateAreaById(this.Id, (BaseAreaPlanPM)Parent);

            //Получение индекса помещения(база/вычисленное), которое нужно обновить в плане помещения
            var indexOf = Parent.Children.IndexOf(Parent.Children
                .FirstOrDefault(x => x.Id == (resreshedArea?.Id ?? this.Id)));

            // If neither the refreshed id nor this id is found among the parent's children, the
            // tree is left unchanged.
            if (indexOf == -1) return;

            // The fresh object from the service takes the same slot, so the order of the children
            // is kept.
            if (resreshedArea != null)
            {
                ////Замена объекта(вычисленного) на найденный в БД, таким образом будет сохранен порядок объектов и сами объекты
                Parent.Children[indexOf] = resreshedArea;

                ////Восстановление состояния, если помещение было например раскрыто
                resreshedArea.IsExpanded = this.IsExpanded;
                // The fresh object starts with its own state, so the expanded and selected flags
                // are copied over from this instance.
                resreshedArea.IsSelected = this.IsSelected;

                // With automatic checking enabled, the new object is validated at once. Otherwise
                // its status stays unverified until the next check.
                if (ApplicationSettingsService.ApplicationSettings.BehavioursSettings.IsAutomaticCheck)
                {
                    resreshedArea.Validation();
                }
            }
            else
            {
                //Удаление элемента, т.к это помещение уже не существует
                Parent.Children.RemoveAt(indexOf);
            }
        }

        public string GetPropByName(ColumnName columnName)
        {
            string value;

            switch (columnName)
            {
                case ColumnName.StatusColumn:
                    // The status column returns an image link, chosen by IsVerified from the last
                    // Validation run.
                    value = IsVerified ? Consts.IMAGE_LINK_GOOD : Consts.IMAGE_LINK;
                    break;
                case ColumnName.AreaPlan:
                    value = Parent.Name;
                    break;
                case ColumnName.Name:
                    value = Name;
                    break;
                case ColumnName.Number:
                    value = Number;
                    break;
                case ColumnName.BuildingNo:
                    value = BuildingNumber;
                    break;
                case ColumnName.FloorName:
                    value = this.FloorName;
                    break;
                case ColumnName.CodeNew:
                    value = this.CodeNew;
                    break;
                case ColumnName.CodePrev:
                    value = this.CodePrev;
                    break;
                case ColumnName.AreaSF:
                    // Numbers use the "0.0" format in the current culture, so 12.345 becomes
                    // "12.3", and the decimal separator may be a comma.
                    value = Area.ToString("0.0");
                    break;
                // Several column kinds (BuildingNo, CommonBuildingNumber and
                // TelAvivBuildingNumber) all map to BuildingNumber.
                case ColumnName.CommonBuildingNumber:
                    value = BuildingNumber;
                    break;
                case ColumnName.CommonAreaByUser:
                    value = AreaByUser.ToString("0.0");
                    break;
                case ColumnName.Asset:
                    value = this.Asset;
                    break;
                case ColumnName.BuildingName:
                    value = this.BuildingName;
                    break;
                case ColumnName.JerusalemAreaByUser:
                    value = AreaByUser.ToString("0.0");
                    break;
                case ColumnName.Height1:
                    value = this.Height_1.ToString("0.0");
                    break;
                case ColumnName.Height2:
                    value = this.Height_2.ToString("0.0");
                    break;
                case ColumnName.AppartmentNum:
                    value = AppartmentNum;
                    break;
                case ColumnName.TelAvivBuildingNumber:
                    value = BuildingNumber;
                    break;
                case ColumnName.AreaIdNum:
                    value = this.AreaIdNum.ToString("0.0");
                    break;
                case ColumnName.Apartment:
                    value = this.Apartment;
                    break;
                case ColumnName.Heter:
                    value = this.Heter;
                    break;
                case ColumnName.Height:
                    value = this.Height.ToString("0.0");
                    break;
                // An unknown column yields an empty string rather than an error.
                default:
                    value = string.Empty;
                    break;
            }

            // Null values become empty strings, so callers can use ToLower and Contains on the
            // result without a null check.
            if (value == null)
            {
                value = string.Empty;
            }

            return value;
        }

        public bool IsMatchFilter(ColumnName columnName, string searchQuery, Dictionary<ColumnName, List<string>> selectedFilterColumns)
        {
            // Both conditions must hold. The first is an empty search or a case-insensitive
            // substring match. The second is an empty filter dictionary, or this column's list
            // containing the exact cell value. For example, search "ab" with value "Lab" and
            // filters {Name: ["Lab"]} gives true. Filters that lack this column give false.
            if ((string.IsNullOrEmpty(searchQuery) || GetPropByName(columnName).ToLower().Contains(searchQuery.ToLower())) &&
                (selectedFilterColumns.Count == 0 || (selectedFilterColumns.ContainsKey(columnName) && selectedFilterColumns[(columnName)].Contains(GetPropByName(columnName)))))
            {
                return true;
            }
            return false;
        }

        public bool IsMatchFilterByText(ColumnName columnName, string searchQuery)
        {
            // searchQuery must not be null, because ToLower is called on it. An empty query
            // matches every value.
            if (GetPropByName(columnName).ToLower().Contains(searchQuery.ToLower()))
            {
                return true;
            }
            return false;
        }

        public bool IsMatchFilterByColumn(ColumnName columnName, List<string> selectedFilterColumnItems)
        {
            // This is an exact, case-sensitive list membership test on the formatted value, so
            // "12.3" does not match "12.30".
            if (selectedFilterColumnItems.Contains(GetPropByName(columnName)))
            {
                return true;
            }
            return false;
        }
    }
}
