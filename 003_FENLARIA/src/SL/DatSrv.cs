using System;
using System.IO;

namespace FENLARIA.SL {
    /// <summary>
    /// Data Service.
    /// </summary>
    public class DatSrv : IDatSrv
    {
        /// <summary>
        /// In băng content vào đường dẫn
        /// </summary>
        /// <param name="path">đường dẫn tập tin</param>
        /// <param name="content">text cần ghi</param>
        /// <exception cref="Exception"></exception>
        public void Save(string path, string content) {
            // Every failure, including the Msg_304 rejection below, is rethrown with Msg_305 and
            // the path prefixed, and the original exception is kept as InnerException.
            try {
                // check
                string dir = Path.GetDirectoryName(path);
                // chưa có
                if (string.IsNullOrWhiteSpace(dir)) {
                    // A bare file name or a root path gives an empty or null directory and is
                    // rejected here.
                    throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("Msg_304"));
                }
                // check
                if (!Directory.Exists(dir)) {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(dir);
                }
                // in ra
                File.WriteAllText(path, content);
            }
            catch (System.Exception e) {
                throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("Msg_305")}: {path}:{e.Message}", e);
            }
        }
    }
}
