/*
 * Wraps the active Revit document behind IRevitElementRepository. Read methods build
 * FilteredElementCollector queries. Most changes made by the async methods run inside a callback
 * passed to _revitDataProvider.ExternalEventRunner.Run, which opens its own Transaction;
 * multi-step work sits under a TransactionGroup that Assimilate folds into a single undo step. The
 * static helpers and SplitAreaWithIsland edit the document directly and rely on a transaction the
 * caller has already opened. The main flows are: cloning an area scheme together with its colour
 * fill scheme and municipal entries, creating area plans, laying area plan viewports onto sheets
 * sized through a generated title block family, and tagging, marking and showing areas.
 * PrepareViewsToExport and RestoreViewsAfterExport share state through the settings service's
 * RvtViewStatesCache, and most methods rethrow errors with a localized resource prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Exceptions;
using FENLARIA.SL;
using FENLARIA.Utils;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.BL.Models;
using BasePoint = Autodesk.Revit.DB.BasePoint;
using Category = Autodesk.Revit.DB.Category;
using View = Autodesk.Revit.DB.View;
using ViewType = Autodesk.Revit.DB.ViewType;

namespace FENLARIA.DL.RevitAccess
{
    /// <summary>
    /// Репозиторий для работы с элементами Revit.
    /// </summary>
    public class RevitElementRepository : IRevitElementRepository
    {
        /// <summary>
        /// Supplies the active Document and UIDocument, and the ExternalEventRunner that every
        /// async mutation in this class is queued through.
        /// </summary>
        private readonly IRevitDataProvider _revitDataProvider;
        /// <summary>
        /// Its RvtViewStatesCache is the only state kept between calls. PrepareViewsToExport fills
        /// it, and RestoreViewsAfterExport reads it and then clears it.
        /// </summary>
        private readonly IApplicationSettingsService _applicationSettingsService;
        /// <summary>
        /// CreatePlans and CreatePlan read AreaSchemaDataDM through it.
        /// MultiplyMarkByCircleOnActiveView uses it to save the UniqueId of each created circle
        /// line.
        /// </summary>
        private readonly IInternalDataRepository _internalDataRepository;
        /// <summary>
        /// Decides which colour fill entry names are accepted. An entry whose name it rejects is
        /// left out of the new fill scheme entirely.
        /// </summary>
        private readonly IRevitNamingValidator _revitNamingValidator;
        /// <summary>
        /// Receives user-facing errors for read-only parameters in SetParameterValue(string ...).
        /// CreateSheets also uses it for one progress tick per area plan it handles.
        /// </summary>
        private readonly StatusManager _statusManager;
        
        public RevitElementRepository(IRevitDataProvider revitDataProvider, 
            IApplicationSettingsService applicationSettingsService, IInternalDataRepository internalDataRepository, IRevitNamingValidator revitNamingValidator, StatusManager statusManager)
        {
            // The constructor only stores the injected services; no Revit access happens until a
            // method is called.
            _revitDataProvider = revitDataProvider;
            _applicationSettingsService = applicationSettingsService;
            _internalDataRepository = internalDataRepository;
            _revitNamingValidator = revitNamingValidator;
            _statusManager = statusManager;
        }

        /// <summary>
        /// Получение списка связей.
        /// </summary>
        /// <returns>List<RevitLinkInstance></returns>
        public List<RevitLinkInstance> GetLinks()
        {
            // Collects link instances only, not link types. The Cast assumes every element in this
            // category is a RevitLinkInstance.
            return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .WhereElementIsNotElementType()
                .Cast<RevitLinkInstance>().ToList();
        }

        /// <summary>
        /// Получение списка базовых точек для определенного документа.
        /// </summary>
        /// <returns>ProjectBasepoint</returns>
        public BasePoint GetProjectBasePoint(Document doc = null)
        {
            // Uses the given document, for example a linked one, or falls back to the active
            // document when none is passed. Returns null when that document has no project base
            // point.
            return new FilteredElementCollector(doc ?? _revitDataProvider.ActiveDocument)
                .OfCategory(BuiltInCategory.OST_ProjectBasePoint)
                .WhereElementIsNotElementType()
                .ToElements()
                .Cast<BasePoint>().FirstOrDefault();
        }

        /// <summary>
        /// Получение высоты зданий из Levels.
        /// </summary>
        /// <returns>double</returns>
        public double GetBuildingHeight()
        {
            try
            {
                double modelHeightInFt = 0;
                var pbp = GetProjectBasePoint();

                // Keeps only levels that sit no more than 10 mm below the project base point's Z.
                // The expression -10.0f / 304.8 turns -10 mm into internal feet, about -0.0328 ft.
                // Example: levels at -3, 0, 10 and 20 ft with a base point at Z 0. The -3 ft level
                // is dropped, and the height is 20 - 0 = 20 ft.
                var levelHeights = new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .WhereElementIsNotElementType()
                    .ToList()
                    .Cast<Level>()
                    .Where(l => l.ProjectElevation - pbp.Position.Z >= -10.0f / 304.8)
                    .Select(y => y.ProjectElevation)
                    .ToList();
                // When no level qualifies, the method returns 0 instead of calling Max and Min on
                // an empty list.
                if (levelHeights.Count == 0)
                {
                    return modelHeightInFt;
                }

                // The height is the span between the lowest and highest kept level, in feet. A
                // single qualifying level gives 0.
                modelHeightInFt = levelHeights.Max() - levelHeights.Min();
                
                return modelHeightInFt;
            }
            catch (Exception ex)
            {
                // ExceptionMsg.GetMsg builds the detail text, which is appended to a localized
                // prefix named after the method. Most methods below repeat this wrap-and-rethrow
                // pattern.
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetBuildingHeight") + msg);
            }
        }

        /// <summary>
        /// Получение элемента Project Info.
        /// </summary>
        /// <returns>ProjectInfo</returns>
        public ProjectInfo GetProjectInfo()
        {
            try
            {
                // Returns the project information element, or null if the collector finds none.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_ProjectInformation)
                    .WhereElementIsNotElementType()
                    .Cast<ProjectInfo>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetProjectInfo") + msg);
            }
        }

        /// <summary>
        /// Получение списка AreaScheme.
        /// </summary>
        /// <returns>List<AreaScheme></returns>
        public List<AreaScheme> GetAreaSchemes()
        {
            try
            {
                // Returns every area scheme of the active document, in collector order.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_AreaSchemes)
                    .WhereElementIsNotElementType()
                    .Cast<AreaScheme>().ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreaSchemes") + msg);
            }
        }

        /// <summary>
        /// Получение списка уровней.
        /// </summary>
        /// <returns>List<Level></returns>
        public List<Level> GetLevels()
        {
            try
            {
                // Returns every level instance in collector order. Nothing here sorts the levels
                // by elevation.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .WhereElementIsNotElementType()
                    .Cast<Level>().ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetLevels") + msg);
            }
        }

        /// <summary>
        /// Создает новую схему областей с указанным именем и данными муниципалитета.
        /// </summary>
        /// <param name="name">Имя новой схемы областей.</param>
        /// <param name="muniType">Тип муниципалитета.</param>
        /// <param name="muniData">Данные муниципалитета.</param>
        /// <returns>Новая схема областей.</returns>
        public async Task<AreaScheme> CreateNewAreaSchema(string name, MUNI_TYPE muniType, List<MuniCodeDM> muniData)
        {
            try
            {
                // Assigned inside the runner callback and returned only after the awaited Run
                // completes. Reading it before the await would give null.
                AreaScheme newAreaScheme = null;
                await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        // One transaction covers all three steps. The copied scheme, the
                        // duplicated fill scheme and its new entries are committed together, or
                        // not at all.
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateNewAreaSchemaWithColorFill"));
                        // The order matters. CreateColorFillSchemaForNewAreaScheme looks for a
                        // fill scheme attached to the scheme copied here, and the entries are then
                        // written into that duplicate.
                        newAreaScheme = CreateNewAreaSchemaBasedOnExistingSchema(_revitDataProvider.ActiveDocument, name);
                        // The name of the MUNI_TYPE enum value, such as JERUSALEM, becomes the
                        // name of the duplicated fill scheme.
                        var colorFillSchema =
                            CreateColorFillSchemaForNewAreaScheme(_revitDataProvider.ActiveDocument, newAreaScheme, muniType.ToString());
                        AddEntriesToColorFillSchema(colorFillSchema, muniData);
                        transaction.Commit();
                    }
                });
                return newAreaScheme;
            }
            catch (Exception ex)
            {
                // Rethrows a new Exception that carries only the inner message. The helpers called
                // above have already added their own resource prefix to it.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Создание нового объекта типа <see cref="AreaScheme"/>, который является копией существующего объекта.
        /// </summary>
        /// <param name="sourceDoc">Документ, содержащий существующий объект типа <see cref="AreaScheme"/>.</param>
        /// <param name="newAreaSchemeName">Имя нового объекта типа <see cref="AreaScheme"/>.</param>
        /// <returns>Новый объект типа <see cref="AreaScheme"/>, который является копией существующего объекта.</returns>
        public static AreaScheme CreateNewAreaSchemaBasedOnExistingSchema(Document sourceDoc, string newAreaSchemeName)
        {
            // Объявляем переменную для хранения базового объекта типа AreaScheme
            AreaScheme baseAreaScheme = null;
            
            // Объявляем переменную для хранения нового объекта типа AreaScheme
            AreaScheme newAreaScheme = null;
            // This method is static and opens no transaction of its own. Because it edits the
            // document, the caller must already have a transaction open, as CreateNewAreaSchema
            // does.
            try
            {
                // Находим схему области в документе sourceDoc
                var allSchemas = new FilteredElementCollector(sourceDoc)
                    .OfClass(typeof(AreaScheme))
                    .Cast<AreaScheme>().ToList();
                
                // A document without any area scheme cannot be cloned. The
                // InvalidOperationException thrown here is rewrapped by the catch below with the
                // CreateNewArea prefix.
                if (allSchemas.Count == 0)
                    throw new InvalidOperationException(ResourceEmbeddedSrv.Instance.GetResource("NotFoundAreaSchema"));
                
                // The base scheme is chosen in this order: a scheme named exactly Экспликация1,
                // then one named Schedule1, then whichever scheme the collector returned first.
                var exceptedArea = "Экспликация1";
                baseAreaScheme = allSchemas
                    .Where(areaSchemes => areaSchemes.Name == exceptedArea)
                    .FirstOrDefault();

                if (baseAreaScheme == null)
                {
                    exceptedArea = "Schedule1";
                    baseAreaScheme = allSchemas
                        .Where(areaSchemes => areaSchemes.Name == exceptedArea)
                        .FirstOrDefault();
                }

                if (baseAreaScheme == null)
                {
                    baseAreaScheme = allSchemas.FirstOrDefault();
                }
                
                // The chosen base scheme must already have a colour fill scheme linked to it
                // through AreaSchemeId. Without one, the error message names the base scheme.
                var existingColorFillScheme = new FilteredElementCollector(sourceDoc)
                    .OfClass(typeof(ColorFillScheme))
                    .Cast<ColorFillScheme>().FirstOrDefault(c =>
                        c.AreaSchemeId == baseAreaScheme.Id);
                
                if (existingColorFillScheme == null)
                    throw new InvalidOperationException($"{baseAreaScheme.Name} {ResourceEmbeddedSrv.Instance.GetResource("NotFoundColorFillSchema")}");

                // Создаем список с элементами для копирования
                var couple = new List<ElementId> { baseAreaScheme.Id, existingColorFillScheme.Id };

                // Копируем элементы из документа sourceDoc в текущий документ
                foreach (ElementId copyId in
                         ElementTransformUtils.CopyElements(sourceDoc, couple, new XYZ()))
                {
                    // The base scheme and its fill scheme are copied together in a single
                    // CopyElements call with a zero offset. From the copied ids, only the first
                    // AreaScheme is kept and renamed. The copied fill scheme is left for
                    // CreateColorFillSchemaForNewAreaScheme to find. If no copy is an AreaScheme,
                    // the method falls through and returns null.
                    if (sourceDoc.GetElement(copyId) is AreaScheme areaScheme)
                    {
                        newAreaScheme = areaScheme;
                        newAreaScheme.Name = newAreaSchemeName;
                        return newAreaScheme;
                    }
                }
                // Возвращаем новый объект типа AreaScheme
                return newAreaScheme;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CreateNewAreaScheme") + msg);
            }
        }

        /// <summary>
        /// Создает новую цветовую схему заполнения для новой области документа Revit с указанными сущностями.
        /// </summary>
        /// <param name="doc">Новый документ Revit.</param>
        /// <param name="areaScheme">Новая область, для которой создается цветовая схема заполнения.</param>
        /// <param name="schemaName"></param>
        /// <returns>Новая цветовая схема заполнения.</returns>
        private ColorFillScheme CreateColorFillSchemaForNewAreaScheme(Document doc, AreaScheme areaScheme, string schemaName)
        {
            // Finds the fill scheme linked to the given area scheme and duplicates it under
            // schemaName. If no fill scheme is linked, copiedColorFillSchema is null, Duplicate
            // throws, and the catch reports a CreateNewColorFillSchema error.
            ColorFillScheme newFillSchema = null;
            try
            {
                var copiedColorFillSchema = new FilteredElementCollector(doc)
                    .OfClass(typeof(ColorFillScheme))
                    .Cast<ColorFillScheme>().FirstOrDefault(c =>
                        c.AreaSchemeId == areaScheme.Id);

                // Duplicate returns an ElementId. The new element is read back from that id and
                // must be a ColorFillScheme, otherwise the method throws.
                newFillSchema = doc.GetElement(copiedColorFillSchema.Duplicate(schemaName)) as ColorFillScheme;
                if (newFillSchema == null)
                    throw new InvalidOperationException(ResourceEmbeddedSrv.Instance.GetResource("CreateNewColorFillSchema"));
                // The duplicate colours areas by the parameter named Назначение помещения, or by
                // the fixed id that SetColorFillSchemaParameter also accepts.
                SetColorFillSchemaParameter("Назначение помещения", newFillSchema);
                return newFillSchema;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CreateNewColorFillSchema") + msg);
            }
        }

        /// <summary>
        /// Добавляет записи в цветовую схему заполнения.
        /// </summary>
        /// <param name="newColorFillSchema">Цветовая схема заполнения, в которую будут добавлены записи.</param>
        private void AddEntriesToColorFillSchema(ColorFillScheme newColorFillSchema, List<MuniCodeDM> muniData)
        {
            try
            {
                // All entries inherited from the copied scheme are removed first, so only the
                // municipal data passed in remains in the duplicate.
                foreach (var schemaEntry in newColorFillSchema.GetEntries())
                    newColorFillSchema.RemoveEntry(schemaEntry);

                foreach (var policy in muniData)
                {
                    // policy.Color is read as dash-separated decimal parts, and the last three
                    // parts become R, G and B. For example, 12-200-45 gives (12, 200, 45), and
                    // 7-12-200-45 gives the same colour. A value with fewer than three parts
                    // produces no entry.
                    var hexColor = policy.Color.Split('-');

                    if (hexColor.Length >= 3)
                    {
                        // byte.Parse throws on a part above 255 or on non-numeric text. That
                        // exception ends the whole loop through the catch, so later entries are
                        // not added.
                        var colorR = byte.Parse(hexColor[hexColor.Length - 3]);
                        var colorG = byte.Parse(hexColor[hexColor.Length - 2]);
                        var colorB = byte.Parse(hexColor[hexColor.Length - 1]);

                        var revitColor = new Autodesk.Revit.DB.Color(colorR, colorG, colorB);
                        // Looks up the first drafting solid fill pattern once for every entry.
                        // First throws if the document has no such pattern.
                        var fillPatternSolidId = new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                            .OfClass(typeof(FillPatternElement))
                            .Cast<FillPatternElement>().First(fp => fp.GetFillPattern().Target == FillPatternTarget.Drafting && fp.GetFillPattern().IsSolidFill).Id;
                        // Each entry is keyed by a string value, and its colour and solid fill are
                        // set before its name is checked.
                        var colorFillSchemaEntry = new ColorFillSchemeEntry(StorageType.String)
                        {
                            Color = revitColor,
                            FillPatternId = fillPatternSolidId
                        };
                        // When the validator rejects a name, no entry is created for that policy.
                        if (_revitNamingValidator.IsValidName(policy.Name))
                        {
                            colorFillSchemaEntry.SetStringValue(policy.Name);
                            bool elementExists = false;
                            // Checks the new entry against entries already added. Names that
                            // differ only in case, such as Office and OFFICE, count as the same,
                            // so only the first one is kept together with its colour.
                            foreach (var existingEntry in newColorFillSchema.GetEntries())
                            {
                                var existingEntryValue = existingEntry.GetStringValue();
                                var newEntryValue = colorFillSchemaEntry.GetStringValue();

                                if (string.Equals(existingEntryValue, newEntryValue, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    elementExists = true;
                                    break;
                                }
                            }

                            if (!elementExists)
                                newColorFillSchema.AddEntry(colorFillSchemaEntry);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CreateNewColorFillSchema") + msg);
            }
        }

        /// <summary>
        /// Создает новый объект цветовой схемы для плана площадей, 
        /// который может быть использован для отображения плана площадей в новом документе.
        /// </summary>
        /// <param name="areaScheme">Составная схема.</param>
        /// <param name="parameterName">Параметр по которому окрашиваем помещения.</param>
        /// <returns>Объект цветовой схемы для плана площадей.</returns>
        public ColorFillScheme CreateAreaPlanColorFillSchema(AreaScheme areaScheme, string parameterName)
        {
            // When the shared scheme does not yet exist, this method must run inside a
            // transaction, because Duplicate and SetColorFillSchemaParameter both change the
            // document. CreatePlans calls it from inside its own transaction.
            ColorFillScheme colorFillSchema = null;
            var areaCategory = _revitDataProvider.ActiveDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Areas);
            // Candidates are the fill schemes for the Areas category that belong to the given area
            // scheme.
            var colorFillSchemes = new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                .OfCategory(BuiltInCategory.OST_ColorFillSchema)
                .Cast<ColorFillScheme>().Where(x => x.CategoryId == areaCategory.Id && x.AreaSchemeId == areaScheme.Id)
                .ToList();

            // One shared scheme named _для ADR Helper is reused for each area scheme. When
            // CreatePlans asks for it for several plans, it is duplicated only the first time and
            // found by name afterwards.
            colorFillSchema = colorFillSchemes.FirstOrDefault(x => x.Name == "_для ADR Helper");
            if (colorFillSchema == null)
            {
                // First throws when the area scheme has no fill scheme at all.
                var duplicateId = colorFillSchemes.First().Duplicate("_для ADR Helper");
                colorFillSchema = _revitDataProvider.ActiveDocument.GetElement(duplicateId) as ColorFillScheme;
            }

            // The colouring parameter is applied again even to an existing shared scheme, so the
            // parameterName from the most recent call wins.
            SetColorFillSchemaParameter(parameterName, colorFillSchema);
            return colorFillSchema;
        }

        /// <summary>
        /// Устанавливает параметр цветовой схемы заполнения.
        /// </summary>
        /// <param name="parameterName">Название цветовой схемы заполнения.</param>
        /// <param name="colorFillSchema">Цветовая схема заполнения.</param>
        private void SetColorFillSchemaParameter(string parameterName, ColorFillScheme colorFillSchema)
        {
            // Takes the first supported id that matches one of two cases. Either it resolves to a
            // ParameterElement whose definition name equals parameterName exactly, or it does not
            // resolve to one and its value is -1006900. Whichever comes first in
            // GetSupportedParameterIds wins. If nothing matches, ParameterDefinition stays as it
            // was.
            foreach (var parameterId in colorFillSchema.GetSupportedParameterIds())
            {
                // Учитывая все доступные параметры для цветовой схемы плана площади
                if (_revitDataProvider.ActiveDocument.GetElement(parameterId) is ParameterElement parameterElement)
                {
                    // Если у определения параметра имя параметра совпадает с указанным 
                    if (parameterElement.GetDefinition().Name == parameterName)
                    {
                        colorFillSchema.ParameterDefinition = parameterId;
                        break;
                    }
                }
                else if (parameterId.Value == -1006900L)
                {
                    colorFillSchema.ParameterDefinition = parameterId;
                    break;
                }
            }
        }

        /// <summary>
        /// Получение списка видов площадей (планов площадей).
        /// </summary>
        /// <returns>List<ViewPlan></returns>
        public List<ViewPlan> GetAreaPlans()
        {
            try
            {
                // Keeps instance views that are ViewPlan, then only those of the AreaPlan view
                // type. This filter does not exclude view templates.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_Views)
                    .WhereElementIsNotElementType()
                    .Where(x => x is ViewPlan)
                    .Cast<ViewPlan>().Where(y => y.ViewType == ViewType.AreaPlan).ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreaPlans") + msg);
            }
        }

        /// <summary>
        /// Получение списка открытых видов площадей (планов площадей).
        /// </summary>
        /// <returns>List<ViewPlan></returns>
        public List<ViewPlan> GetOpenedAreaPlans()
        {
            try
            {
                // When there is no active UI document, an empty list is returned instead of
                // throwing.
                var uidoc = _revitDataProvider.ActiveUIDocument;
                if (uidoc == null)
                    return new();
                var doc = _revitDataProvider.ActiveDocument;

                // Maps each open UI view back to its View element. Views that are not area plans,
                // such as sheets or 3D views, are dropped.
                var result = uidoc.GetOpenUIViews()
                    .Select(uiView => doc.GetElement(uiView.ViewId) as ViewPlan)
                    .Where(viewPlan => viewPlan != null && viewPlan.ViewType == ViewType.AreaPlan)
                    .ToList();

                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreaPlans") + msg);
            }
        }

        /// <summary>
        /// Получение списка шаблонов видов в плане.
        /// </summary>
        /// <returns>List<ViewPlan></returns>
        public List<ViewPlan> GetAreaPlansTemplates()
        {
            try
            {
                // Keeps every ViewPlan that is a template, whatever its ViewType. Floor-plan
                // templates are therefore listed alongside area-plan ones.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_Views)
                    .WhereElementIsNotElementType()
                    .Where(x => x is ViewPlan)
                    .Cast<ViewPlan>().Where(y => y.IsTemplate).ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreaPlansTemplates") + msg);
            }
        }

        /// <summary>
        /// Получает список видов плана площади для указанной схемы площади.
        /// </summary>
        /// <param name="areaSchemaId">Id схемы площади</param>
        /// <returns>Список видов плана площади для указанной схемы площади.</returns>
        public List<ViewPlan> GetAreaPlanOfSchema(string areaSchemaId)
        {
            try
            {
                var areaPlansView = new List<ViewPlan>();
                foreach (var areaPlanView in GetAreaPlans())
                {
                    // Plans are matched by the UniqueId of their area scheme, which is the same
                    // string id form used by the other string-id methods here.
                    if (areaPlanView.AreaScheme.UniqueId == areaSchemaId)
                    {
                        areaPlansView.Add(areaPlanView);
                    }
                }

                return areaPlansView;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreaPlanOfSchema") + msg);
            }
        }

        /// <summary>
        /// Получение списка видов, которые размещены на указанном листе.
        /// </summary>
        /// <param name="sheetId">Id листа</param>
        /// <returns>List<View></returns>
        public List<View> GetViewsOnSheet(string sheetId)
        {
            try
            {
                var views = new List<View>();
                // GetElement with a string resolves a UniqueId. An unknown id fails inside the try
                // and is reported with the GetViewsOnSheet prefix.
                var sheet = _revitDataProvider.ActiveDocument.GetElement(sheetId);

                // The collector is scoped to the sheet as owner view, so it returns only the
                // viewports placed on that sheet.
                foreach (var viewport in new FilteredElementCollector(_revitDataProvider.ActiveDocument, sheet.Id)
                             .OfCategory(BuiltInCategory.OST_Viewports)
                             .WhereElementIsNotElementType()
                             .Cast<Viewport>().ToList())
                {
                    if (_revitDataProvider.ActiveDocument.GetElement(viewport.ViewId) is View view)
                    {
                        // A view reached through two viewports is listed only once.
                        if (views.Any(x => x.UniqueId == view.UniqueId))
                            continue;
                        views.Add(view);
                    }
                }

                return views;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetViewsOnSheet") + msg);
            }
        }

        /// <summary>
        /// Получает прямоугольные линии, ограничивающие видимую область указанного вида.
        /// </summary>
        /// <param name="viewId">Id вида</param>
        /// <returns>Список прямоугольных линий, ограничивающих видимую область указанного вида. 
        /// Возвращает null, если вид не задан, не найден или является шаблоном или листом;
        /// пустой список, если область обрезки не активна или не видима.</returns>
        public List<Line> GetViewCropBoundaries(string viewId)
        {
            // There are three outcomes. Null means a blank or unknown id, a template, or a sheet.
            // An empty list means the crop box is off or hidden. Otherwise the list holds the
            // straight segments of the crop shape.
            var result = new List<Line>();

            try
            {
                var doc = _revitDataProvider.ActiveDocument;

                if (string.IsNullOrWhiteSpace(viewId))
                {
                    return null;
                }

                // Если вид не существует, то код возвращает null
                if (doc.GetElement(viewId) is not View view)
                {
                    return null;
                }

                // Если вид является шаблоном или листом, то код возвращает null
                if (view.IsTemplate || view is ViewSheet)
                {
                    return null;
                }

                // Если область обрезки вида не активна или не видима, то код возвращает пустой список
                if (!view.CropBoxActive || !view.CropBoxVisible)
                {
                    return result;
                }

                // Получает список прямоугольных линий, ограничивающих видимую область указанного вида
                foreach (var curveLoop in view.GetCropRegionShapeManager().GetCropShape())
                {
                    foreach (var curve in curveLoop)
                    {
                        // Only Line segments are collected. Arcs or other curves in a
                        // non-rectangular crop shape are skipped, so the returned lines may not
                        // form a closed outline.
                        if (curve is Line line)
                        {
                            result.Add(line);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetViewCropBoundaries") + msg);
            }
        }


        /// <summary>
        /// Создает копию элемента с указанным uniqId.
        /// </summary>
        /// <param name="uniqId">Уникальный идентификатор элемента для копирования.</param>
        /// <returns>Возвращает дескриптор копии элемента.</returns>
        public async Task<Element> CopyElement(string uniqId)
        {
            try
            {
                Element result = null;
                _revitDataProvider.ActiveDocument.GetElement(uniqId);
                await _revitDataProvider.ExternalEventRunner.Run((_) =>
                {
                    // The copy, its rename and the commit all happen in one transaction inside the
                    // runner callback. result is read only after Run has been awaited.
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("BeginTransactiontoCopyElement"));
                        var element = _revitDataProvider.ActiveDocument.GetElement(uniqId);
                        // Copies the element in place with a zero offset. The first returned id is
                        // treated as the copy.
                        var copiedElementIds =
                            ElementTransformUtils.CopyElement(_revitDataProvider.ActiveDocument, element.Id, XYZ.Zero);
                        var newElement =
                            _revitDataProvider.ActiveDocument.GetElement(copiedElementIds.First()) as Element;

                        // Returning here leaves the using block without Commit. Disposing the
                        // started transaction discards the copy, so the method returns null.
                        if (newElement == null)
                        {
                            result = null;
                            return;
                        }
                        bool isUnique = false;
                        // Naming rule: append - копия until no view in the document has that name.
                        // If Plan and Plan - копия already exist, the copy becomes Plan - копия -
                        // копия.
                        var newName = element.Name + " - копия";

                        // Name clashes are checked against views only. The collector is enumerated
                        // again on every pass of the loop below, so names already taken are always
                        // seen.
                        var areaPlans = new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                            .OfCategory(BuiltInCategory.OST_Views)
                            .WhereElementIsNotElementType();
                        while (!isUnique)
                        {
                            if (areaPlans.Any(x => x?.Name == newName))
                            {
                                newName += " - копия";
                            }
                            else
                            {
                                isUnique = true;
                            }
                        }

                        newElement.Name = newName;
                        
                        result = newElement;
                        transaction.Commit();
                    }
                });

                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CopyElement") + msg);
            }
        }
        
        /// <summary>
        /// Создает копию элемента с указанным uniqId.
        /// </summary>
        /// <param name="uniqId"></param>
        /// <param name="newName"></param>
        public async Task CopyElement(string uniqId, string newName)
        {
            try
            {
                // Unlike the other overload, the caller-supplied name is used exactly as given,
                // with no search for a unique name.
                var element = _revitDataProvider.ActiveDocument.GetElement(uniqId);
                await _revitDataProvider.ExternalEventRunner.Run((_) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("BeginTransactiontoCopyElement"));
                        var copiedElementIds =
                            ElementTransformUtils.CopyElement(_revitDataProvider.ActiveDocument, element.Id, XYZ.Zero);
                        var newElement =
                            _revitDataProvider.ActiveDocument.GetElement(copiedElementIds.First()) as Element;
                        newElement.Name = newName;
                        transaction.Commit();
                    }
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CopyElement") + msg);
            }
        }

        /// <summary>
        /// Копирует элементы с одного вида на другой указанного идентификатора.
        /// </summary>
        /// <param name="sourceView">Исходный вид для копирования.</param>
        /// <param name="targetView">Вид назначения для копирования.</param>
        /// <param name="copiedElementIds">Коллекция идентификаторов элементов для копирования.</param>
        /// <returns>Задача, представляющая операцию копирования.</returns>
        public async Task CopyElementsOnView(View sourceView, View targetView, ICollection<ElementId> copiedElementIds)
        {
            try
            {
                // Null views raise AAreaException, but the catch below turns it into a plain
                // Exception with the CopyElementsOnView prefix.
                if (sourceView == null || targetView == null)
                {
                    throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("InvalidAreaPlan"), null);
                }

                await _revitDataProvider.ExternalEventRunner.Run((_) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("BeginTransactiontoCopyElement"));

                        // Copies the given ids from sourceView into targetView with no extra
                        // transform and default paste options, in one transaction.
                        ElementTransformUtils.CopyElements(sourceView, copiedElementIds, targetView, null, new CopyPasteOptions());

                        transaction.Commit();
                    }
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CopyElementsOnView") + msg);
            }
        }

        /// <summary>
        /// Получение списка областей.
        /// </summary>
        /// <returns>List<Area></returns>
        public List<Area> GetAreas()
        {
            try
            {
                // Returns all areas of every scheme and level. Unplaced areas are included, since
                // no filter on area value is applied.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_Areas)
                    .WhereElementIsNotElementType()
                    .Cast<Area>().ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreas") + msg);
            }
        }
        
        /// <summary>
        /// Получает список областей на текущем активном виде.
        /// </summary>
        /// <returns>Список областей на текущем активном виде.</returns>
        public List<Area> GetAreasOnActiveView()
        {
            try
            {
                // The collector is limited to elements visible in the document's active view, not
                // a view chosen by the caller.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument, _revitDataProvider.ActiveDocument.ActiveView.Id)
                    .OfCategory(BuiltInCategory.OST_Areas)
                    .WhereElementIsNotElementType()
                    .Cast<Area>().ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreas") + msg);
            }
        }

        /// <summary>
        /// Возвращает список областей, расположенных на указанном виде.
        /// </summary>
        /// <param name="viewId">Id вида, на котором расположены области</param>
        /// <returns>Список областей, расположенных на указанном виде</returns>
        public List<Area> GetAreasOnView(string viewId)
        {
            try
            {
                var view = _revitDataProvider.ActiveDocument.GetElement(viewId);
                // An unknown view id gives an empty list here, whereas GetViewsOnSheet fails on
                // one.
                if (view == null)
                {
                    return new List<Area>();
                }

                return new FilteredElementCollector(_revitDataProvider.ActiveDocument, view.Id)
                    .OfCategory(BuiltInCategory.OST_Areas)
                    .WhereElementIsNotElementType()
                    .Cast<Area>().ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetAreasOnView") + msg);
            }
        }

        /// <summary>
        /// Получает коллекцию линий моделей, определяющих границу области по id границы.
        /// </summary>
        /// <param name="areaId">id границы области.</param>
        /// <returns>Коллекция линий моделей, определяющих переданную границу области.</returns>
        public List<ModelCurve> GetAreaBoundary(string areaId)
        {
            // Returns the area-scheme lines bounding an area, plus other area-scheme lines on
            // matching area plans that run along them. The result is deduplicated by element id.
            var doc = _revitDataProvider.ActiveDocument;
            var result = new List<ModelCurve>();
            var area = _revitDataProvider.ActiveDocument.GetElement(areaId) as Area;
            var levelId = area.LevelId;
            var areaSchema = area.AreaScheme;
            // Finds the area plans on the area's level that use the same area scheme. Their
            // area-scheme lines are the candidates that GetIntersectedModelCurves searches.
            var areaPlanViews = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Views)
                .WhereElementIsNotElementType()
                .Where(x => x is ViewPlan)
                .Cast<ViewPlan>().Where(x => x.ViewType == ViewType.AreaPlan).ToList()
                .Where(x => x.GenLevel.Id == levelId && x.AreaScheme.UniqueId == areaSchema.UniqueId).ToList();

            if (area == null)
            {
                return result;
            }

            // Center location measures boundaries at the centre of the bounding elements. Each
            // segment's ElementId points at the element that forms it.
            var boundaryOptions = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center
            };
            foreach (var segmentsList in area.GetBoundarySegments(boundaryOptions))
            {
                foreach (var boundarySegment in segmentsList)
                {
                    // Keeps only segments formed by model curves, that is area boundary lines.
                    // Segments formed by other bounding elements are skipped.
                    if (_revitDataProvider.ActiveDocument.GetElement(boundarySegment.ElementId) is ModelCurve curveElement)
                    {
                        result.Add(curveElement);
                    }
                }
            }
            var newModelCurves = GetIntersectedModelCurves(doc, result, areaPlanViews);
            result.AddRange(newModelCurves);
            // A line can be found both directly and through an overlap, and several times across
            // views. Grouping by Id keeps the first occurrence of each.
            return result.GroupBy(x => x.Id).Select(g => g.First()).ToList();
        }
        
        /// <summary>
        /// For each boundary curve and each candidate view, adds the first area-scheme line that
        /// lies along the curve and is not already a boundary curve, then moves on to the next
        /// view. The same line can be added more than once, which is why the caller deduplicates.
        /// </summary>
        private static List<ModelCurve> GetIntersectedModelCurves(Document doc, List<ModelCurve> modelCurves, List<ViewPlan> viewPlans)
        {
            List<ModelCurve> result = new List<ModelCurve>();

            foreach (var modelCurve in modelCurves)
            {
                foreach (var view in viewPlans)
                {
                    // Area-scheme lines visible in the view are cast to ModelCurve.
                    foreach (var m in new FilteredElementCollector(doc, view.Id)
                                 .OfCategory(BuiltInCategory.OST_AreaSchemeLines)
                                 .WhereElementIsNotElementType()
                                 .ToList().Cast<ModelCurve>().ToList())
                    {
                        // The boundary curve itself is skipped so that it is not compared with
                        // itself.
                        if (modelCurve.Id == m.Id)
                            continue;
                        
                        var c2 = (m.Location as LocationCurve).Curve;
                        var result1 = ((modelCurve.Location as LocationCurve).Curve)
                            .Intersect(c2, CurveIntersectResultOption.Simple);
                        // Subset, Superset and Equal mean the two curves share a stretch along
                        // their length. Any other result, such as a single crossing point, is
                        // ignored.
                        if (result1.Result == SetComparisonResult.Subset ||
                            result1.Result == SetComparisonResult.Superset ||
                            result1.Result == SetComparisonResult.Equal)
                        {
                            if (!modelCurves.Contains(m))
                            {
                                result.Add(m);
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Получает список границ всех остальных областей того же уровня и той же схемы.
        /// </summary>
        /// <param name="areaId">Id области, которая исключается из поиска.</param>
        /// <returns>Список ModelCurve</returns>
        public List<ModelCurve> GetAreaBoundariesExcept(string areaId)
        {
            // A line shared by two neighbouring areas appears once for each area, because nothing
            // deduplicates across the GetAreaBoundary calls. Each call also runs the area-plan
            // collector again, so the cost grows with the number of areas on the level.
            var doc = _revitDataProvider.ActiveDocument;
            var result = new List<ModelCurve>(); //- список, в котором будут храниться найденные границы области

            var area = _revitDataProvider.ActiveDocument.GetElement(areaId) as Area; //- получаем объект области по переданному area
            var levelId = area.LevelId; //- получаем id уровня, к которому принадлежит область
            var areaSchema = area.AreaScheme; //- получаем схему площадей
            foreach (var areaPass in new FilteredElementCollector(doc)
                         .OfCategory(BuiltInCategory.OST_Areas)
                         .Cast<Area>().Where(x => x.LevelId == levelId && x.AreaScheme.Id == areaSchema.Id) //- области того же уровня и той же схемы
                         .Where(x => x.Area > 0 &&  // - только размещенные области с ненулевой площадью
                                     x.UniqueId != areaId).ToList()) //- исключаем переданную область
            {
                var boundaries = GetAreaBoundary(areaPass.UniqueId); //- получаем границы получившихся областей
                result.AddRange(boundaries); //- добавляем их в список результата
            }

            return result; //- возвращаем список
        }

        /// <summary>
        /// Создает на схеме новую область по точке.
        /// </summary>
        /// <param name="view">План области.</param>
        /// <param name="point">Точка, по которой создается новая область.</param>
        /// <returns>Новая область.</returns>
        public async Task<Area> CreateArea(ViewPlan view, UV point)
        {
            try
            {
                Area result = null;
                await _revitDataProvider.ExternalEventRunner.Run((_ )=>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateNewArea"));
                        // NewArea places an area at the UV point within the plan's area scheme.
                        // The new Area is returned only after Run has completed.
                        result = _revitDataProvider.ActiveDocument.Create.NewArea(view, point);
                        transaction.Commit();
                    }
                });
                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CreateNewArea") + msg);
            }
        }

        /// <summary>
        /// Присваивает текстовое значение параметру указанного элемента.
        /// </summary>
        /// <param name="value">Значение параметра.</param>
        /// <param name="parameterName">Имя параметра.</param>
        /// <param name="id">UniqId элемента.</param>
        public async Task SetParameterValue(string value, string parameterName, string id)
        {
            try
            {
                // The element is resolved by UniqueId. A missing element fails with
                // ElementNotFound, reported under the SetParameterValueNone prefix.
                var revitElement = _revitDataProvider.ActiveDocument.GetElement(id);
                if (revitElement == null)
                {
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ElementNotFound"));
                }

                var paramMap = revitElement.ParametersMap;
                var transactionName =
                    $"{ResourceEmbeddedSrv.Instance.GetResource("SetParameterValue")} \"{parameterName}\" {ResourceEmbeddedSrv.Instance.GetResource("ToElement")}";
                // There are two lookup paths. A non-empty ParametersMap is searched by name, and a
                // missing name throws. An empty or null map falls back to scanning Parameters,
                // where finding no match simply does nothing.
                if (paramMap is { Size: > 0 })
                {
                    if (!paramMap.Contains(parameterName))
                    {
                        throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("MissedParameterName") + parameterName +
                                            ResourceEmbeddedSrv.Instance.GetResource("InElement"));
                    }
                    var p = paramMap.get_Item(parameterName);
                    // A read-only parameter is reported through _statusManager and the method
                    // returns normally, so the caller sees no exception.
                    if (p.IsReadOnly)
                    {
                        string paramError = string.Empty;
                        // The message wording differs when the value is driven by a global
                        // parameter, which is why the parameter cannot be edited directly.
                        if (!p.GetAssociatedGlobalParameter().Equals(ElementId.InvalidElementId))
                        {
                            paramError =
                                $"{ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorStart")} \"{parameterName}\" {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorMi")} {revitElement.Name} {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorEndGlobal")}";
                        }
                        else
                        {
                            paramError =
                                $"{ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorStart")} \"{parameterName}\" {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorMi")} {revitElement.Name} {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorEnd")}";
                        }

                        _statusManager.Error(paramError);
                        return;
                    }
                    // Only the value write is queued through the runner. The transaction name
                    // includes the parameter name, so the undo entry shows which parameter
                    // changed.
                    await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                    {
                        using var transaction = new Transaction(_revitDataProvider.ActiveDocument);
                        transaction.Start(transactionName);
                        p.Set(value);
                        transaction.Commit();
                    });
                }
                else
                {
                    var paramSet = revitElement.Parameters;
                    foreach (var x in paramSet)
                    {
                        if (x is Parameter x1 && x1.Definition.Name == parameterName)
                        {
                            if (x1.IsReadOnly)
                            {
                                string paramError = string.Empty;
                                if (!x1.GetAssociatedGlobalParameter().Equals(ElementId.InvalidElementId))
                                {
                                    paramError =
                                        $"{ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorStart")} \"{parameterName}\" {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorMi")} {revitElement.Name} {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorEndGlobal")}";
                                }
                                else
                                {
                                    paramError =
                                        $"{ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorStart")} \"{parameterName}\" {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorMi")} {revitElement.Name} {ResourceEmbeddedSrv.Instance.GetResource("ParResetErrorEnd")}";
                                }

                                _statusManager.Error(paramError);
                                return;
                            }
                            await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                            {
                                using var transaction = new Transaction(_revitDataProvider.ActiveDocument);
                                transaction.Start(transactionName);
                                x1.Set(value);

                                transaction.Commit();
                            });
                            // Stops after the first parameter with a matching definition name,
                            // even if other parameters share that name.
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("SetParameterValueNone") + msg);
            }
        }

        /// <summary>
        /// Назначает шаблон вида для плана
        /// </summary>
        /// <param name="planId">Id плана</param>
        /// <param name="templateId">Id шаблона</param>
        /// <returns></returns>
        public async Task SetPlanTemplate(string planId, string templateId)
        {
            // Nothing happens when either id does not resolve. Otherwise the template is
            // assigned as the plan's view template.
            var template = _revitDataProvider.ActiveDocument.GetElement(templateId);
            var plan = _revitDataProvider.ActiveDocument.GetElement(planId);

            if (template == null || plan == null)
                return;
            // The transaction name is built from the SetParameterValue resource text and the
            // ELEM_PARTITION_PARAM enum name.
            var transactionName =
                $"{ResourceEmbeddedSrv.Instance.GetResource("SetParameterValue")} \"{BuiltInParameter.ELEM_PARTITION_PARAM}\" {ResourceEmbeddedSrv.Instance.GetResource("ToElement")}";
            await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
            {
                using var transaction = new Transaction(_revitDataProvider.ActiveDocument);
                transaction.Start(transactionName);
                // If the plan id resolves to an element that is not a View, the transaction still
                // commits, with no change made.
                if (plan is View view)
                {
                    view.ViewTemplateId = template.Id;
                }
                transaction.Commit();
            });
        }

        /// <summary>
        /// Присваивает числовое значение параметру указанного элемента.
        /// </summary>
        /// <param name="value">Значение параметра.</param>
        /// <param name="parameterName">Имя параметра.</param>
        /// <param name="id">UniqId элемента.</param>
        public async Task SetParameterValue(double value, string parameterName, string id)
        {
            try
            {
                // Unlike the string overload, there is no fallback scan of Parameters, and a
                // read-only parameter is skipped silently without a status message.
                var revitElement = _revitDataProvider.ActiveDocument.GetElement(id);
                if (revitElement == null)
                {
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ElementNotFound"));
                }
                var transactionName =
                    $"{ResourceEmbeddedSrv.Instance.GetResource("SetParameterValue")} \"{parameterName}\" {ResourceEmbeddedSrv.Instance.GetResource("ToElement")}";
                var paramMap = revitElement.ParametersMap;
                if (!paramMap.Contains(parameterName))
                {
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("MissedParameterName") + parameterName +
                                        ResourceEmbeddedSrv.Instance.GetResource("InElement"));
                }

                var p = paramMap.get_Item(parameterName);
                if (p.IsReadOnly)
                    return;
                await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                {
                    using var transaction = new Transaction(_revitDataProvider.ActiveDocument);
                    transaction.Start(transactionName);
                    // Set(double) takes Revit internal units, so a length is written in feet.
                    // CreateSheets passes title block sizes it has computed in feet.
                    p.Set(value);

                    transaction.Commit();
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("SetParameterValueWhole") + msg);
            }
        }

        /// <summary>
        /// Получает список листов, содержащих виды из указанной схемы.
        /// </summary>
        /// <param name="areaSchemaId">Id схемы</param>
        /// <returns>Список листов, содержащих виды из указанной схемы.</returns>
        public List<ViewSheet> GetSheets(string areaSchemaId)
        {
            try
            {
                // Every sheet is tested with SheetContainsAreaPlanOfSchema, and the schema id is
                // compared with the area scheme's UniqueId.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_Sheets)
                    .Cast<ViewSheet>()
                    .Where(x => SheetContainsAreaPlanOfSchema(x, areaSchemaId)).ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetSheets") + msg);
            }
        }

        /// <summary>
        /// Получение списка типов штампов.
        /// </summary>
        /// <returns>List<FamilySymbol></returns>
        public List<FamilySymbol> GetTitleBlockTypes()
        {
            try
            {
                // Returns title block family symbols, meaning types rather than placed instances.
                // CreateSheets takes one of these by UniqueId.
                return new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .WhereElementIsElementType()
                    .Cast<FamilySymbol>().ToList();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("GetTitleBlockTypes") + msg);
            }
        }
        /// <summary>
        /// Размещает на листах планы площадей
        /// </summary>
        /// <param name="muniType">Выбранный муниципалитет</param>
        /// <param name="areaPlanIds">Список планов площадей</param>
        /// <param name="horOffset">Горизонтальный отступ между видами на листе</param>
        /// <param name="vertOffset">Вертикальный отступ между видами на листе</param>
        /// <param name="maxHeight">Максимальная высота листа</param>
        /// <param name="maxLength">Максимальная длина листа</param>
        /// <param name="isLengthConstant"></param>
        /// <param name="name"></param>
        /// <param name="titleBlockId"></param>
        public async Task SetAreaPlansOnSheet(MUNI_TYPE muniType, ICollection<string> areaPlanIds,
            double horOffset, double vertOffset, double maxHeight, double maxLength, bool isLengthConstant, string name, string titleBlockId = "-1")
        {
            try
            {
                // Logs the number of plans, the municipality description and the chosen title
                // block id before anything is changed.
                LogSrv.Instance.Debug($"Получение списка видов: {areaPlanIds.Count()}, муниципалитет: {muniType.GetDescription()}, выбранный штамп: {titleBlockId}");
                // Sheet creation, including the optional load of the generated title block family,
                // runs under one TransactionGroup, so the whole batch becomes a single undo entry.
                using (var tg = new TransactionGroup(_revitDataProvider.ActiveDocument))
                {
                    tg.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateSheets"));
                    // titleBlockId is either a UniqueId or a sentinel value. -2 means build and
                    // load the generated title block family and use its first symbol. The default
                    // -1 is passed on to CreateSheets unchanged.
                    if (titleBlockId == "-2")
                    {
                        LogSrv.Instance.Debug("Начало создания штампа");
                        var fam = await CreateAndLoadFamily();
                        // The UniqueId of the first symbol of the loaded family replaces the
                        // sentinel.
                        titleBlockId = _revitDataProvider.ActiveDocument.GetElement(fam.GetFamilySymbolIds().First())
                            .UniqueId;
                        LogSrv.Instance.Debug($"Конец создания штампа: {titleBlockId}");
                    }

                    // CreateSheets consumes areaPlanIds as a work queue. When it succeeds, the
                    // caller's collection is left empty.
                    await CreateSheets(muniType, areaPlanIds, titleBlockId, horOffset, vertOffset, maxHeight,
                        maxLength, name, isLengthConstant);
                    tg.Assimilate();
                }

                LogSrv.Instance.Debug("Конец создания листов");
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                var errorText = ResourceEmbeddedSrv.Instance.GetResource("CreateSheetsErrorText") + msg;
                throw new Exception(errorText);
            }
        }

        /// <summary>
        /// Checks whether the area plan's crop box leaves at least 12 cm of paper between the
        /// areas' maximum X and the crop box's maximum X. Anything that is not an area plan, or has
        /// no areas, returns true with xOffset 0.
        /// </summary>
        public bool IsAreaPlanCropBoxValid(string areaPlanId, out double xOffset)
        {
            xOffset = 0.0;
            var areaPlanView = _revitDataProvider.ActiveDocument.GetElement(areaPlanId) as ViewPlan;
            if (areaPlanView == null) return true;
            if (areaPlanView.ViewType != ViewType.AreaPlan) return true;
            // The view's bounding box transform is inverted so that boundary points are expressed
            // in the same coordinates as CropBox.
            var transformCropBox = areaPlanView.get_BoundingBox(areaPlanView).Transform.Inverse;

            var areasRevit = new FilteredElementCollector(_revitDataProvider.ActiveDocument, areaPlanView.Id)
                .OfCategory(BuiltInCategory.OST_Areas)
                .WhereElementIsNotElementType()
                .Cast<Area>().ToList();
            if (areasRevit.Count == 0) return true;
            List<Curve> areaCurves = new();
            foreach (var area in areasRevit)
            {
                // Uses default boundary options and gathers every loop of every area, so the box
                // spans all areas on the plan.
                foreach (var curveList in area.GetBoundarySegments(new SpatialElementBoundaryOptions()))
                {
                    areaCurves.AddRange(curveList.Select(x => x.GetCurve()));
                }
            }

            var areaBounding = GetBoundingBoxFromCurves(areaCurves, transformCropBox);
            // This is the margin in model space between the crop box's maximum X and the areas'
            // maximum X.
            var leftCover = areaPlanView.CropBox.Max.X - areaBounding.Max.X;
            // Compares that margin with 12 cm on paper scaled up to model size. At scale 100 the
            // threshold is 1200 cm, about 39.4 ft. A 5 ft margin, which is 152.4 cm, fails the
            // check.
            if (UnitsConverter.FeetsToCentimeters(leftCover) < 12.0 * areaPlanView.Scale)
            {
                // xOffset is the paper distance still missing: 12 cm in feet minus the margin
                // divided by the scale. With a 5 ft margin at scale 100, the margin contributes
                // 0.05 ft.
                xOffset = UnitsConverter.CentimetersToFeets(12.0) - leftCover / areaPlanView.Scale;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Вычисляет BoundingBox для набора кривых.
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        private BoundingBoxXYZ GetBoundingBoxFromCurves(List<Curve> curves, Transform transform)
        {
            // Returns null when there are no curves. Otherwise each curve is tessellated, every
            // point is mapped through transform with ExportTransformUtils.TransformPoint, and the
            // points are folded into a running min and max.
            if (curves == null || curves.Count == 0)
            {
                return null; // Нет кривых — нет bbox.
            }

            // Seeded with the extreme double values so that the first transformed point replaces
            // both corners.
            XYZ min = new XYZ(double.MaxValue, double.MaxValue, double.MaxValue);
            XYZ max = new XYZ(double.MinValue, double.MinValue, double.MinValue);

            foreach (var curve in curves)
            {
                var points = curve.Tessellate(); // список точек на кривой
                foreach (var p in points)
                {
                    var p1 = SL.ExportDXF.ExportTransformUtils.TransformPoint(p, transform);
                    min = new XYZ(Math.Min(min.X, p1.X), Math.Min(min.Y, p1.Y), Math.Min(min.Z, p1.Z));
                    max = new XYZ(Math.Max(max.X, p1.X), Math.Max(max.Y, p1.Y), Math.Max(max.Z, p1.Z));
                }
            }

            // The box keeps its default Transform, because Min and Max are already in the
            // transformed coordinates.
            return new BoundingBoxXYZ
            {
                Min = min,
                Max = max
            };
        }

        /// <summary>
        /// Функция размещает переданный список план площадей на листах
        /// </summary>
        /// <param name="muniType">тип выбранного муниципалитета</param>
        /// <param name="areaPlanIds">список планов площадей</param>
        /// <param name="titleBlockId">id выбранного штампа</param>
        /// <param name="horOffset">горизонтальный отступ между видами</param>
        /// <param name="vertOffset">вертикальный отступ между видами</param>
        /// <param name="maxHeight">макисмальная высота листа</param>
        /// <param name="maxLength">макисмальная ширина листа</param>
        /// <param name="name">название листа</param>
        /// <param name="isLengthConstant"></param>
        public async Task<ViewSheet> CreateSheets(MUNI_TYPE muniType, ICollection<string> areaPlanIds,
           string titleBlockId, double horOffset, double vertOffset, double maxHeight, double maxLength, string name,
            bool isLengthConstant)
        {
            // Creates one sheet, then takes ids from the front of areaPlanIds and places each view
            // as a viewport. When a view does not fit the remaining width, the method calls itself
            // to start another sheet, and that call keeps consuming the same collection. Each
            // sheet then sizes its own title block from the space it used.
            try
            {
                // The layout grows leftward from x = 0. For JERUSALEM the start is -(6 cm -
                // horOffset) and currentLength starts at 6 cm. The first viewport's centre then
                // lands at -6 cm - L/2, so its right edge sits 6 cm left of the origin.
                double currentX = muniType == MUNI_TYPE.JERUSALEM ? -(UnitsConverter.CentimetersToFeets(6) - horOffset) : 0;
                // текущая координата Y
                double currentY = 0;
                //Previous x coordinate
                double previousX = 0;
                // Tracks the width used so far, including gaps. It is compared with maxLength to
                // decide when to start a new sheet, and later sets the title block width.
                double currentLength = 0;
                if (muniType == MUNI_TYPE.JERUSALEM)
                {
                    currentLength = UnitsConverter.CentimetersToFeets(6);
                }

                // Текущая высота
                double currentHeight = 0;
                // Предыдущая высота
                double previousHeight = 0;
                // Предыдущая длина
                double previousLength = 0;

                // This is the base used when no sheet name is given: the area scheme name of the
                // first plan, or the document title when the first id is not an area plan.
                string areaSchemaName =
                    (_revitDataProvider.ActiveDocument.GetElement(areaPlanIds.FirstOrDefault()) as ViewPlan)
                        ?.AreaScheme?.
                        Name ?? _revitDataProvider.ActiveDocument.Title;
                // Assigned inside the callback and checked after Run returns.
                ViewSheet result = null;
                await _revitDataProvider.ExternalEventRunner.Run((_) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateSheet"));
                        // Полученная схема из целевого идентификатора штампа
                        var titleBlock = _revitDataProvider.ActiveDocument.GetElement(titleBlockId);

                        // Создание листа
                        result = ViewSheet.Create(_revitDataProvider.ActiveDocument, titleBlock.Id);
                        // Sheet naming: with a blank name the sheets are called schemaName-1,
                        // schemaName-2 and so on. Otherwise the first choice is name, then
                        // name(1), name(2). If Plans and Plans(1) exist, the loop tries Plans,
                        // then Plans(1), and settles on Plans(2).
                        var sheetNumber = 1;
                        var sheetName = string.Empty;
                        bool isUnique = false;
                        // Existing sheet names are collected once, after the new sheet has been
                        // created, so the new sheet's default name is part of the list.
                        var areaPlans = new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                            .OfCategory(BuiltInCategory.OST_Sheets)
                            .WhereElementIsNotElementType()
                            .Cast<ViewSheet>().ToList();
                        while (!isUnique)
                        {
                            // В случае отсутствия имени листа использовать имя схемы и номер листа
                            if (String.IsNullOrWhiteSpace(name))
                            {
                                sheetName = $"{areaSchemaName}-{sheetNumber}";
                            }
                            else if (sheetNumber != 1)
                            {
                                sheetName = $"{name}({sheetNumber - 1})";
                            }
                            else
                            {
                                sheetName = name;
                            }

                            if (!areaPlans.Any(x => x.Name == sheetName))
                            {
                                isUnique = true;
                            }

                            sheetNumber++;
                        }

                        if (isUnique)
                        {
                            result.Name = sheetName;
                        }

                        transaction.Commit();
                    }
                });

                if (result == null)
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorSheetCreateOnSplit"));

                var tb = new FilteredElementCollector(_revitDataProvider.ActiveDocument, result.Id)
                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .FirstOrDefault();
                // An empty queue is an error. The recursive call below is made while the current
                // id is still queued, so it always starts with at least one id.
                if (areaPlanIds.Count == 0)
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorAddViewsToSheet"));

                // isFirstIteration controls the whole-sheet abort for an oversized view further
                // down.
                bool isFirstIteration = true;
                while (areaPlanIds.Count > 0)
                {
                    // The front id is removed only once its viewport is placed or skipped. On
                    // overflow, the same view becomes the first one on the next sheet.
                    var currentAreaPlanId = _revitDataProvider.ActiveDocument.GetElement(areaPlanIds.First()).Id;
                    double xOffset = 0;
                    // For JERUSALEM, xOffset receives the extra paper width needed to give the
                    // plan a 12 cm margin. It is subtracted from the viewport centre when the
                    // viewport is placed.
                    if (muniType == MUNI_TYPE.JERUSALEM)
                    {
                        IsAreaPlanCropBoxValid(_revitDataProvider.ActiveDocument.GetElement(currentAreaPlanId).UniqueId, out xOffset);
                    }

                    // A view can be placed on only one sheet, so any viewport already showing this
                    // plan is deleted before it is placed here.
                    var viewWithTheSamePlan = new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                        .OfCategory(BuiltInCategory.OST_Viewports)
                        .WhereElementIsNotElementType()
                        .Cast<Viewport>().FirstOrDefault(x => x.ViewId == currentAreaPlanId);

                    if (viewWithTheSamePlan != null)
                        await DeleteElement(viewWithTheSamePlan.UniqueId);

                    // The viewport is first created at the origin only so its outline can be
                    // measured. It is then moved into place, or deleted if it does not fit.
                    Viewport viewPort = null;
                    await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                    {
                        using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                        {
                            transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateViewport"));
                            var dummyPoint = new XYZ(0, 0, 0); // Dummy point - will be replaced
                            viewPort = Viewport.Create(_revitDataProvider.ActiveDocument, result.Id,
                                currentAreaPlanId, dummyPoint);
                            transaction.Commit();
                        }
                    });

                    if (viewPort == null)
                        throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorViewPortCreateOnSplit"));

                    // Получения габарита viewport
                    var boxOutline = viewPort.GetBoxOutline();

                    // Получения высоты и длины планов площадей
                    var getHeightOfCurrentAreaPlan = boxOutline.MaximumPoint.Y - boxOutline.MinimumPoint.Y;
                    // Height and width come from the viewport's box outline on the sheet, in feet.
                    var getLenghtOfCurrentAreaPlan = boxOutline.MaximumPoint.X - boxOutline.MinimumPoint.X;
                    // While isFirstIteration is set, a view wider than the whole sheet deletes the
                    // sheet just created and aborts the layout with ErrorViewToBig.
                    if (getLenghtOfCurrentAreaPlan > maxLength && isFirstIteration)
                    {
                        await DeleteElement(result.UniqueId);
                        throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorViewToBig"));
                    }

                    // Если длина больше максимальной пропускай
                    if (getLenghtOfCurrentAreaPlan > maxLength)
                    {
                        areaPlanIds.Remove(areaPlanIds.First());
                        _statusManager.UpdateProgress();
                        continue;
                    }

                    // Если следующая длина в сумме < чем макс, то размести на том же листе

                    currentLength += horOffset + getLenghtOfCurrentAreaPlan;
                    // Иначе размести на новом и обнови основной лист
                    if (currentLength > maxLength)
                    {
                        // On overflow, the tentative width added above is undone, the measuring
                        // viewport is deleted, and a new sheet is started through recursion with
                        // the same queue. When that call returns the queue is empty, so this loop
                        // ends and only this sheet's title block sizing remains.
                        currentLength -= horOffset + getLenghtOfCurrentAreaPlan;
                        await DeleteElement(viewPort.UniqueId);
                        await CreateSheets(muniType, areaPlanIds, titleBlockId, horOffset, vertOffset,
                            maxHeight, maxLength, name, isLengthConstant);
                    }
                    else
                    {
                        // Each placement runs in its own transaction.
                        await _revitDataProvider.ExternalEventRunner.Run((_) =>
                        {
                            using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                            {
                                transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("UpdateViewportPosition"));
                                XYZ newBoxCenter = null;

                                // Увеличиваем максимальную высоту, если появился новый вид большей высоты
                                if (getHeightOfCurrentAreaPlan > maxHeight - (previousHeight + vertOffset))
                                {
                                    // A view taller than the space left in the current column
                                    // starts a new column. Resetting previousHeight sends it into
                                    // the first branch below.
                                    previousHeight = 0;
                                }

                                // Обновляем текущие размеры листа
                                // Если нет предыдущих планов площадей, то новые задаем координаты на максимальное значение высоты и длины

                                if (previousHeight == 0)
                                {
                                    // In a new column, the sheet height grows to this view plus a
                                    // gap above and below, but only when that is taller than
                                    // before.
                                    if (getHeightOfCurrentAreaPlan > currentHeight)
                                    {
                                        currentHeight = getHeightOfCurrentAreaPlan + 2 * vertOffset;
                                    }

                                    // previousHeight now marks the top of this column, the view
                                    // plus two gaps, and previousLength records the column width
                                    // that stacking compares against.
                                    previousHeight = getHeightOfCurrentAreaPlan + 2 * vertOffset;
                                    previousLength = getLenghtOfCurrentAreaPlan;
                                    // The centre sits one gap left of currentX and one gap above
                                    // currentY. currentX then moves left past the view, its gap
                                    // and any xOffset, and currentLength absorbs the xOffset.
                                    newBoxCenter = new XYZ(currentX - (horOffset + getLenghtOfCurrentAreaPlan * 0.5),
                                        currentY + (vertOffset + getHeightOfCurrentAreaPlan * 0.5), 0);
                                    previousX = currentX;
                                    currentX -= horOffset + getLenghtOfCurrentAreaPlan + xOffset;
                                    currentLength += xOffset;
                                }
                                // Если нужно добавить на тот же лист, то добавь
                                else if (maxHeight - (previousHeight + vertOffset) >= getHeightOfCurrentAreaPlan)
                                {
                                    // When the view is stacked onto the current column, the sheet
                                    // height grows if this column is now the tallest.
                                    if (getHeightOfCurrentAreaPlan + vertOffset + previousHeight > currentHeight)
                                    {
                                        currentHeight = getHeightOfCurrentAreaPlan + vertOffset + previousHeight;
                                    }

                                    // The view is centred horizontally from the column's right
                                    // start previousX and vertically just above previousHeight.
                                    newBoxCenter = new XYZ(previousX - (horOffset + getLenghtOfCurrentAreaPlan * 0.5),
                                        currentY + (previousHeight + getHeightOfCurrentAreaPlan * 0.5), 0);
                                    previousHeight += getHeightOfCurrentAreaPlan + vertOffset;

                                    // Undoes the width added before this branch, except for any
                                    // extra width. With horOffset 1, a previous width of 10 and
                                    // this view 12 wide, currentLength gained 13 and now loses 11,
                                    // a net 2, and currentX moves 2 further left. A view 8 wide
                                    // gains 9 and loses 9, a net 0.
                                    double lenghtShift = getLenghtOfCurrentAreaPlan > previousLength
                                        ? horOffset + getLenghtOfCurrentAreaPlan - (getLenghtOfCurrentAreaPlan - previousLength)
                                        : horOffset + getLenghtOfCurrentAreaPlan;

                                    double xShift = getLenghtOfCurrentAreaPlan > previousLength
                                        ? getLenghtOfCurrentAreaPlan - previousLength
                                        : 0;

                                    currentLength -= lenghtShift;
                                    currentX -= xShift;
                                }

                                // The JERUSALEM margin shift is applied on both branches, moving
                                // the viewport left by xOffset before SetBoxCenter.
                                newBoxCenter = new XYZ(newBoxCenter.X - xOffset, newBoxCenter.Y, newBoxCenter.Z);
                                viewPort.SetBoxCenter(newBoxCenter);
                                transaction.Commit();
                            }
                        });

                        // The id is removed and progress is reported only after a successful
                        // placement.
                        areaPlanIds.Remove(areaPlanIds.First());
                        _statusManager.UpdateProgress();
                    }
                }

                // Title block width is maxLength when the used width plus a trailing gap reaches
                // it, or when isLengthConstant is set. Otherwise it is rounded up to a whole
                // centimetre, since a foot is 30.48 cm. For 2.0 ft used: 60.96 cm rounds up to 61
                // cm, about 2.0013 ft.
                var length = (currentLength + horOffset) >= maxLength || isLengthConstant
                    ? maxLength
                    : Math.Ceiling((currentLength + horOffset) * 30.48) / 30.48;

                // Height follows the same rule, without a constant flag: capped at maxHeight,
                // otherwise rounded up to whole centimetres.
                var newHeight = currentHeight >= maxHeight
                    ? maxHeight
                    : Math.Ceiling(currentHeight * 30.48) / 30.48;

                // Writes both sizes, in feet, into the title block instance on this sheet. These
                // names must match the parameters that CreateTitleBlockFamilyDocument adds when
                // the generated family is used.
                await SetParameterValue(length, "ADR_Штамп_Длина_Дин", tb.UniqueId);
                await SetParameterValue(newHeight, "ADR_Штамп_Высота_Дин", tb.UniqueId);

                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorSheetCreateOnSplit") + msg);
            }
        }

        /// <summary>
        /// Создает документ семейства штампа, загружает семейство в активный документ,
        /// закрывает документ семейства и удаляет временные файлы.
        /// </summary>
        /// <returns>Семейство Revit для добавления на вид.</returns>
        public async Task<Family> CreateAndLoadFamily()
        {
            // Builds the family document, loads it into the active document through the runner
            // with FamilyLoadOptions, then closes it and deletes the temporary files.
            try
            {
                string familyName = "area_sheet.rfa";
                // A null document means neither template file was found.
                var newFamily = await CreateTitleBlockFamilyDocument(familyName);
                if (newFamily == null)
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("FailedToCreateFamilyDocument"));
                Family result = null;
                await _revitDataProvider.ExternalEventRunner.Run((_) =>
                {
                    result = newFamily.LoadFamily(_revitDataProvider.ActiveDocument, new FamilyLoadOptions());
                });

                if (result == null)
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("FailedToLoadFamily"));

                // The saved path is read before Close, because the family document is no longer
                // usable once it is closed.
                var fileDirectory = newFamily.PathName;
                newFamily.Close();
                // Also deletes a file named area_family.rfa in the same folder. File.Delete does
                // not throw when a file does not exist.
                var fileNewDirectory = fileDirectory.Replace("area_sheet.rfa", "area_family.rfa");
                File.Delete(fileDirectory);
                File.Delete(fileNewDirectory);
                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CreateAndLoadFamily") + msg);
            }
        }

        /// <summary>
        /// Создает список планов областей на основе указанной схемы областей, уровней и видов шаблонов.
        /// </summary>
        /// <param name="areaSchemaId">Id схемы областей, на основе которой создаются планы.</param>
        /// <param name="levelIds">>Id уровней с которым связаны создаваемые планы.</param>
        /// <param name="templateId">Id шаблона графических элементов видов, применяемого к создаваемым планам.</param>
        /// <param name="isCreateColorSchema">Создавать ли цветовые схемы для создаваемых планов.</param>
        /// <param name="buildingName"></param>
        /// <returns>Возвращает список созданных планов областей.</returns>
        public async Task<List<ViewPlan>> CreatePlans(string areaSchemaId, List<string> levelIds, string templateId, bool isCreateColorSchema, string buildingName = "")
        {
            // Creates one area plan for each level id that resolves, all in a single transaction,
            // optionally colouring each with the shared fill scheme and applying a template.
            try
            {
                var result = new List<ViewPlan>();
                var areaSchema = _revitDataProvider.ActiveDocument.GetElement(areaSchemaId);

                if (areaSchema == null)
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("AreaSchemaNotFound"));

                _internalDataRepository
                    .GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), areaSchemaId);
                
                // The template is resolved before the callback. An id that does not resolve leaves
                // it null, and no template is applied.
                var template = _revitDataProvider.ActiveDocument.GetElement(templateId);
                await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                {
                    using var transaction = new Transaction(_revitDataProvider.ActiveDocument);
                    transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateViewPlan"));
                    foreach (var levelId in levelIds)
                    {
                        ViewPlan viewPlan = null;
                        var level = _revitDataProvider.ActiveDocument.GetElement(levelId);
                        // Level ids that do not resolve are skipped silently.
                        if (level != null)
                        {
                            viewPlan = ViewPlan.CreateAreaPlan(_revitDataProvider.ActiveDocument, areaSchema.Id, level.Id);

                            // A null plan leaves the callback before Commit, so the using
                            // declaration disposes the transaction without committing it.
                            if (viewPlan == null)
                                return;

                            try
                            {
                                // Appends " - buildingName" to the default view name. A rename
                                // that throws, for example on a duplicate view name, is ignored so
                                // that the plan is still returned under its default name.
                                viewPlan.Name = string.Concat(viewPlan.Name, " - ", buildingName);
                            }
                            catch (Exception)
                            {
                                // ignored
                            }

                            result.Add(viewPlan);

                            if (isCreateColorSchema)
                            {
                                // The Areas category id is the key under which the plan's fill
                                // scheme is assigned.
                                var areaCategory =
                                    _revitDataProvider.ActiveDocument.Settings.Categories[BuiltInCategory.OST_Areas];
                                // Every plan of this area scheme gets the same _для ADR Helper
                                // scheme, coloured by Назначение помещения.
                                var colorFillSchema =
                                    CreateAreaPlanColorFillSchema((areaSchema as AreaScheme)!, "Назначение помещения");
                                viewPlan.SetColorFillSchemeId(areaCategory.Id, colorFillSchema.Id);
                            }

                            // When a template was given, it is assigned as the plan's view
                            // template.
                            if (template != null)
                            {
                                viewPlan.ViewTemplateId = template.Id;
                            }
                        }
                    }

                    transaction.Commit();
                });
                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CreatePlans") + msg);
            }
        }

        /// <summary>
        /// Создает план области на основе указанной схемы области и уровня, 
        /// а также обеспечивает опциональное применение шаблона к созданному плану области.
        /// </summary>
        /// <param name="areaSchemaId">Id схемы области для создания плана.</param>
        /// <param name="levelIds">Id уровня объекта для создания плана.</param>
        /// <param name="templateId">Id шаблона для применения к созданному плану.</param>
        /// <returns>Объект плана области.</returns>
        public async Task<ViewPlan> CreatePlan(string areaSchemaId, string levelIds, string templateId)
        {
            // Stays null unless a level resolves and CreateAreaPlan succeeds.
            ViewPlan result = null;
            try
            {
                var areaSchema = _revitDataProvider.ActiveDocument.GetElement(areaSchemaId);

                if (areaSchema == null)
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("AreaSchemaNotFound"));

                _internalDataRepository
                    .GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, nameof(AreaSchemaDataDM), areaSchemaId);

                var template = _revitDataProvider.ActiveDocument.GetElement(templateId);
                // Single-level variant in which every early exit still commits. A missing level or
                // a failed plan returns null without an error, and a missing template returns the
                // plan without one.
                await _revitDataProvider.ExternalEventRunner.Run((_) =>
                {
                    using var transaction = new Transaction(_revitDataProvider.ActiveDocument);
                    transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateViewPlan"));
                    var level = _revitDataProvider.ActiveDocument.GetElement(levelIds);
                    if (level == null)
                    {
                        transaction.Commit();
                        return;
                    }
                    var viewPlan = ViewPlan.CreateAreaPlan(_revitDataProvider.ActiveDocument, areaSchema.Id, level.Id);
                    if (viewPlan == null)
                    {
                        transaction.Commit();
                        return;
                    }

                    result = viewPlan;
                    if (template == null)
                    {
                        transaction.Commit();
                        return;
                    }
                    viewPlan.ViewTemplateId = template.Id;
                    transaction.Commit();
                });
                return result;
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("CreatePlans") + msg);
            }
        }

        /// <summary>
        /// Создает документ семейства штампа из шаблона, добавляет параметры размеров
        /// и сохраняет его во временную папку.
        /// </summary>
        /// <param name="familyName">Имя файла семейства.</param>
        /// <returns>Документ семейства или null, если шаблон не найден.</returns>
        private async Task<Document> CreateTitleBlockFamilyDocument(string familyName = "area_sheet.rfa")
        {
            // The metric template is preferred, then the imperial one. When neither file exists,
            // null is returned, which CreateAndLoadFamily turns into FailedToCreateFamilyDocument.
            try
            {
                string templatePath;
                if (File.Exists(SD.TITLE_BLOCK_TEMPLATE_METRIC_PATH))
                {
                    templatePath = SD.TITLE_BLOCK_TEMPLATE_METRIC_PATH;
                }
                else if (File.Exists(SD.TITLE_BLOCK_TEMPLATE_IMPERIAL_PATH))
                {
                    templatePath = SD.TITLE_BLOCK_TEMPLATE_IMPERIAL_PATH;
                }
                else
                {
                    return null;
                }

                // NewFamilyDocument is called before the runner callback; only the edits below are
                // queued.
                var newFamily = _revitDataProvider.ActiveDocument.Application.NewFamilyDocument(templatePath);

                if (newFamily == null)
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("FailedToCreateFamilyDocument"));

                await _revitDataProvider.ExternalEventRunner.Run((_) =>
                {
                    using (var transaction = new Transaction(newFamily))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateSizeParameter"));
                        var familyManager = newFamily.FamilyManager;

                        // Creates a family type named Штамп before the size parameters are added.
                        familyManager.NewType("Штамп");


                        // Adds two instance length parameters, as the true argument requests, in
                        // the Geometry group. CreateSheets later writes sheet width and height
                        // into them by these exact names.
                        var labelForLength = familyManager.AddParameter("ADR_Штамп_Длина_Дин",
                            GroupTypeId.Geometry, SpecTypeId.Length, true);
                        var labelForHeight = familyManager.AddParameter("ADR_Штамп_Высота_Дин",
                            GroupTypeId.Geometry, SpecTypeId.Length, true);
                        // Template dimensions are labelled by direction. Exactly horizontal lines,
                        // |X| == 1, drive the length parameter, and exactly vertical ones drive
                        // the height. Slanted dimensions are left alone.
                        foreach (var dimension in new FilteredElementCollector(newFamily)
                                     .OfCategory(BuiltInCategory.OST_Dimensions)
                                     .WhereElementIsNotElementType()
                                     .ToList().Cast<Dimension>().ToList())
                        {
                            if (dimension.Curve is Line line)
                            {
                                if (Math.Abs(line.Direction.X) == 1d)
                                {
                                    dimension.FamilyLabel = labelForLength;
                                }
                                else if (Math.Abs(line.Direction.Y) == 1d)
                                {
                                    dimension.FamilyLabel = labelForHeight;
                                }
                            }
                        }

                        var lines = new FilteredElementCollector(newFamily)
                            .OfCategory(BuiltInCategory.OST_Lines)
                            .ToList();

                        // Moves three of the template's border lines. Among vertical lines, the
                        // one with the largest origin X seen so far becomes the right edge. Any
                        // vertical line that does not beat the running maximum is recorded as the
                        // left edge, with the last such line winning. Every non-vertical line
                        // competes for the lowest origin Y, which becomes the bottom edge.
                        if (lines.Count > 0)
                        {
                            var maxPossibleX = double.MinValue;
                            var maxPossibleY = double.MaxValue;
                            LocationCurve lcLineXMax = null;
                            LocationCurve lcLineXMin = null;
                            LocationCurve lcLineYMin = null;
                            XYZ outlineXMin = null;
                            XYZ outlineXMax = null;
                            XYZ outlineYMin = null;
                            foreach (var element in lines)
                            {
                                if (element is DetailLine line)
                                {
                                    var location = line.Location as LocationCurve;
                                    var curve = location.Curve as Line;
                                    if (Math.Abs(curve.Direction.X) == 0 && Math.Abs(curve.Direction.Y) == 1)
                                    {
                                        if (curve.Origin.X > maxPossibleX)
                                        {
                                            lcLineXMax = location;
                                            outlineXMax = curve.Origin;
                                            maxPossibleX = curve.Origin.X;
                                        }
                                        else
                                        {
                                            lcLineXMin = location;
                                            outlineXMin = curve.Origin;
                                        }
                                    }
                                    else
                                    {
                                        if (curve.Origin.Y < maxPossibleY)
                                        {
                                            lcLineYMin = location;
                                            outlineYMin = curve.Origin;
                                            maxPossibleY = curve.Origin.Y;
                                        }
                                    }
                                }
                            }

                            // The right edge is moved by -2X, mirroring it across X = 0, so X = 2
                            // goes to -2. The left and bottom edges are moved onto X = 0 and Y =
                            // 0. The frame then extends leftward from the origin, as CreateSheets
                            // also places viewports at negative X.
                            lcLineXMax.Move(new XYZ(-2.0 * outlineXMax.X, 0, 0));
                            lcLineXMin.Move(new XYZ(-1.0 * outlineXMin.X, 0, 0));
                            lcLineYMin.Move(new XYZ(0, -1.0 * outlineYMin.Y, 0));
                        }

                        transaction.Commit();
                    }
                });

                // Saved to the temp folder under familyName, overwriting any earlier file.
                // CreateAndLoadFamily deletes it after loading.
                var fileDirectory = Path.Combine(Path.GetTempPath(), familyName);
                newFamily.SaveAs(fileDirectory, new SaveAsOptions { OverwriteExistingFile = true });

                return newFamily;
            }
            catch (Exception ex)
            {
                throw new Exception(ExceptionMsg.GetMsg(ex));
            }
        }

        /// <summary>
        /// Проверяет, размещен ли на листе план площадей указанной схемы.
        /// </summary>
        /// <param name="x">Лист</param>
        /// <param name="areaSchemaId">UniqueId схемы</param>
        /// <returns></returns>
        private bool SheetContainsAreaPlanOfSchema(ViewSheet x, string areaSchemaId)
        {
            try
            {
                // Returns true as soon as one viewport shows an area plan whose scheme UniqueId
                // matches. Viewports of other view types are ignored.
                foreach (var viewportId in x.GetAllViewports())
                {
                    if (_revitDataProvider.ActiveDocument.GetElement(viewportId) is Viewport viewport)
                    {
                        if (_revitDataProvider.ActiveDocument.GetElement(viewport.ViewId) is ViewPlan plan &&
                            plan.ViewType == ViewType.AreaPlan)
                        {
                            if (plan.AreaScheme.UniqueId == areaSchemaId)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ExceptionMsg.GetMsg(ex));
            }
        }

        /// <summary>
        /// Переименовывает лист с указанноным идентификатором.
        /// </summary>
        /// <param name="sheetId">Идентификатор листа для переименования.</param>
        /// <param name="newName">Новое имя для листа.</param>
        public async Task RenameSheet(string sheetId, string newName)
        {
            // Unlike most methods here, this one adds no resource prefix to errors.
            await _revitDataProvider.ExternalEventRunner.Run((_) =>
            {
                using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                {
                    transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("RenameSheet"));
                    _revitDataProvider.ActiveDocument.GetElement(sheetId).Name = newName;
                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Показывает указанный элемент в Revit.
        /// </summary>
        /// <param name="elementId">Id элемента в Revit</param>
        public async Task ShowElement(string elementId)
        {
            try
            {
                // ShowElements brings the element into view in the UI, and the transaction wraps
                // that call and commits.
                await _revitDataProvider.ExternalEventRunner.Run((uiapp) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("ShowOrSelectElement"));
                        var element = _revitDataProvider.ActiveDocument.GetElement(elementId);
                        uiapp.ActiveUIDocument.ShowElements(element);
                        transaction.Commit();
                    }
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ShowOrSelectedElement") + msg);
            }
        }

        /// <summary>
        /// Показывает коллекцию элементов Revit.
        /// </summary>
        /// <param name="elementIds">Коллекция элементов Revit</param>
        public async Task ShowElements(ICollection<string> elementIds)
        {
            try
            {
                // TransactionHelper.UsingTransactionGroup wraps the show call in a named group.
                // Each id is resolved by UniqueId through GetElement.
                await _revitDataProvider.ExternalEventRunner.Run((uiapp) =>
                {
                    var transactionHelper = new TransactionHelper();
                    transactionHelper.UsingTransactionGroup(ResourceEmbeddedSrv.Instance.GetResource("ShowElements"), () =>
                    {
                        using var transaction = new Transaction(_revitDataProvider.ActiveDocument);
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("ShowOrSelectElement"));
                        var ids = elementIds.Select(x => _revitDataProvider.ActiveDocument.GetElement(x).Id).ToList();
                        uiapp.ActiveUIDocument.ShowElements(ids);
                        transaction.Commit();
                    });
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ShowElements") + msg);
            }
        }

        /// <summary>
        /// Shows elementIds, then temporarily isolates isolatedElementIds in the active view. Both
        /// steps run under one TransactionGroup, which is assimilated into a single undo entry.
        /// </summary>
        public async Task ShowAndIsolateElements(ICollection<string> elementIds, ICollection<string> isolatedElementIds)
        {
            try
            {
                var doc = _revitDataProvider.ActiveDocument;

                using (var tg = new TransactionGroup(doc))
                {
                    tg.Start(ResourceEmbeddedSrv.Instance.GetResource("ShowAndIsolateElements"));
                    
                    // ShowElements queues its own runner call. It is awaited so that the isolation
                    // below happens after the view has moved.
                    await ShowElements(elementIds);

                    // отдельная транзакция — только изоляция
                    await _revitDataProvider.ExternalEventRunner.Run((_) =>
                    {
                        using var t = new Transaction(doc);

                        t.Start(ResourceEmbeddedSrv.Instance.GetResource("ShowAndIsolateElements"));
                        var view = doc.ActiveView;

                        // Isolation is applied only when no temporary hide/isolate is already
                        // active, so an existing isolation is kept rather than replaced.
                        if (!view.IsTemporaryHideIsolateActive())
                        {
                            view.IsolateElementsTemporary(
                                isolatedElementIds.Select(x => doc.GetElement(x).Id).ToList());
                        }

                        t.Commit();
                    });

                    tg.Assimilate();
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Выделяет коллекцию элементов Revit.
        /// </summary>
        /// <param name="elementIds">Коллекция элементов Revit</param>
        public async Task SelectElements(ICollection<string> elementIds)
        {
            try
            {
                // Replaces the current selection with the resolved ids. No transaction is opened
                // for the selection change.
                await _revitDataProvider.ExternalEventRunner.Run((uiapp) =>
                {
                    uiapp.ActiveUIDocument.Selection.SetElementIds(elementIds
                        .Select(x => _revitDataProvider.ActiveDocument.GetElement(x).Id)
                        .ToList());
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("SelectElements") + msg);
            }
        }

        /// <summary>
        /// Устанавливает вид с указанным идентификатором в качестве активного.
        /// </summary>
        /// <param name="viewId">Id вида</param>
        public async Task SetActiveView(string viewId)
        {
            try
            {
                await _revitDataProvider.ExternalEventRunner.Run((uiapp) =>
                {
                    var view = _revitDataProvider.ActiveDocument.GetElement(viewId);
                    if (view is not View v)
                    {
                        throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorViewUndefinedActiveView"));
                    }

                    // Switches views only when the requested view is not already active.
                    if (!_revitDataProvider.ActiveDocument.ActiveView.Id.Equals(v.Id))
                    {
                        uiapp.ActiveUIDocument.ActiveView = v;
                    }

                    var uiView = uiapp.ActiveUIDocument.GetOpenUIViews()
                        .FirstOrDefault(x => x.ViewId == v.Id);
                    if (uiView != null)
                    {
                        // Outline is the view's extent on paper, in UV, and multiplying by Scale
                        // turns it into model feet. For a 1:100 view with outline corners (-0.5,
                        // -0.4) and (0.5, 0.4), the zoom rectangle becomes (-50, -40) to (50, 40).
                        var topLeft = new XYZ(v.Outline.Min.U, v.Outline.Min.V, 0) * v.Scale;
                        var bottomRight = new XYZ(v.Outline.Max.U, v.Outline.Max.V, 0) * v.Scale;

                        // When both corners are zero, the zoom falls back to a fixed 20 by 20 ft
                        // window around the origin.
                        if (topLeft.IsZeroLength() && bottomRight.IsZeroLength())
                        {
                            topLeft = new XYZ(-10, -10, 0);
                            bottomRight = new XYZ(10, 10, 0);
                        }

                        uiView.ZoomAndCenterRectangle(topLeft, bottomRight);
                    }

                    uiapp.ActiveUIDocument.RefreshActiveView();
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("SetActiveView") + msg);
            }
        }

        /// <summary>
        /// Подготовка видов к экспорту.
        /// </summary>
        /// <param name="viewIds">Id видов</param>
        /// <returns></returns>
        public async Task PrepareViewsToExport(ICollection<string> viewIds)
        {
            try
            {
                // Clearing first means only views passed in this call can be restored later, so
                // RestoreViewsAfterExport should follow with the same ids.
                _applicationSettingsService.RvtViewStatesCache.Clear();
                await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("PrepareViewToExport"));
                        foreach (var viewId in viewIds)
                        {
                            var viewElement = _revitDataProvider.ActiveDocument.GetElement(viewId);
                            if (viewElement == null)
                                continue;
                            // Views that are not plans are skipped and get no cached state.
                            if (viewElement is not ViewPlan viewPlan) 
                                continue;
                            // State is captured before any of the changes below, so a restore
                            // brings back the crop and display settings from before the export.
                            _applicationSettingsService.RvtViewStatesCache[viewId] = new ViewState(viewPlan);
                            if (!viewPlan.CropBoxActive)
                            {
                                viewPlan.CropBoxActive = true;
                            }

                            if (!viewPlan.CropBoxVisible)
                            {
                                viewPlan.CropBoxVisible = true;
                            }

                            // For templated plans, the VIS_GRAPHICS_EXT_REFS parameter is added to
                            // the template's non-controlled list. The template then no longer
                            // governs that setting in any view that uses it.
                            if (viewPlan.ViewTemplateId != ElementId.InvalidElementId)
                            {
                                var template = _revitDataProvider.ActiveDocument.GetElement(viewPlan.ViewTemplateId) as View;
                                var param = template.get_Parameter(BuiltInParameter.VIS_GRAPHICS_EXT_REFS);
                                var nonControlledTemplatesIds = template.GetNonControlledTemplateParameterIds().ToList();
                                if (!nonControlledTemplatesIds.Contains(param.Id))
                                {
                                    nonControlledTemplatesIds.Add(param.Id);
                                    template.SetNonControlledTemplateParameterIds(nonControlledTemplatesIds);
                                }
                            }

                            // Forces the display style to HLR for every prepared plan.
                            if (viewPlan.DisplayStyle != DisplayStyle.HLR)
                            {
                                viewPlan.DisplayStyle = DisplayStyle.HLR;
                            }
                        }

                        transaction.Commit();
                    }
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("SetActiveView") + msg);
            }
        }

        /// <summary>
        /// Восстанавливает параметры видов из кэша состояний видов.
        /// </summary>
        /// <param name="viewIds">Коллекция идентификаторов видов</param>
        public async Task RestoreViewsAfterExport(ICollection<string> viewIds)
        {
            try
            {
                await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        // Views with no cached state, or that no longer resolve to a ViewPlan, are
                        // left untouched.
                        transaction.Start("RestoreViewParameters");
                        foreach (var viewId in viewIds)
                        {
                            if (_applicationSettingsService.RvtViewStatesCache.ContainsKey(viewId))
                            {
                                if (_revitDataProvider.ActiveDocument.GetElement(viewId) is ViewPlan viewPlan)
                                {
                                    var viewState = _applicationSettingsService.RvtViewStatesCache[viewId];
                                    viewPlan.CropBoxActive = viewState.CropBoxActive;
                                    viewPlan.CropBoxVisible = viewState.CropBoxVisible;
                                    if (viewPlan.ViewTemplateId != ElementId.InvalidElementId)
                                    {
                                        var template = _revitDataProvider.ActiveDocument.GetElement(viewPlan.ViewTemplateId) as View;
                                        // The template's non-controlled list is written back
                                        // unchanged. Display style is restored only if
                                        // VIS_GRAPHICS_EXT_REFS is in that list, while plans
                                        // without a template always get their style back. The
                                        // template list changes made by PrepareViewsToExport are
                                        // left in place.
                                        var nonControlledTemplatesIds = template.GetNonControlledTemplateParameterIds().ToList();
                                        template.SetNonControlledTemplateParameterIds(nonControlledTemplatesIds);
                                        var param = template.get_Parameter(BuiltInParameter.VIS_GRAPHICS_EXT_REFS);
                                        if (nonControlledTemplatesIds.Contains(param.Id))
                                        {
                                            viewPlan.DisplayStyle = viewState.DisplayStyle;
                                        }
                                    }
                                    else
                                    {
                                        viewPlan.DisplayStyle = viewState.DisplayStyle;
                                    }
                                }
                            }
                        }

                        transaction.Commit();
                    }
                });
                _applicationSettingsService.RvtViewStatesCache.Clear();
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception("Ошибка при восстановлении валидности видов после экспорта: " + msg);
            }
        }

        /// <summary>
        /// Метод для таблицы размещения планов площадей, который создает цифровые метки кружков.
        /// </summary>
        /// <param name="points">Координаты для размещения элементов.</param>
        /// <param name="viewId">Id вида, на котором должны разместиться элементы.</param>
        /// <returns>Список Id созданных элементов.</returns>
        public async Task<List<string>> MultiplyMarkByCircleOnActiveView(List<BL.Models.BasePoint> points, string viewId)
        {
            // Draws one circle per point on the given view inside a TransactionGroup. It saves the
            // UniqueId of every created line in internal data and returns all ids in point order.
            var result = new List<string>();
            var doc = _revitDataProvider.ActiveDocument;
            var view = doc.GetElement(viewId) as View;
            using (var tg = new TransactionGroup(doc))
            {
                tg.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateCircles"));

                foreach (var point in points)
                {
                    var ids = await MultiplyMarkByCircleOnCurrentView(point, view);
                    foreach (var id in ids)
                    {
                        // Each id is saved under SD.NEW_SCHEMA_GUID with field
                        // SD.WARNING_MARK_EXCEED and the name MarkData.
                        await _internalDataRepository.SaveString(SD.NEW_SCHEMA_GUID, SD.WARNING_MARK_EXCEED,
                            id, "MarkData");
                        result.Add(id);
                    }
                }

                tg.Assimilate();
            }
            

            return result;
        }

        /// <summary>
        /// Создает на виде окружность из линий детализации стиля контуров в указанной точке.
        /// </summary>
        /// <param name="point">Центр окружности.</param>
        /// <param name="view">Вид, на котором размещаются линии.</param>
        /// <returns>Список UniqueId созданных линий.</returns>
        private async Task<List<string>> MultiplyMarkByCircleOnCurrentView(BL.Models.BasePoint point, View view)
        {
            var result = new List<string>();
            // The contour subcategory is found or created first, in its own runner call, because
            // its projection graphics style becomes the style of every line.
            var contourCategory = await GetOrCreateContourCategory(ResourceEmbeddedSrv.Instance.GetResource("ContourCategoryName"));
            var lineStyle = contourCategory.GetGraphicsStyle(GraphicsStyleType.Projection);

            await _revitDataProvider.ExternalEventRunner.Run((_) =>
            {
                var doc = _revitDataProvider.ActiveDocument;
                using var transaction = new Transaction(doc);
                transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateCircle"));
                // Radius 2.0 is in internal units, feet, so each circle is 4 ft across in the
                // model.
                var curves = CreateCircleCurves(new XYZ(point.X, point.Y, 0), 2.0);
                foreach (var curve in curves)
                {
                    var detailCurve = doc.Create.NewDetailCurve(view, curve);
                    detailCurve.LineStyle = lineStyle;
                    result.Add(detailCurve.UniqueId);
                }

                transaction.Commit();
            });

            return result;
        }

        /// <summary>
        /// Создает окружность из двух полуокружностей.
        /// </summary>
        /// <param name="center">Центр окружности.</param>
        /// <param name="radius">Радиус окружности.</param>
        /// <returns>Список дуг окружности.</returns>
        private List<Curve> CreateCircleCurves(XYZ center, double radius)
        {
            var curves = new List<Curve>();
            // Both arcs use x-axis (-1,0,0) and y-axis (0,1,0). For centre (0,0) and radius 2, the
            // first arc runs from (-2,0) over (0,2) to (2,0). The second runs from (2,0) under
            // (0,-2) back to (-2,0).
            var firstHalf = Arc.Create(center, radius, 0, Math.PI, new XYZ(-1, 0, 0), new XYZ(0, 1, 0));
            var secondHalf = Arc.Create(center, radius, Math.PI, 2 * Math.PI, new XYZ(-1, 0, 0), new XYZ(0, 1, 0));
            curves.Add(firstHalf);
            curves.Add(secondHalf);
            return curves;
        }


        /// <summary>
        /// Создает суб категорию Общие контуры для категории линий, чтобы линии, размещенные на виде, имели этот стиль.
        /// </summary>
        /// <returns>Созданная категория для линий.</returns>
        private async Task<Category> GetOrCreateContourCategory(string name)
        {
            Category result = null;

            var doc = _revitDataProvider.ActiveDocument;
            var categories = doc.Settings.Categories;
            var lineCat = categories.get_Item(BuiltInCategory.OST_Lines);

            // Looks for an exact, case-sensitive name match among the Lines subcategories. An
            // existing subcategory is returned as it is, without changing its colour.
            foreach (Category subCat in lineCat.SubCategories)
            {
                if (subCat.Name == name)
                {
                    result = subCat;
                    break;
                }
            }

            if (result != null)
                return result;

            await _revitDataProvider.ExternalEventRunner.Run((_) =>
            {
                using var t =new Transaction(doc);
            
                t.Start(ResourceEmbeddedSrv.Instance.GetResource("CreateCategory"));
                result = categories.NewSubcategory(lineCat, name);
                doc.Regenerate();
                // Only a newly created subcategory gets pure red (255, 0, 0); the document is
                // regenerated before the colour is set.
                result.LineColor = new Autodesk.Revit.DB.Color(255, 0, 0);
            
                t.Commit();
            });

            return result;
        }

        /// <summary>
        /// Удаляет элемент с указанным uniqId.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public async Task DeleteElement(string id)
        {
            try
            {
                // The element is resolved before the callback.
                var element = _revitDataProvider.ActiveDocument.GetElement(id);
                await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                {
                    using (var transaction = new Transaction(_revitDataProvider.ActiveDocument))
                    {
                        // The active view check compares UniqueId strings, so deleting the active
                        // view throws ErrorDeleteView before any transaction starts.
                        if (_revitDataProvider.ActiveDocument.ActiveView.UniqueId == id)
                            throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorDeleteView"));
                        transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("DeleteViewport"));
                        // The transaction is named after viewports, but any element is deleted the
                        // same way. Revit also removes elements that depend on it.
                        _revitDataProvider.ActiveDocument.Delete(element.Id);
                        transaction.Commit();
                    }
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("DeleteViewport") + msg);
            }
        }

        /// <summary>
        /// Разделение области большого размера
        /// </summary>
        /// <param name="outerArea"></param>
        /// <param name="areaPointMin"></param>
        /// <param name="areaPointMax"></param>
        /// <param name="lineMax"></param>
        /// <param name="lineMin"></param>
        public void SplitAreaWithIsland(Area outerArea, XYZ areaPointMin, XYZ areaPointMax, Line lineMax, Line lineMin)
        {
            // Edits the document directly, so the caller must hold an open transaction. Both
            // offsets are measured from the area's location point. With the area at (0,0,0),
            // areaPointMin (5,0,0) and areaPointMax (15,0,0), a copy is made at (15,0,0) and the
            // original is moved to (5,0,0).
            var doc = _revitDataProvider.ActiveDocument;
            var transform = areaPointMin - ((outerArea as Element).Location as LocationPoint).Point;
            var transform1 = areaPointMax - ((outerArea as Element).Location as LocationPoint).Point;

            var plane = doc.ActiveView.SketchPlane;
            var viewPlan = doc.ActiveView as ViewPlan;
            // The two boundary lines are created on the active view's sketch plane, in the active
            // plan, before the area is copied and moved.
            doc.Create.NewAreaBoundaryLine(plane, lineMax, viewPlan);
            doc.Create.NewAreaBoundaryLine(plane, lineMin, viewPlan);
            ElementTransformUtils.CopyElement(doc, (outerArea as Element).Id, transform1);
            ElementTransformUtils.MoveElement(doc, (outerArea as Element).Id, transform);
        }

        /// <summary>
        /// Возвращает видовой экран для вида с указанным идентификатором.
        /// </summary>
        /// <param name="viewId">Id вида</param>
        /// <returns>Вьюпорт, если вид с указанным идентификатором существует, иначе null</returns>
        public Viewport GetViewport(string viewId)
        {
            var view = _revitDataProvider.ActiveDocument.GetElement(viewId);

            // Searches all viewports in the document for the first one showing this view. Returns
            // null when the view is not placed on any sheet.
            var viewport = new FilteredElementCollector(_revitDataProvider.ActiveDocument)
                .OfCategory(BuiltInCategory.OST_Viewports)
                .WhereElementIsNotElementType()
                .Cast<Viewport>().FirstOrDefault(viewport => viewport.ViewId == view.Id);
            if (viewport != null)
            {
                return viewport;
            }

            return null;
        }

        /// <summary>
        /// Проверка активного вида.
        /// </summary>
        /// <param name="areaPlan">План площадей</param>
        /// <param name="error">Ошибка</param>
        /// <returns></returns>
        private bool ValidateAreaPlan(ViewPlan areaPlan, out string error)
        {
            error = null;
            // Null covers both a missing element and one that is not a ViewPlan, because callers
            // pass the result of an as-cast.
            if (areaPlan == null)
            {
                error = "Текущий вид не является видом плана площадей";
                return false;
            }

            if (areaPlan.AreaScheme == null)
            {
                error = ResourceEmbeddedSrv.Instance.GetResource("ErrorTextAreaSchemaNotFound");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Проверка области на соответствие схеме.
        /// </summary>
        /// <param name="area"></param>
        /// <param name="expectedScheme"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool ValidateAreaScheme(Area area, AreaScheme expectedScheme, out string error)
        {
            error = null;

            if (area == null)
            {
                error = "Проверяемый элемент не является элементом типа «Помещение»";
                return false;
            }

            var currScheme = area.AreaScheme;
            if (currScheme == null)
            {
                error = ResourceEmbeddedSrv.Instance.GetResource("ErrorTextAreaSchemaNotFound");
                return false;
            }

            // Schemes are compared by Id, so an area from any other scheme on the same level
            // fails.
            if (expectedScheme.Id != currScheme.Id)
            {
                error = ResourceEmbeddedSrv.Instance.GetResource("ErrorTextInvalidAreaSchema");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Шаблон тега по умолчанию.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private AreaTagType GetDefaultAreaTag(Document doc)
        {
            // Uses the document's default area tag type. With none set, it logs and throws, which
            // aborts AddAreaTagsToAreas before any tag is made.
            var tagType = GetDefaultTagType(doc, BuiltInCategory.OST_AreaTags) as AreaTagType;
            if (tagType == null)
            {
                var message = ResourceEmbeddedSrv.Instance.GetResource("ErrorNotDefaultTag");
                LogSrv.Instance.Error(message);

                throw new InvalidOperationException(message);
            }

            return tagType;
        }
        
        /// <summary>
        /// Добавление тега области.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="viewPlan"></param>
        /// <param name="areaUniqId"></param>
        /// <param name="expectedScheme"></param>
        /// <param name="tagType"></param>
        private void AddAreaTag(Document doc, ViewPlan viewPlan,
            string areaUniqId, AreaScheme expectedScheme, AreaTagType tagType)
        {
            var area = doc.GetElement(areaUniqId) as Area;

            // An area that fails the scheme check is logged and skipped instead of aborting the
            // batch.
            if (!ValidateAreaScheme(area, expectedScheme, out var err))
            {
                LogSrv.Instance.Error(err);
                return;
            }
            

            // Each area gets its own transaction. A failure rolls back only that tag and is
            // logged, so the remaining areas are still tagged.
            using var t = new Transaction(doc, ResourceEmbeddedSrv.Instance.GetResource("CreateTagOnCurrentView"));

            t.Start();
            try
            {
                CreateAreaTag(doc, viewPlan, area, tagType);
                t.Commit();
            }
            catch (Exception ex)
            {
                t.RollBack();
                LogSrv.Instance.Error($"CreateAreaTag: {areaUniqId} - {ExceptionMsg.GetMsg(ex)}");
            }
        }
        
        /// <summary>
        /// Добавляет тег области на текущем виде площадей.
        /// </summary>
        /// <param name="viewId">Id вида, на котором необходимо разместить тег.</param>
        /// <param name="areasId">Список Id областей, которые должен отметить тег.</param>
        public async Task AddAreaTagsToAreas(string viewId, List<string> areasId)
        {
            try
            {
                // The whole batch runs inside one runner callback. The default tag type and the
                // plan are checked once, before the loop.
                await _revitDataProvider.ExternalEventRunner.Run((_ ) =>
                {
                    var doc = _revitDataProvider.ActiveDocument;
                    var defaultAreaTag = GetDefaultAreaTag(doc);

                    var areaPlan = doc.GetElement(viewId) as ViewPlan;
                    if (!ValidateAreaPlan(areaPlan, out string e))
                    {
                        LogSrv.Instance.Error(e);
                        throw new InvalidOperationException(e);
                    }

                    // Every area must belong to the plan's own area scheme.
                    var expectedScheme = areaPlan.AreaScheme;
                   
                    foreach (var id in areasId)
                    {
                        AddAreaTag(doc, areaPlan, id, expectedScheme, defaultAreaTag);
                    }
                });
            }
            catch (Exception ex)
            {
                var msg = ExceptionMsg.GetMsg(ex);
                var errorMessage = ResourceEmbeddedSrv.Instance.GetResource("CreateTagOnCurrentViewError") + ": " + msg;
                LogSrv.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Размещает тег области планировки (AreaTag) на указанном виде (areaPlanView) для заданной области (area).
        /// </summary>
        /// <param name="doc">Текущий активный документ Revit</param>
        /// <param name="areaPlanView">План площадей (вид, содержащий область)</param>
        /// <param name="area">Область планировки</param>
        /// <param name="defaultAreaTagType"></param>
        /// <returns>Созданный тег области или `null`, если тег не был размещен</returns>
        /// <exception cref="ArgumentNullException">Выбрасывается, если один из обязательных параметров равен `null`.</exception>
        public static AreaTag CreateAreaTag(Document doc, ViewPlan areaPlanView, Area area,
            AreaTagType defaultAreaTagType)
        {
            // Static helper that needs a transaction opened by the caller, as AddAreaTag provides.
            AreaTag result = null;

            // Проверка входных параметров
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }

            if (areaPlanView == null)
            {
                throw new ArgumentNullException(nameof(areaPlanView));
            }

            if (area == null)
            {
                throw new ArgumentNullException(nameof(area));
            }

            // Получаем положение (центр) области
            var locationPoint = (area as Element).Location as LocationPoint;
            // An unplaced area has no LocationPoint; it is logged and null is returned.
            if (locationPoint == null)
            {
                LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource("ErrorCreateMarkAreaNotAllocation"));
                return result;
            }

            // Размещение тега
            var point = locationPoint.Point;
            // The tag is placed at the area's location point, and the Z value is dropped.
            var uv = new UV(point.X, point.Y); // Конвертация XYZ в UV

            result = doc.Create.NewAreaTag(areaPlanView, area, uv);
            
            doc.Regenerate();

            // The document is regenerated before this check. An orphaned tag is kept and returned
            // with only a warning, and the type, pin and leader adjustments below are skipped.
            if (result.IsOrphaned)
            {
                LogSrv.Instance.Warn(ResourceEmbeddedSrv.Instance.GetResource("ErrorCreateMarkOrphan"));
                return result;
            }

            if (defaultAreaTagType != null)
            {
                // The default type replaces the type that NewAreaTag chose only when the two
                // differ.
                if (result.AreaTagType?.Id != defaultAreaTagType.Id)
                {
                    result.AreaTagType = defaultAreaTagType;
                    doc.Regenerate();
                }
            }
            
            if (result.Pinned)
            {
                result.Pinned = false;
            }
            
            // Tags always end up unpinned and without a leader.
            result.HasLeader = false;

            doc.Regenerate();
            return result;
        }

        /// <summary>
        /// Возвращает тип тега по умолчанию для указанной категории.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="tagCategory">Категория тега.</param>
        /// <returns>Тип тега или <c>null</c>, если тип по умолчанию не найден.</returns>
        public static ElementType GetDefaultTagType(Document doc, BuiltInCategory tagCategory)
        {
            // The category enum is turned into an ElementId. GetDefaultFamilyTypeId returns
            // InvalidElementId when there is no default, and that case maps to null.
            var bic = new ElementId(tagCategory);
            var defaultTypeId = doc.GetDefaultFamilyTypeId(bic);

            if (defaultTypeId == ElementId.InvalidElementId)
                return null;

            return doc.GetElement(defaultTypeId) as ElementType;
        }

        /// <summary>
        /// Получает уникальный идентификатор типа тега площадей по умолчанию.
        /// </summary>
        /// <returns>Уникальный идентификатор типа тега площадей по умолчанию.</returns>
        public string GetDefaultAreaTagType()
        {
            var tagType =
                GetDefaultTagType(_revitDataProvider.ActiveDocument, BuiltInCategory.OST_AreaTags) as AreaTagType;
            // Returns null when there is no default type, or when the default is not an
            // AreaTagType.
            return tagType?.UniqueId;
        }

        /// <summary>
        /// Подсчитывает общее количество изображений на листе и на размещенных на нем видах.
        /// </summary>
        /// <param name="sheetId"></param>
        public int GetImageCounOnSheet(string sheetId)
        {
            // A blank id, or one that does not resolve to a sheet, counts as 0.
            if (string.IsNullOrEmpty(sheetId))
            {
                return 0;
            }

            var sheet = _revitDataProvider.ActiveDocument.GetElement(sheetId) as ViewSheet;
            if (sheet == null)
            {
                return 0;
            }

            // Images placed directly on the sheet are counted first, then those on each view shown
            // in its viewports. A sheet with 1 image and two views holding 2 and 0 images gives 3.
            int imageCount = CountImagesOnView(sheet);
            var viewPorts = sheet.GetAllViewports();
            if (viewPorts is {Count: 0})
            {
                return imageCount;
            }

            foreach (var viewPortId in viewPorts)
            {
                // Ids that do not resolve to a viewport, or to a view, are skipped.
                if (_revitDataProvider.ActiveDocument.GetElement(viewPortId) is not Viewport viewPort)
                {
                    continue;
                }

                if (_revitDataProvider.ActiveDocument.GetElement(viewPort.ViewId) is not View view)
                {
                    continue;
                }

                var countImageOnCurrentPort = CountImagesOnView(view);
                imageCount += countImageOnCurrentPort;
            }

            return imageCount;
        }

        /// <summary>
        /// Получает количество вставленных изображений на указанном виде.
        /// </summary>
        /// <param name="view">Вид, на котором нужно посчитать количество изображений.</param>
        /// <returns>Количество вставленных изображений на виде.</returns>
        private int CountImagesOnView(View view)
        {
            if (view == null)
            {
                return 0;
            }

            // Counts raster image instances visible in the view, using a view-scoped collector.
            return new FilteredElementCollector(_revitDataProvider.ActiveDocument, view.Id)
                .OfCategory(BuiltInCategory.OST_RasterImages)
                .WhereElementIsNotElementType()
                .ToList()
                .Count;
        }

        /// <summary>
        /// Возвращает цвет штриховки на плане, соответствующий типу пятна из цветовой схемы
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="areaId"></param>
        /// <param name="areaTypeName"></param>
        /// <returns></returns>
        public string GetAreaTypeHexColor(string viewId, string areaId, string areaTypeName)
        {
            // Every failed step returns an empty string rather than null. That covers a blank type
            // name, an unknown view or area, no Areas fill scheme on the plan, no visible matching
            // entry, and no colour.
            if (string.IsNullOrWhiteSpace(areaTypeName)) return string.Empty;
            var areaPlanView =
                _revitDataProvider.ActiveDocument.GetElement(viewId) as ViewPlan;
            var areaRevit = _revitDataProvider.ActiveDocument.GetElement(areaId) as Area;
            if (areaPlanView == null || areaRevit == null) return string.Empty;

            var areaCategory = _revitDataProvider.ActiveDocument.Settings.Categories[BuiltInCategory.OST_Areas];
            var colorFillSchemaId = areaPlanView.GetColorFillSchemeId(areaCategory.Id);
            if (_revitDataProvider.ActiveDocument.GetElement(colorFillSchemaId) is not ColorFillScheme colorFillScheme)
                return string.Empty;
            var categorySchemes = colorFillScheme.GetEntries();
            ColorFillSchemeEntry colorFillSchemeEntry = null;
            // Entry values match the type name case-insensitively, the same rule
            // AddEntriesToColorFillSchema uses when it skips duplicates.
            colorFillSchemeEntry = categorySchemes.FirstOrDefault(x =>
                string.Equals(x.GetStringValue(), areaTypeName, StringComparison.InvariantCultureIgnoreCase));

            if (colorFillSchemeEntry == null || !colorFillSchemeEntry.IsVisible)
                return string.Empty;

            var color = colorFillSchemeEntry.Color;
            if (color == null)
                return string.Empty;
            byte r = color.Red;
            byte g = color.Green;
            byte b = color.Blue;

            // Gives two uppercase hex digits per channel, so (255, 128, 0) becomes #FF8000.
            return $"#{r:X2}{g:X2}{b:X2}";
        }
    }
}
