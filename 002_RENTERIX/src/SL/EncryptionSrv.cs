/*
 * Converts catalog JSON text to and from the encrypted base64 form used for catalog files, and
 * encrypts or decrypts arbitrary strings. EncryptCatalog zips the text as a single entry and
 * encrypts the archive bytes with Rijndael in CBC mode. The 256-bit key comes from
 * PasswordDeriveBytes over a pass phrase and salt, with SHA1 and two iterations, and the result is
 * base64-encoded; DecryptCatalog runs the same steps backwards. EncryptString and DecryptString
 * share the same byte-level pair but skip zipping and take salt, IV and password from the caller.
 * One shared instance is created lazily behind Instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public class EncryptionSrv : IEncryptionSrv
    {
        /// <summary>
        /// These three values are shared by EncryptCatalog and DecryptCatalog; changing any of them
        /// makes existing catalog files unreadable, since key and IV must match those used when the
        /// files were written.
        /// </summary>
        private const string SaltForKey = "<SALT>";
        private const string intFileLocationNumbers = "<INITIAL_VECTOR>";
        private const string passPhrase = "<PASSPHRASE>";

        // ReSharper disable once InconsistentNaming
        private static volatile EncryptionSrv _instance;
        private static object _syncRoot = new Object();

        /// <summary>
        /// Every read takes the lock, and only the first read creates the instance.
        /// </summary>
        public static EncryptionSrv Instance
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new EncryptionSrv();
                    }
                }

                return _instance;
            }
        }

        public string DecryptCatalog_test(string fileData)
        {
            byte[] initialVector = new byte[16];
            byte[] cipherText = Convert.FromBase64String(fileData);
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(intFileLocationNumbers);
                aesAlg.IV = initialVector;
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }

        public string EncryptCatalog(string strFileData)
        {
            byte[] jsonBytes = Encoding.UTF8.GetBytes(strFileData);
            byte[] zipFle;
            //Zip json
            using (var mem = new MemoryStream())
            {
                using (var zip = new ZipArchive(mem, ZipArchiveMode.Create, false))
                {
                    // The entry name is not checked on reading; DecryptCatalog copies whatever
                    // entries the archive holds.
                    var sampleFile = zip.CreateEntry("catalog.json");

                    using (var inStream = new MemoryStream(jsonBytes))
                    using (var writer = sampleFile.Open())
                        inStream.CopyTo(writer);
                }
                // Read only after the ZipArchive is disposed, because the archive writes its
                // central directory on disposal; ToArray still works on the then-closed
                // MemoryStream.
                zipFle = mem.ToArray();
                //Encrypt
                byte[] dataNew = EncryptBytes(zipFle, passPhrase, SaltForKey, "SHA1",
                                                        2, intFileLocationNumbers, 256);

                // If EncryptBytes failed, it has already logged the error and returned null, and
                // converting null to base64 throws here.
                return Convert.ToBase64String(dataNew);
            }
        }

        private byte[] EncryptBytes(
                                    byte[] data,
                                    string passPhrase = "<PASSPHRASE>",
                                    string saltForKey = "<SALT>",
                                    string hashAlga = "SHA1",
                                    int passwordIterations = 2,
                                    string initialVector = "<INITIAL_VECTOR>",
                                    int keyLength = 256
                                    )
        {

            byte[] encData = null;
            try
            {
                // The ASCII bytes of initialVector become the IV, so the string must be exactly 16
                // ASCII characters to fit the 128-bit Rijndael block, or creating the encryptor
                // throws and the error is logged.
                var initialVectorBytes = System.Text.Encoding.ASCII.GetBytes(initialVector);
                var saltBytes = System.Text.Encoding.ASCII.GetBytes(saltForKey);

                var password = new PasswordDeriveBytes(passPhrase, saltBytes, hashAlga, passwordIterations);
                // keyLength / 8 turns bits into bytes: 256 gives a 32-byte key.
                var keyBytes = password.GetBytes(keyLength / 8);

                var symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;

                using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initialVectorBytes))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(data, 0, data.Length);
                            // FlushFinalBlock pads the last block (PKCS7 by default) before the
                            // buffer is copied, so 100 input bytes become 112, and an exact 96
                            // also become 112.
                            cryptoStream.FlushFinalBlock();
                            encData = memoryStream.ToArray();
                            memoryStream.Close();
                            cryptoStream.Close();
                        }
                    }
                }
                symmetricKey.Clear();
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so a failure returns null.
                HostApp.IHstApp.GetService<ILogSrv>().ERR("بروز مشکل در رمز گذاری:" + $"\n {ex.Message} ");
            }
            return encData;
        }

        /// <summary>
        /// Expects base64 of an encrypted zip, as EncryptCatalog writes it; decryption errors are
        /// not caught here and propagate to the caller.
        /// </summary>
        public string DecryptCatalog(string fileData)
        {
            byte[] dataOrg = Convert.FromBase64String(fileData);
            dataOrg = DecryptBytes(dataOrg, passPhrase, SaltForKey, "SHA1",
                                                    2, intFileLocationNumbers, 256);
            byte[] json = new byte[0];
            using (MemoryStream mem2 = new MemoryStream(dataOrg))
            {
                using (MemoryStream memJson = new MemoryStream())
                {
                    using (ZipArchive zip = new ZipArchive(mem2, ZipArchiveMode.Read, false))
                    {
                        // Each entry is appended to memJson and json is refreshed after each one,
                        // so a multi-entry archive yields the entries' bytes concatenated and an
                        // empty archive yields an empty string.
                        foreach (ZipArchiveEntry entry in zip.Entries)
                        {
                            using (Stream stream = entry.Open())
                            {
                                stream.CopyTo(memJson);
                                json = memJson.ToArray();
                            }
                        }
                    }
                }
            }
            return System.Text.Encoding.UTF8.GetString(json);
        }

        /// <summary>
        /// Mirrors EncryptBytes with the same key derivation but has no catch, so exceptions such
        /// as invalid padding reach the caller.
        /// </summary>
        private byte[] DecryptBytes(byte[] cipherText,
                        string passPhrase = "<PASSPHRASE>",
                        string saltForKey = "<SALT>",
                        string hashAlga = "SHA1",
                        int passwordIterations = 2,
                        string initialVector = "<INITIAL_VECTOR>",
                        int keyLength = 256)
        {
            //Convert strings into byte arrays.
            var initialVectorBytes = System.Text.Encoding.ASCII.GetBytes(initialVector);
            var saltBytes = System.Text.Encoding.ASCII.GetBytes(saltForKey);

            var password = new PasswordDeriveBytes(passPhrase, saltBytes, hashAlga, passwordIterations);
            var keyBytes = password.GetBytes(keyLength / 8);

            var symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;

            // The plaintext is never longer than the ciphertext, so a buffer of cipherText.Length
            // always fits it. The loop reads until the stream ends, and Take(byteCount) drops the
            // unused tail. Example: a 112-byte ciphertext of 100 bytes fills 100 bytes and returns
            // them.
            var plainTextBytes = new byte[cipherText.Length];
            int byteCount = 0;

            using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initialVectorBytes))
            {
                using (var memoryStream = new MemoryStream(cipherText))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        while (byteCount < plainTextBytes.Length)
                        {
                            int bytes = cryptoStream.Read(plainTextBytes, byteCount, plainTextBytes.Length - byteCount);
                            if (bytes == 0) break;
                            byteCount += bytes;
                        }
                    }
                }
            }
            symmetricKey.Clear();
            return plainTextBytes.Take(byteCount).ToArray();
        }

        /// <summary>
        /// Encrypts the UTF8 bytes without zipping; DecryptString needs the same salt, IV and
        /// password to recover the text.
        /// </summary>
        public string EncryptString(string strEncryptData, string salt, string initialVector, string password)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(strEncryptData);
            byte[] dataNew = EncryptBytes(data, password, salt, "SHA1",
                                                                    2, initialVector, 256);
            return Convert.ToBase64String(dataNew);
        }

        public string DecryptString(string strDecryptData, string salt, string initialVector, string password)
        {
            byte[] dataNew = Convert.FromBase64String(strDecryptData);
            byte[] decData = DecryptBytes(dataNew, password, salt, "SHA1",
                                                2, initialVector, 256);
            return System.Text.Encoding.UTF8.GetString(decData);
        }

    }
}
