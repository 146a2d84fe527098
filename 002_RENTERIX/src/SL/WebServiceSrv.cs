/*
 * Downloads catalog data over HTTP from a base URL kept in the app settings, and turns it into
 * catalog objects. GetCatalogData fetches the "catalog" resource as text, decrypts it and parses
 * the JSON. GetCatalogMetadata fetches "catalog/info" and parses it without decrypting. Each
 * request builds its own HttpClient and blocks on the async calls until the body has been read.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using TCADCATCOM.DL.Models;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public class WebServiceSrv : IWebServiceSrv
    {
        public Catalog GetCatalogData()
        {
            IEncryptionSrv _encryptionSrv = HostApp.IHstApp.GetService<IEncryptionSrv>();
            IJsonSrv _jsonSrv = HostApp.IHstApp.GetService<IJsonSrv>();
            Catalog objCat = new Catalog();
            try
            {
                // The body comes back as one string. Any non-success status throws inside the
                // helper, so it reaches the catch below.
                string temp = GetCatFromWebViaStream(WebServiceUrl() + "catalog");
                // An empty or null body skips decryption and parsing, so the caller gets the
                // freshly constructed empty Catalog, not null.
                if (!string.IsNullOrEmpty(temp))
                {
                    // The body must be decrypted before parsing, because ReadStr expects plain
                    // JSON text.
                    string resultTest = _encryptionSrv.DecryptCatalog(temp);
                    objCat = _jsonSrv.ReadStr<Catalog>(resultTest);
                }
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("Error Get Data 'From Contoso Web' : " + ex.Message);
                // The error is logged, then rethrown as a plain Exception that carries only the
                // original message.
                throw new Exception(ex.Message);
            }

            return objCat;
        }
        /// <summary>
        /// The info body is parsed as a whole Catalog, and only its CatalogInfo part is kept. No
        /// decryption happens here.
        /// </summary>
        public CatalogInfo GetCatalogMetadata()
        {
            string strRes = string.Empty;
            CatalogInfo Ci = new CatalogInfo();
            IJsonSrv _jsonSrv = HostApp.IHstApp.GetService<IJsonSrv>();
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(WebServiceUrl() + "catalog/info");

                // GetAsync with an empty relative URI targets the BaseAddress itself. Result
                // blocks the calling thread until the response headers arrive.
                HttpResponseMessage response = httpClient.GetAsync("").Result;
                if (response.IsSuccessStatusCode)
                {
                    Task taskRes = response.Content.ReadAsStringAsync().ContinueWith(t =>
                    {
                        strRes = t.Result;
                    });
                    // Waiting here makes sure strRes has been assigned before it is parsed below.
                    // Otherwise the parse could see the empty string.
                    taskRes.Wait();
                }
                else
                {
                    throw new Exception($"Gagal Request Data Web Private Key {response.StatusCode}");
                }
                Ci = _jsonSrv.ReadStr<Catalog>(strRes).CatalogInfo;
            }
            catch (Exception ex)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("Error Get Data 'From Contoso Web' : " + ex.Message);
                throw new Exception(ex.Message);
            }
            return Ci;
        }
        /// <summary>
        /// The settings are read again on every call, from the current directory. Paths are
        /// appended by plain concatenation, so the stored URL must end with a slash.
        /// </summary>
        private static string WebServiceUrl() => HostApp.IHstApp.GetService<IAppSettingsSrv>().Read(HostApp.IHstApp.GetCurrentDir()).WebServiceUrl;

        public static string GetCatFromWebViaStream(string strUri)
        {
            string dataObjects = string.Empty;
            HttpClient httpClient = new HttpClient();
            // Set up the base address for the API
            httpClient.BaseAddress = new Uri(strUri);

            // Send the GET request
            HttpResponseMessage response = httpClient.GetAsync("").Result;
            // A non-success status throws with the status code in the message. No body is read in
            // that case.
            if (response.IsSuccessStatusCode)
            {
                Task taskRes = response.Content.ReadAsStreamAsync().ContinueWith(t =>
                {
                    Stream stream = t.Result;

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        dataObjects = reader.ReadToEnd();
                    }
                });
                // The wait makes sure the continuation has filled dataObjects before it is
                // returned.
                taskRes.Wait();
            }
            else
            {
                throw new Exception($"Gagal Request Data Web Private Key {response.StatusCode}");

            }
            return dataObjects;
        }
        /// <summary>
        /// Writes the response body to filePath instead of returning it. File.Create replaces any
        /// existing file at that path.
        /// </summary>
        public static void GetCatFromWebViaStream2(string strUri, string filePath)
        {
            HttpClient httpClient = new HttpClient();
            // Set up the base address for the API
            httpClient.BaseAddress = new Uri(strUri);

            // Send the GET request
            HttpResponseMessage response = httpClient.GetAsync("").Result;
            if (response.IsSuccessStatusCode)
            {
                Task taskRes = response.Content.ReadAsStreamAsync().ContinueWith(t =>
                {
                    Stream stream = t.Result;

                    // Save the stream data to a file
                    using (FileStream fileStream = File.Create(filePath))
                    {
                        // The stream is rewound to its start, so the copy begins from the first
                        // byte.
                        stream.Seek(0, SeekOrigin.Begin);
                        stream.CopyTo(fileStream);
                    }
                });
                taskRes.Wait();
            }
            else
            {
                throw new Exception($"Gagal Request Data Web Private Key {response.StatusCode}");

            }
        }

    }

}
