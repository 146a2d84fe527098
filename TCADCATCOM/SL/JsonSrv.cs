/*
 * A shared JSON service. Plain files are written indented and read back through one
 * DeserializeObject path, while catalog files are serialized, passed through an IEncryptionSrv and
 * stored as its output text.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace TCADCATCOM.SL
{
    /// <summary>
    /// Reads and writes the add-in's JSON files (settings, units, mapping rules) and the
    /// encrypted catalog / mapping files, whose text is the JSON passed through IEncryptionSrv.
    /// </summary>
    public class JsonSrv : IJsonSrv
    {
        private static volatile JsonSrv _instance;
        private static readonly object _syncRoot = new object();

        public static JsonSrv App
        {
            get
            {
                // The lock is taken on every read, so at most one instance is created even when
                // threads ask at once.
                lock (_syncRoot)
                {
                    if (_instance == null) _instance = new JsonSrv();
                }
                return _instance;
            }
        }

        public T Read<T>(string filePath)
        {
            return DeserializeObject<T>(File.ReadAllText(filePath));
        }

        public T ReadStr<T>(string json)
        {
            return DeserializeObject<T>(json);
        }

        public T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public bool Write<T>(T model, string filePath)
        {
            try
            {
                // Any failure here, such as a missing folder or a file in use, is turned into a
                // false result.
                File.WriteAllText(filePath, JsonConvert.SerializeObject(model, Formatting.Indented));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool WriteEncryptedCat<T>(IEncryptionSrv encryptionSrv, T model, string filePath)
        {
            // This method has no try block: serialization, encryption or write errors reach the
            // caller, and true is returned only after the write has finished.
            var json = JsonConvert.SerializeObject(model, Formatting.Indented);
            File.WriteAllText(filePath, encryptionSrv.EncryptCatalog(json));
            return true;
        }

        public T ReadEncryptedCat<T>(IEncryptionSrv encryptionSrv, string filePath)
        {
            return DeserializeObject<T>(encryptionSrv.DecryptCatalog(File.ReadAllText(filePath)));
        }
    }
}
