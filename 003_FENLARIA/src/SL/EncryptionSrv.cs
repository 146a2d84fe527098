using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FENLARIA.SL {
    /// <summary>
    /// dịch vụ mã hóa
    /// </summary>
    public class EncryptionSrv : IEncryptionSrv
    {
        #region ctor
        /// <summary>
        /// 1 key
        /// </summary>
        private readonly string Key = "REPLACE_WITH_32_CHARACTER_KEY___";
        /// <summary>
        /// mot IV
        /// </summary>
        private readonly string iv = "AAAAAAAAAAAAAAAAAAAAAA==";

        /// <summary>
        /// phương thức khởi tạo
        /// </summary>
        public EncryptionSrv() {

        }

        #endregion

        #region singleton
        /// <summary>
        /// set lock
        /// </summary>
        static object _syncRoot  = new object();
        /// <summary>
        /// singleton
        /// </summary>
        private static volatile EncryptionSrv _instance;
        /// <summary>
        /// phương thức đọc
        /// </summary>
        public static EncryptionSrv Instance {
            // The lock is taken on every read. The instance is created once and reused afterwards.
            get {
                lock (_syncRoot) {
                    if (_instance == null) {
                        _instance = new EncryptionSrv();
                    }
                }
                // Read outside the lock. Because the field is volatile, the value set inside the
                // lock is visible here.
                return _instance;
            }
        }
        #endregion

        #region DecryptString,EncryptString
        /// <summary>
        /// Giải mã cho text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string DecryptString(string text) {
            // Kiểm tra văn bản có rỗng hay không
            if (string.IsNullOrEmpty(text)) {
                // Null or empty input maps to an empty string, mirroring EncryptString, so an
                // empty string round-trips. Other input must be Base64 produced by EncryptString
                // with the same Key and iv. Bad Base64 throws FormatException, and a wrong key or
                // altered data usually fails the padding check with CryptographicException.
                return string.Empty;
            }

            // Khởi tạo mã hóa AES
            using (Aes aes = Aes.Create()) {
                // khóa
                aes.Key = Encoding.UTF8.GetBytes(Key);
                // tạo vector mã hóa
                aes.IV = Convert.FromBase64String(iv);

                // Tạo MemoryStream để đọc dữ liệu mã hóa
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(text))) {
                    // Tạo ICryptoTransform để giải mã dữ liệu
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV)) {
                        // Tạo CryptoStream để giải mã dữ liệu
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
                            // Tạo StreamReader để đọc dữ liệu đã giải mã
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt)) {
                                // Đọc và trả về dữ liệu đã giải mã
                                return srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mã hóa text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string EncryptString(string text) {
            // Kiểm tra văn bản có rỗng hay không
            if (string.IsNullOrEmpty(text)) {
                // The key is the UTF-8 bytes of Key, so its byte length must be 16, 24 or 32, or
                // setting aes.Key throws. The iv string must decode to 16 bytes. Aes.Create
                // defaults to CBC with PKCS7 padding. The output holds only the ciphertext, so
                // decryption needs the same iv. The StreamWriter is flushed into the CryptoStream
                // before FlushFinalBlock. FlushFinalBlock writes the last padded block, and
                // without it ToArray would miss that block.
                return string.Empty;
            }

            // Khởi tạo mã hóa AES
            using (Aes aes = Aes.Create()) {
                // khóa
                aes.Key = Encoding.UTF8.GetBytes(Key);
                // tạo vector mã hóa
                aes.IV = Convert.FromBase64String(iv);

                // Tạo MemoryStream để lưu trữ dữ liệu mã hóa
                using (MemoryStream msEncrypt = new MemoryStream()) {
                    // Tạo ICryptoTransform để mã hóa dữ liệu
                    using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV)) {
                        // Tạo CryptoStream để mã hóa dữ liệu
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
                            // Tạo StreamWriter để ghi dữ liệu vào CryptoStream
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt)) {
                                // Ghi dữ liệu vào StreamWriter
                                swEncrypt.Write(text);
                                // Dữ liệu được ghi xả ra
                                swEncrypt.Flush();
                                // Dữ liệu đã được ghi vết vĩnh viễn
                                csEncrypt.FlushFinalBlock();
                                // trả về kết quả
                                return Convert.ToBase64String(msEncrypt.ToArray());
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
