/*
 * Keeps local copies of municipal data files, block files and a metadata file in step with the
 * copies published under a remote folder URL. The remote and local metadata each list named items
 * with version timestamps. Comparing those timestamps decides whether a file is downloaded again,
 * after which the local metadata is updated and written back. GetActualMuniData and
 * GetActualMuniBlockPath run this check before returning data or a path, while GetMuniCodeByName
 * reads only the local copy. JSON files go through the injected service's
 * WriteEnc/ReadDecr/ReadUrlDecr, and every local file lives in one app-data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Globalization;
using System.Threading.Tasks;
using System.Collections.Generic;

using FENLARIA.SL;
using FENLARIA.DL.Models;
using FENLARIA.BL.Extensions;
using FENLARIA.PL.Models;
using FENLARIA.Exceptions;

namespace FENLARIA.DL.LocalStorageServices
{
    public class MuniDataService : IMuniDataService
    {
        /// <summary>
        /// Every JSON read and write in this class goes through this service, locally and by URL.
        /// </summary>
        private readonly IJsonSrv _jsonSrv;
        /// <summary>
        /// The same name is used for the local metadata file and the remote one, resolved by
        /// GetFilePath and GetUrlPath.
        /// </summary>
        const string META_NAME = "metadata.aarea";

        public MuniDataService(IJsonSrv jsonSrv)
        {
            _jsonSrv = jsonSrv;
        }

        /// <summary>
        /// Syncs the metadata first, which may already download the data file, then reads the local
        /// copy. If that copy is still absent it downloads once more and rereads, and throws if
        /// both attempts leave nothing.
        /// </summary>
        public async Task<MuniDataDM> GetActualMuniData(MUNI_TYPE muniType)
        {
            try
            {               
                await LoadMetaData(muniType);

                MuniDataDM localData = GetLocalMuniData(muniType);

                if (localData == null)                
                {
                    await SaveMuniDataToLocal(muniType);
                    localData = GetLocalMuniData(muniType);
                }

                if(localData == null)
                {
                    throw new MuniDataException(ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.NO_DATA_MUNI));
                }

                return localData;
            }

            catch (MuniDataException ex) 
            {
                // A MuniDataException is logged and rethrown unchanged, so callers can still catch
                // it by type.
                LogSrv.Instance.Error($"Ошибка при: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a plain Exception whose message is the resource
                // prefix plus the original message; only the text is carried over.
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.MUNI_DATA_EXCEPTION) + ex.Message);
            }
        }
        
        /// <summary>
        /// Returns null when the file is missing or the reader yields null. Otherwise FileName is
        /// set from the name derived from the type, not from file content.
        /// </summary>
        public MuniDataDM GetLocalMuniData(MUNI_TYPE muniType)
        {
            try
            {
                string muniFileName = GetMuniFileName(muniType);
                var muniData = GetLocalDataByName<MuniDataDM>(muniFileName);

                if(muniData == null)
                {
                    return muniData;
                }

                muniData.FileName = muniFileName;
                return muniData;        
            }
            catch (MuniDataException ex)
            {
                // Only MuniDataException is rewrapped, with the same message; other exceptions
                // from reading pass through untouched.
                throw new MuniDataException(ex.Message);
            }
        }        

        /// <summary>
        /// Reads the whole response into memory, then overwrites the target file; a failed request
        /// throws before anything is written.
        /// </summary>
        private static async Task DownloadAndSaveFile(string urlPath, string targetPath)
        {
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.GetByteArrayAsync(urlPath);
                await File.WriteAllBytesAsync(targetPath, response);
            }
        }

        /// <summary>
        /// Fetches remote metadata first. If there is no local copy, the parameterless overload
        /// fetches it again and stores it, so that path makes two requests.
        /// </summary>
        private async Task LoadMetaData(MUNI_TYPE muniType)
        {
            var actualMetaData = await GetMetaDataFromUrl();
            var localMetaData = GetMetaDataFromLocal();            

            if (localMetaData == null)
            {
                await LoadMetaData();
                localMetaData = GetMetaDataFromLocal();
            }

            // With no remote metadata but a local copy, the data is left as is and the local
            // version is served.
            if (actualMetaData == null && localMetaData != null)
            {
                return;
            }

            if (actualMetaData == null && localMetaData == null)
            {
                throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.NO_DATA_MUNI), null);
            }

            // At this point the remote metadata is known to be non-null. A version string that
            // does not match the resource format throws a FormatException and aborts the whole
            // sync.
            var actualDate = DateTime.ParseExact(actualMetaData.Version, ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.METADATA_DATETIMEFORMAT), CultureInfo.InvariantCulture);
            var localDate = DateTime.ParseExact(localMetaData.Version, ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.METADATA_DATETIMEFORMAT), CultureInfo.InvariantCulture);

            await UpdateLocalMetaData(muniType, actualMetaData, localMetaData);
        }

        /// <summary>
        /// Needs both metadata objects to compare versions. With no remote metadata it falls back
        /// to a plain download, and with remote but no local metadata it throws.
        /// </summary>
        private async Task UpdateLocalMetaData(MUNI_TYPE muniType, MuniMetaData actualMetaData, MuniMetaData localMetaData)
        {
            if (actualMetaData != null && localMetaData != null)
            {
                var fileName = GetMuniFileName(muniType);
                // Read before the version check so a missing local data file forces a download
                // even when versions match.
                var localMuniData = GetLocalMuniData(muniType);

                // Entries are matched by exact name against the file name for this type; with no
                // remote entry nothing is downloaded.
                var actualItem = actualMetaData.Data.FirstOrDefault(x => x.Name == fileName);
                var localItem = localMetaData.Data.FirstOrDefault(x => x.Name == fileName);                               

                if (actualItem != null)
                {
                    var actualDate = DateTime.ParseExact(actualItem.Version, ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.METADATA_DATETIMEFORMAT), CultureInfo.InvariantCulture);
                    // A missing local entry counts as DateTime.MinValue, so any parsed remote date
                    // is newer and triggers a download.
                    var localDate = localItem == null ? DateTime.MinValue : DateTime.ParseExact(localItem.Version, ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.METADATA_DATETIMEFORMAT), CultureInfo.InvariantCulture);

                    // Example: remote entry version later than local, or equal versions but no
                    // local data file, both download.
                    if (actualDate > localDate || localMuniData == null)
                    {
                        var muniData = await GetMuniDataFromURL(muniType);
                        // If the download yields null, the metadata is left unchanged, so the next
                        // call tries again.
                        if (muniData != null)
                        {
                            _jsonSrv.WriteEnc(muniData, GetFilePath(fileName));
                            if (localItem == null)
                            {
                                // A new local entry reuses the remote entry object as is.
                                localMetaData.Data.Add(actualItem);
                            }
                            else
                            {
                                localItem.Version = actualItem.Version;
                            }

                            SaveMetaData(localMetaData);
                        }
                    }
                }
            }
            else if (actualMetaData == null)
            {
                await SaveMuniDataToLocal(muniType);
            }
            else
            {
                throw new MuniDataException(ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.NO_DATA_MUNI));
            }
        }        

        /// <summary>
        /// Returns null when no local metadata file exists; read errors are rethrown as a plain
        /// Exception with the same message.
        /// </summary>
        private MuniMetaData GetMetaDataFromLocal()
        {            
            try 
            {
               var metaData =  GetLocalDataByName<MuniMetaData>(META_NAME);
               return metaData;
            }
            catch(Exception ex) 
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Missing file and null read result both give default(T), so callers only need a null
        /// check.
        /// </summary>
        private  T GetLocalDataByName<T>(string fileName)
        {
            string filePath = GetFilePath(fileName);

            if (!File.Exists(filePath))
            {
                return default;
            }

            var muniData = _jsonSrv.ReadDecr<T>(filePath);
            if (muniData == null)
            {
                return default;
            }

            return muniData;
        }

        /// <summary>
        /// Remote counterpart of GetLocalDataByName, reading from the folder URL plus the file
        /// name.
        /// </summary>
        private async Task<T> GetUrlDataByName<T>(string fileName)
        {
            var url = GetUrlPath(fileName);
            var muniData = await _jsonSrv.ReadUrlDecr<T>(url);

            if (muniData == null)
            {
                return default;
            }

            return muniData;
        }

        /// <summary>
        /// Downloads the named file as raw bytes, not through the JSON service, and always returns
        /// the local target path when no exception occurs. The file may be absent if no branch
        /// downloads it.
        /// </summary>
        public async Task<string> GetActualMuniBlockPath(string fileName)
        {
            try
            {
                var urlPath = GetUrlPath(fileName);
                var targetPath = GetFilePath(fileName);

                var actualMetaData = await GetMetaDataFromUrl();
                var localMetaData = GetMetaDataFromLocal();

                if (localMetaData == null)
                {
                    await LoadMetaData();
                    localMetaData = GetMetaDataFromLocal();
                }

                if (actualMetaData != null && localMetaData != null)
                {
                    var actualMuni = actualMetaData.Data.FirstOrDefault(x => x.Name == fileName);
                    var localMuni = localMetaData.Data.FirstOrDefault(x => x.Name == fileName);

                    // When either metadata lacks the entry, there is no version to compare, so the
                    // file is downloaded only if it is absent locally.
                    if (actualMuni == null || localMuni == null)
                    {
                        if (!File.Exists(targetPath))
                        {
                            await DownloadAndSaveFile(urlPath, targetPath);
                            // The remote entry is recorded locally only when it exists; otherwise
                            // the file is kept with no metadata entry.
                            if (actualMuni != null)
                            {
                                localMetaData.Data.Add(actualMuni);
                                SaveMetaData(localMetaData);
                            }
                        }
                    }
                    else
                    {
                        var actualItem = DateTime.ParseExact(actualMuni.Version, ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.METADATA_DATETIMEFORMAT), CultureInfo.InvariantCulture);
                        var localItem = DateTime.ParseExact(localMuni.Version, ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.METADATA_DATETIMEFORMAT), CultureInfo.InvariantCulture);

                        // Redownloads when the remote version is newer or the local file was
                        // deleted; the metadata is saved only after a successful download.
                        if (actualItem > localItem || !File.Exists(targetPath))
                        {
                            await DownloadAndSaveFile(urlPath, targetPath);
                            localMuni.Version = actualMuni.Version;

                            SaveMetaData(localMetaData);
                        }
                    }
                }
                else if (actualMetaData == null)
                {
                    // With the remote metadata unreachable it still tries a direct download, and a
                    // failure ends in the catch below.
                    await DownloadAndSaveFile(urlPath, targetPath);
                }

                return targetPath;
            }

            catch (Exception ex) 
            {
                // Every failure here, including HTTP and date-parsing errors, becomes a
                // MuniDataException with the resource prefix.
                throw new MuniDataException(ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.MUNI_DATA_EXCEPTION) + ex.Message);
            }
        }

        /// <summary>
        /// Works only on the local data file and never downloads; returns null when that file is
        /// missing.
        /// </summary>
        public MuniCodeDM GetMuniCodeByName(string name, MUNI_TYPE muniType)
        {
            List<MuniCodeDM> codesData = GetLocalMuniData(muniType)?.Codes;

            if (codesData == null)
            {
                return null;
            }

            int minDistance = int.MaxValue;
            MuniCodeDM foundElement = null;

            foreach (var item in codesData)
            {
                // An exact name match returns at once, even if it comes after a closer fuzzy
                // candidate.
                if (item.Name == name)
                {
                    return item;
                }
                else if (item.Code != 0 && item.Name.Length >= name.Length)
                {
                    int distance = StringExtensions.CalculateLevenshteinDistance(name, item.Name);
                    // Strict comparison keeps the first entry on ties. Example: for "Haifa",
                    // "Hadera" (distance 3) beats "Haifa City" (distance 5).
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        foundElement = item;
                    }
                }
            }

            if (foundElement == null)
            {
                // Fallback: the first code-0 entry, or null when there is none.
                foundElement = codesData.FirstOrDefault(x => x.Code == 0);
            }

            return foundElement;
        }

        /// <summary>
        /// Writes nothing when the download returns null, and never updates the metadata.
        /// </summary>
        private async Task SaveMuniDataToLocal(MUNI_TYPE muniType)
        {
            var muniData = await GetMuniDataFromURL(muniType);
            var muniFileName = GetMuniFileName(muniType);

            if (muniData != null)
            {
                var path = GetFilePath(muniFileName);
                _jsonSrv.WriteEnc(muniData, path);
            }
        }

        /// <summary>
        /// Copies the remote metadata to the local file unchanged; a null result leaves the local
        /// file as it was.
        /// </summary>
        private async Task LoadMetaData()
        {
            var muniMetaData = await GetMetaDataFromUrl();

            if (muniMetaData != null)
            {
                var path = GetFilePath(META_NAME);
                _jsonSrv.WriteEnc(muniMetaData, path);
            }
        }

        private async Task<MuniDataDM> GetMuniDataFromURL(MUNI_TYPE muniType)
        {
            var muniFileName = GetMuniFileName(muniType);
            var muniData = await GetUrlDataByName<MuniDataDM>(muniFileName);

            if (muniData != null)
            {
                muniData.FileName = muniFileName;
                return muniData;
            }

            else
            {
                return null;
            }
        }

        private async Task<MuniMetaData> GetMetaDataFromUrl()
        {
            var metaData = await GetUrlDataByName<MuniMetaData>(MuniDataService.META_NAME);

            if (metaData != null)
            {
                return metaData;
            }

            else
            {
                return null;
            }
        }

        /// <summary>
        /// Overwrites the whole local metadata file with the given object.
        /// </summary>
        private void SaveMetaData(MuniMetaData muniMetaData)
        {
            string metaName = $"{MuniDataService.META_NAME}";
            string path = GetFilePath(metaName);

            _jsonSrv.WriteEnc(muniMetaData, path);
        }

        /// <summary>
        /// The name is a fixed prefix for each type plus a suffix from resources; any type without
        /// a case gives an empty name.
        /// </summary>
        private string GetMuniFileName(MUNI_TYPE muniType)
        {
            string muniFileName = "";
            string muniArchFile = ResourceEmbeddedSrv.Instance.GetResource(ResourceEmbeddedSrv.ResourceCode.MUNI_ARCH_FILE); ;

            switch (muniType)
            {
                case MUNI_TYPE.COMMON:

                    muniFileName = "laws-" + muniArchFile;
                    break;
                case MUNI_TYPE.COMMON_2:

                    muniFileName = "laws2018-" + muniArchFile;
                    break;
                case MUNI_TYPE.JERUSALEM:

                    muniFileName = "jerusalem-" + muniArchFile;
                    break;
                case MUNI_TYPE.TEL_AVIV:

                    muniFileName = "tlv-" + muniArchFile;
                    break;
                default:
                    break;
            }

            return muniFileName;
        }

        /// <summary>
        /// Получение пути к файлу по его имени
        /// </summary>
        private string GetFilePath(string fileName)
        {
            // Created on each path lookup, so a later write never fails because the folder is
            // missing.
            if (!Directory.Exists(SD.APP_DATA_FOLDER_PATH))
            {
                Directory.CreateDirectory(SD.APP_DATA_FOLDER_PATH);
            }

            return Path.Combine(SD.APP_DATA_FOLDER_PATH, fileName);
        }

        /// <summary>
        /// Plain concatenation with no separator inserted between the folder URL and the file name.
        /// </summary>
        private string GetUrlPath(string fileName) => SD.GITHUB_DATA_FOLDER_URL + fileName;
    }
}
