/*
 * Keeps one string on each element in Revit extensible storage. Load and Save both find the
 * element by id and then resolve the schema through GetSchema; Load only looks the schema up,
 * while Save builds it on first use. Reads run directly, but writes go through the external event
 * runner inside a named transaction. Errors from either path reach the caller as a new exception
 * carrying a resource prefix and the flattened message.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using FENLARIA.SL;
using static FENLARIA.Utils.ExceptionMsg;

namespace FENLARIA.DL.RevitAccess
{
    /// <summary>
    /// Reads and writes one string per element in extensible storage. A schema made here is named
    /// schemaName and has one field of that name; as one GUID serves every kind of record, each call
    /// reads and writes that one field whatever name it passes.
    /// </summary>
    public class InternalDataStorageProvider : IInternalDataStorageProvider
    {
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IApplicationSettingsService _applicationSettingsService;
        public InternalDataStorageProvider(IRevitDataProvider revitDataProvider, IApplicationSettingsService appSettingsService)
        {
            _revitDataProvider = revitDataProvider;
            _applicationSettingsService = appSettingsService;
        }
        public string Load(Guid schemaGuid, string schemaName, string elementId)
        {
            try
            {
                var jsonData = string.Empty;
                // The id string goes to GetElement(string), which resolves unique ids. A missing
                // element throws, and the catch below wraps that error.
                var element= _revitDataProvider.ActiveDocument.GetElement(elementId);
                if (element == null)
                {
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorElementNotExist"));
                }
                var schema = GetSchema(schemaGuid, schemaName, schemaName);
                // When no schema with this GUID is loaded, nothing can be stored under it, so an
                // empty string is returned.
                if (schema == null)
                {
                    return jsonData;
                }
                // The field name is replaced by the schema's first field, so the check on the next
                // line fails only when the schema has no fields.
                schemaName = schema.ListFields().FirstOrDefault()?.FieldName ?? schemaName;
                var test = (schema.ListFields() ?? new List<Field>()).Any(x => x.FieldName == schemaName);
                if (!test)
                {
                    return string.Empty;
                }
                var savedEntity = element.GetEntity(schema);
                // An element with no entity for this schema gives an invalid entity, and the
                // method then returns the empty string.
                if (savedEntity.IsValid())
                {
                    jsonData = savedEntity.Get<string>(schema.GetField(schemaName));
                }
                return jsonData;
            }
            catch (Exception ex)
            {
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorLoadData") + ex.GetMsg());
            }
        }

        public async Task Save(Guid schemaGuid, string schemaName, string data, string elementId, string? transactionName = null)
        {
            try
            {
                var element = _revitDataProvider.ActiveDocument.GetElement(elementId);
                if (element == null)
                {
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorElementNotExist"));
                }
                // Passing true builds the schema when the lookup fails, so First below finds the
                // single string field that the build adds.
                var schema = GetSchema(schemaGuid, schemaName, schemaName, true);
                var field = schema.ListFields().First();
                var writeEntity = new Entity(schema);
                // A null transaction name falls back to the SaveSettings resource text, which also
                // becomes the log message after the commit.
                if (transactionName == null)
                {
                    transactionName = ResourceEmbeddedSrv.Instance.GetResource("SaveSettings");
                }
                await _revitDataProvider.ExternalEventRunner.Run((uiapp) =>
                {
                    using (Transaction t = new Transaction(this._revitDataProvider.ActiveDocument))
                    {
                        t.Start(transactionName);
                        // Set and SetEntity run inside the transaction because SetEntity modifies
                        // the document. SetEntity replaces any entity of this schema already on
                        // the element.
                        writeEntity.Set(field, data);
                        element.SetEntity(writeEntity);
                        this._revitDataProvider.ActiveDocument.Regenerate();
                        t.Commit();
                        LogSrv.Instance.Info(transactionName);
                    }

                });
            }
            catch (Exception ex)
            {
                var msg =ex.GetMsg();
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("ErrorLoadData") + msg);
            }
        }

        /// <summary>
        /// Looks the schema up by GUID alone; description and field name are used only when
        /// building, and building happens only when isBuilt is true. The built schema has one
        /// string field, with fieldName as both its name and its documentation.
        /// </summary>
        private Schema GetSchema(Guid schemaGuid, string schemaDescription, string fieldName, bool isBuilt = false)
        {
            Schema schema = Schema.Lookup(schemaGuid);
            if (schema is not null)
            {
                return schema;
            }
            if (!isBuilt)
            {
                return null;
            }
            var schemaBuilder = new SchemaBuilder(schemaGuid);
            schemaBuilder.SetSchemaName(schemaDescription);
            schemaBuilder.AddSimpleField(fieldName, typeof(string)).SetDocumentation(fieldName);
            schema = schemaBuilder.Finish();

            return schema;
        }
    }
}
