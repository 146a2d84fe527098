/*
 * Stores typed data as text on Revit elements through the storage provider, adding JSON
 * serialization and encryption. GetData reads the text and falls back to an older schema when
 * nothing is stored. It then decrypts the text when possible and sends XML to the data-storage
 * converter and anything else to the JSON reader. SaveData does the reverse, while GetString and
 * SaveString pass raw text through with no encoding.
 */
using FENLARIA.DL.Models;
using FENLARIA.SL;

namespace FENLARIA.DL.RevitAccess
{
    public class InternalDataRepository : IInternalDataRepository
    {
        private readonly IInternalDataStorageProvider _internalDataStorageProvider;
        private readonly IJsonSrv _jsonService;
        private readonly IDataStorageConverter _dataStorageConverter;
        private readonly IApplicationSettingsService _applicationSettingsService;
        public InternalDataRepository(IInternalDataStorageProvider intenalDataStorageProvider,
            IJsonSrv jsonSrv,
            IDataStorageConverter dataStorageConverter,
            IApplicationSettingsService applicationSettingsService)
        {
            _internalDataStorageProvider = intenalDataStorageProvider;
            _jsonService = jsonSrv;
            _dataStorageConverter = dataStorageConverter;
            _applicationSettingsService = applicationSettingsService;
        }

        public T GetData<T>(Guid schemaGuid, string schemaName, string elementId) where T : BaseDataDM
        {
            var result = string.Empty;
            result = _internalDataStorageProvider.Load(schemaGuid, schemaName, elementId);
            if (string.IsNullOrEmpty(result))
            {
                // When nothing is stored under the requested schema, the read is retried once
                // under the old schema GUID and its fixed name. If that result is also empty, the
                // method returns null.
                result = _internalDataStorageProvider.Load(SD.OLD_SCHEMA_GUID, "Integra_BrowserData", elementId);
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                }
            }
            var sResult = string.Empty;
            try
            {
                sResult = EncryptionSrv.Instance.DecryptString(result);
            }
            catch (FormatException)
            {
                var msg = $"Format disrespected data {elementId}, trying with {schemaGuid} {schemaName}";
                LogSrv.Instance.Debug(msg);
                sResult = result;
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error("Error InternalDataRepository " + ex.Message);
                throw new Exception(ex.Message);
            }
            // Text that contains an XML declaration is treated as legacy XML and goes to the
            // converter; any other text is parsed as JSON into T.
            if (sResult.Contains("<?xml version"))
            {
                return _dataStorageConverter.Convert<T>(sResult);
            }

            return _jsonService.ReadStr<T>(sResult);
        }

        /// <summary>
        /// Returns the stored text exactly as loaded, with no old-schema fallback and no
        /// decryption.
        /// </summary>
        public string GetString(Guid schemaGuid, string schemaName, string elementId)
        {
            return _internalDataStorageProvider.Load(schemaGuid, schemaName, elementId);
        }

        public async Task SaveData<T>(Guid schemaGuid, string schemaName, string elementId, T obj, string? transactionName = null)
        {
            var data = _jsonService.WriteStr(obj);
            string encrypt = string.Empty;
            // When the IsDecryptData setting is set, the JSON is stored unencrypted. A missing
            // settings object counts as false, so the data is encrypted.
            if (_applicationSettingsService.ApplicationSettings?.IsDecryptData ?? false)
            {
                encrypt = data;
            }
            else
            {
                try
                {
                    encrypt = EncryptionSrv.Instance.EncryptString(data);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }

            }
            await _internalDataStorageProvider.Save(schemaGuid, schemaName, encrypt, elementId, transactionName);
        }
        /// <summary>
        /// Stores data exactly as given, with no serialization or encryption.
        /// </summary>
        public async Task SaveString(Guid schemaGuid, string schemaName, string elementId, string data, string? transactionName = null)
        {
            await _internalDataStorageProvider.Save(schemaGuid, schemaName, data, elementId, transactionName);
        }

    }
}
