/*
 * Detects whether two models differ by serializing each to JSON, hashing the UTF-8 bytes with
 * SHA-256 and comparing the hex strings on a pool thread.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FENLARIA
{
    /// <summary>Compares models by a hash of their JSON form.</summary>
    public static class ComparerHelper
    {
        public static string GetHash(object model)
        {
            // Ignore skips reference loops instead of throwing during serialization.
            var json = JsonConvert.SerializeObject(model, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
        }

        public static Task<bool> HasChanges(object edited, object stored) =>
            Task.Run(() => GetHash(edited) != GetHash(stored));
    }
}
