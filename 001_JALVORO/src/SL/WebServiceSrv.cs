/*
 * Fetches a catalog over HTTP and returns it as typed objects. GetCatalogData downloads the body
 * through GetResponseStr, decrypts it and parses the JSON. GetCatalogMetadata downloads and parses
 * its own response and keeps only the CatalogInfo part. Services come from the host app's locator
 * on each call, and each method logs failures and returns a default-constructed object instead of
 * throwing.
 */
using System;
using System.IO;
using System.Net.Http;
using RENTERIX.Common;
using TCADCATCOM.DL.Models;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public class WebServiceSrv : IWebServiceSrv
    {
        public Catalog GetCatalogData()
        {
            IEncryptionSrv encryptSrv = HostApp.IHstApp.GetService<IEncryptionSrv>();
            IJsonSrv jsonSrv = HostApp.IHstApp.GetService<IJsonSrv>();

            // Starts as an empty Catalog so that a failed or empty download still returns a
            // non-null object.
            Catalog catalog = new Catalog();
            try
            {
                var strRes = GetResponseStr(MYcw9uffxdYPAXmUtn.H2TV929eaE(5472));
                // GetResponseStr returns an empty string on a non-success status or an exception,
                // so decryption and parsing are skipped in those cases.
                if (!string.IsNullOrEmpty(strRes))
                {
                    var strDecrypt = encryptSrv.DecryptCatalog(strRes);
                    catalog = jsonSrv.ReadStr<Catalog>(strDecrypt);
                }
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR(MYcw9uffxdYPAXmUtn.H2TV929eaE(5642) + e.Message, false);
            }

            return catalog;
        }

        public CatalogInfo GetCatalogMetadata()
        {
            var strRes = string.Empty;
            CatalogInfo catalogInfo = new CatalogInfo();
            IJsonSrv jsonSrv = HostApp.IHstApp.GetService<IJsonSrv>();
            try
            {
                HttpClient httpClient = new HttpClient { BaseAddress = new Uri(MYcw9uffxdYPAXmUtn.H2TV929eaE(5684)) };
                // Reading .Result blocks until the GET completes, and the empty relative path
                // requests the base address itself.
                HttpResponseMessage response = httpClient.GetAsync("").Result;
                if (response.IsSuccessStatusCode)
                {
                    response.Content.ReadAsStringAsync().ContinueWith(t =>
                    {
                        strRes = t.Result;
                    }).Wait();
                    
                }
                // The body is parsed as a whole Catalog, and only its CatalogInfo is kept.
                catalogInfo = jsonSrv.ReadStr<Catalog>(strRes).CatalogInfo;
            }
            catch (Exception e)
            {
               HostApp.IHstApp.GetService<ILogSrv>().ERR(MYcw9uffxdYPAXmUtn.H2TV929eaE(5864) + e.Message, false);
            }

            return catalogInfo;
        }

        /// <summary>
        /// Returns the body of a GET on url, or an empty string on a non-success status or on any
        /// exception, which is logged.
        /// </summary>
        static string GetResponseStr(string url)
        {
            string dataObjects = string.Empty;
            try
            {
                var request = new HttpClient
                {
                    BaseAddress = new Uri(url)
                };
                var response = request.GetAsync("").Result;
                if (response.IsSuccessStatusCode)
                {
                    // Calling Wait() keeps the read synchronous, so dataObjects is set before it
                    // is returned.
                    response.Content.ReadAsStreamAsync().ContinueWith(t =>
                    {
                        using (StreamReader streamReader = new StreamReader(t.Result))
                        {
                            dataObjects = streamReader.ReadToEnd();
                        }
                    }).Wait();
                }
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR(MYcw9uffxdYPAXmUtn.H2TV929eaE(5642) + e.Message, false);
            }

            return dataObjects;
        }
    }
}
