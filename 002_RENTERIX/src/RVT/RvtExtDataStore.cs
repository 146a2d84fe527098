/*
 * Stores and reads one string per Revit element through Extensible Storage, under a schema
 * identified by SchemaUid with a single string field named FieldName. Every read and write first
 * resolves that schema through getSchemaBuilder, which reuses a schema already registered for the
 * GUID or builds one from the current property values. Writes either open, commit and save their
 * own transaction, or run inside a transaction the caller has already started. Reads return an
 * empty string whenever no usable value is found, and a separate helper copies elements between
 * views.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using TCADCATCOM.SL;

namespace RENTERIX.RVT
{
    public class RvtExtDataStore
    {
        /// <summary>
        /// The constructor always assigns SchemaName, FieldName and FieldDoc from its arguments, so
        /// these initial values never reach a schema.
        /// </summary>
        public string SchemaName { set; get; } = "ELLERIA_SCHEME_NAME";
        public string FieldName { set; get; } = "ELLERIA_DATA_FIELD_NAME";
        public string FieldDoc { set; get; } = "ELLERIA_DATA_FIELD_DOC";
        public Guid SchemaUid { set; get; } 

        /// <summary>
        /// Both access levels are also always set by the constructor, where they default to Public,
        /// so these Application values are replaced.
        /// </summary>
        private AccessLevel ReadAccess { set; get; } = AccessLevel.Application;
        private AccessLevel WriteAccess { set; get; } = AccessLevel.Application;
        /// <summary>
        /// VendorId and SchemaDescription are not constructor parameters, so these values are used
        /// unless they are changed before the schema is first built.
        /// </summary>
        public string VendorId { set; get; } = "TestPos";
        public string SchemaDescription { set; get; } = "ELLERIA_SCHEME_DATA";
      
        public RvtExtDataStore(string uid = "47416513-1915-40A9-80CD-FA88F925B0E5",
                               string schemaName = SD.RVT_DATA_SCHEMA_NAME,
                               string fieldName = SD.RVT_DATA_FIELD_NAME,
                               string fieldDoc = SD.RVT_DATA_FIELD_DOC,
                               AccessLevel readAccess = AccessLevel.Public,
                               AccessLevel writeAccess = AccessLevel.Public)
        {
            // A malformed uid string makes the Guid constructor throw FormatException.
            SchemaUid = new Guid(uid);
            SchemaName = schemaName;
            FieldName = fieldName;
            FieldDoc = fieldDoc;
            ReadAccess = readAccess;
            WriteAccess = writeAccess;
        }

        /// <summary>
        /// Each entry must hold an Element at index 0 and a string at index 1, or the casts throw.
        /// Each element gets its own transaction, so a failed commit returns false with earlier
        /// elements already committed and the document not saved. The document is saved only after
        /// every entry commits, and an empty list saves without writing anything.
        /// </summary>
        public bool SaveDataColl(Autodesk.Revit.DB.Document rvtDoc, List<object[]> dataColl)
        { // object[] 结构 [0] ElementA，[1] data
            using (Transaction t = new Transaction(rvtDoc))
            {            
                foreach (var dataArr in dataColl)
                {
                    Element ele = (Element)dataArr[0];
                    string data = (string)dataArr[1];
                    t.Start("ELLERIA.RvtExtDataStore's SaveData to " + SchemaName + ":" + ele.Name);
                    var schema = getSchemaBuilder();
                    var ent = new Entity(schema);
                    var filedObj = schema.GetField(FieldName);
                    ent.Set(filedObj, data);
                    // SetEntity replaces any entity of this schema already on the element, so the
                    // earlier string is overwritten.
                    ele.SetEntity(ent);
                    var sta = t.Commit();
                    if (sta != TransactionStatus.Committed)
                         return false;
                }
            }
            rvtDoc.Save();
            return true;
        }

        public bool SaveData(Autodesk.Revit.DB.Document rvtDoc, Element e, string data)
        {
            // A null element throws here, before any transaction is opened.
            followCodeInvolve(e);
            using (Transaction t = new Transaction(rvtDoc))
            {
                t.Start("ELLERIA.RvtExtDataStore's SaveData to " + SchemaName + ":" + e.Name);
                var schema = getSchemaBuilder();
                var ent = new Entity(schema);
                var filedObj = schema.GetField(FieldName);
                ent.Set(filedObj, data);
                e.SetEntity(ent);
                var sta = t.Commit();
                if (sta != TransactionStatus.Committed)
                    return false;
            }
            rvtDoc.Save();
            return true;
        }
        /// <summary>
        /// The caller owns the transaction. It must already be started, or the method returns false
        /// and writes nothing. This overload neither commits nor saves.
        /// </summary>
        public bool SaveData(Document rvtDoc,Transaction t, Element e, string data)
        {
            followCodeInvolve(e);
            if (t.GetStatus() != TransactionStatus.Started)
                return false;
            var schema = getSchemaBuilder();
            var ent = new Entity(schema);
            var filedObj = schema.GetField(FieldName);
            ent.Set(filedObj, data);
            e.SetEntity(ent);
            return true;
        }

        /// <summary>
        /// With outOfTransaction set, the value is read directly. Otherwise the read runs inside a
        /// committed transaction, and a failed commit discards the value read and returns empty.
        /// </summary>
        public string GetData(Document rvtDoc, Element e, bool outOfTransaction = false)
        {
            var dataReturn = string.Empty;
            followCodeInvolve(e);
            var schema = getSchemaBuilder();

            if (outOfTransaction)
            {
                dataReturn = getElementEntityOut(schema, e);
            }
            else
            {
                using (Transaction t = new Transaction(rvtDoc))
                {
                    t.Start("ELLERIA.RvtExtDataStore's GetData from " + SchemaName + ":" + e.Name);
                    dataReturn = getElementEntityOut(schema, e);
                    var sta = t.Commit();
                    if (sta != TransactionStatus.Committed)
                        return string.Empty;
                }
            }

            return dataReturn;
        }

        /// <summary>
        /// Returns empty when the element has no entity for this schema, when the entity is
        /// invalid, or when Get throws, which is logged through ILogSrv. A stored empty string
        /// looks the same as these cases.
        /// </summary>
        private string getElementEntityOut(Schema schema, Element e)
        {
            string dataReturn = string.Empty;
            Entity ent = e.GetEntity(schema);
            if (ent == null || !ent.IsValid())
                return string.Empty;

            try
            {
                dataReturn = ent.Get<string>(schema.GetField(FieldName));
            }
            catch (Exception ex)
            {
                (HostApp.IHstApp.GetService(typeof(ILogSrv)) as ILogSrv).ERR("in Rvt GetData, " + ex.Message, false);
            }
            return dataReturn;
        }

        /// <summary>
        /// 判断传入对象是否已经初始化
        /// </summary>
        /// <param name="param"></param>
        private void followCodeInvolve(Element param)
        {
            if (param == null)
                throw new Exception("无效");
        }


        /// <summary>
        /// 创建Schema
        /// </summary>
        /// <returns></returns>
        private Schema getSchemaBuilder()
        {
            // Once a schema with this GUID exists in the session, it is returned as is. Later
            // changes to names, access levels or descriptions on this object do not alter it.
            Schema schema = Schema.Lookup(SchemaUid);
            if (schema != null) 
                return schema;
            var builder = new SchemaBuilder(SchemaUid);
            builder.SetVendorId(VendorId);
            builder.SetSchemaName(SchemaName);
            builder.SetReadAccessLevel(ReadAccess);
            builder.SetWriteAccessLevel(WriteAccess);
            builder.SetDocumentation(SchemaDescription);
            builder.SetApplicationGUID(new Guid("69146798-0A6F-4EA6-9F12-DF255CE81467"));
            var fieldBuilder = builder.AddSimpleField(FieldName, typeof(string));
            fieldBuilder.SetDocumentation(FieldDoc);
            // Finish registers the schema, so later Lookup calls with the same GUID find it.
            schema = builder.Finish();
            return schema;
        }

        /// <summary>
        /// Copies the elements from sourceView into currentView inside its own transaction. The
        /// null transform applies no extra transform to the copies.
        /// </summary>
        public void CopyElements(View sourceView, List<ElementId> elementsToCopy, Autodesk.Revit.DB.Document doc, View currentView)
        {
            using (var tran = new Transaction(doc))
            {
                tran.Start("复制构件");
                ElementTransformUtils.CopyElements(sourceView, elementsToCopy, currentView,null, new CopyPasteOptions());
                tran.Commit();
            }
        }
    }


}
