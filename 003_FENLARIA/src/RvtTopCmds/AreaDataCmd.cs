/*
 * Copies an area scheme into the active document and renames it. Execute creates a temporary
 * project document with imperial units and copies that document's first non-gross area scheme
 * across, all in one transaction. It renames the copy if its name parameter is writable, then
 * closes the temporary document unsaved before committing. Any exception is logged and yields
 * Failed. CreateNewAreaSchema looks up an existing scheme and wraps its errors in a localized
 * message.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using FENLARIA.Exceptions;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AreaDataCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            Document doc = uiApp.ActiveUIDocument.Document;
            try
            {
                // The copy and the rename share this transaction, so an exception before Commit
                // keeps neither.
                using (Transaction t = new Transaction(doc, ResourceEmbeddedSrv.Instance.GetResource("Создание схем площадей")))
                {
                    t.Start();

                    Document newDoc = uiApp.Application.NewProjectDocument(UnitSystem.Imperial);

                    // First throws when no non-gross scheme exists, and the catch below then
                    // returns Failed.
                    var newCopyScheme = new FilteredElementCollector(newDoc).OfClass(typeof(AreaScheme)).Cast<AreaScheme>().First(s => s.IsGrossBuildingArea == false);

                    CopyPasteOptions option = new();
                    // CopyElements returns the ids of the elements created in the active document;
                    // the identity transform leaves the copy unmoved.
                    var ids = ElementTransformUtils.CopyElements(newDoc, new List<ElementId> { newCopyScheme.Id }, doc, Transform.Identity, option);
                    doc.Regenerate();

                    var newPasteAreaSchemeId = ids.First();
                    AreaScheme newPasteAreaScheme = doc.GetElement(newPasteAreaSchemeId) as AreaScheme;
                    var nameParameter = newPasteAreaScheme.get_Parameter(BuiltInParameter.AREA_SCHEME_NAME);
                    // If the name parameter is missing or read-only, the copied name is left
                    // unchanged.
                    if (nameParameter != null && !nameParameter.IsReadOnly)
                    {
                        nameParameter.Set("Виртуальные границы");
                    }

                    newDoc.Close(false);
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error(ex.Message ?? "");
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public AreaScheme CreateNewAreaSchema(Document doc, UIApplication uiApp, string name)
        {
            try
            {
                // Prefers the scheme named by the localized resource text and otherwise falls back
                // to the document's first scheme.
                var scheme = new FilteredElementCollector(doc).OfClass(typeof(AreaScheme)).Cast<AreaScheme>().FirstOrDefault(x => x.Name == ResourceEmbeddedSrv.Instance.GetResource("Виртуальные границы")) ??
                    new FilteredElementCollector(doc).OfClass(typeof(AreaScheme)).Cast<AreaScheme>().FirstOrDefault();

                if (scheme == null)
                {
                    throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("Требуется загрузить в проект любую схему, нуждаемую в записи данных"), null);
                }

                using (Transaction t = new(doc))
                {
                    t.Start(ResourceEmbeddedSrv.Instance.GetResource("Копирование и переименование схемы"));
                    t.Commit();
                }

                return null;
            }
            catch (Exception ex)
            {
                // This catch also receives the AAreaException thrown above, so every failure is
                // rethrown as a plain Exception carrying a localized prefix and the extracted
                // message.
                var msg = ExceptionMsg.GetMsg(ex);


                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("Не удалось создать схему для записи данных о контурах помещений:\r\n") + msg);
            }
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Returns true regardless of the active view or document.
            return true;
        }
    }
}
