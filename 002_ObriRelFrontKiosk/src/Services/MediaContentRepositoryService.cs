/*
 * Downloads media referenced by URL into the KioskMenuImages folder under Guid file names, serves
 * them back by Guid, and deletes unused files on a daily timer. _savedMediaPath records the files
 * currently in use: each download or lookup adds to it. _savedLanviLorMediaStringNameById maps
 * non-Guid source names to their stored Guid file name and persists that map in a JSON file.
 * DeleteOldMedia empties the in-use list so the timer can rebuild it. GetMediaById returns Base64
 * for images and a file path for videos or REST calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ObriRel.Front.Kiosk.Interfaces;
using Resto.Front.Api;
using Get.Common.Cache;
using ObriRel.Front.Kiosk.Transport.Models;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk.Services
{
    public class MediaContentRepositoryService : AbstarctTimedService, IMediaContentRepositoryService
    {
        private readonly ILog _log;
        private readonly string _mediaFolderPath;
        private readonly WebClient _webClient;
        private readonly SavedImagesCache _savedMediaPath;
        private readonly SerializableCache<string, string> _savedLanviLorMediaStringNameById;
        /// <summary>
        /// Media are kept in KioskMenuImages of the data directory; the clean-up runs daily at 03:00.
        /// </summary>
        public MediaContentRepositoryService(ILog log) : base(TimeSpan.FromDays(1), CalculateNextRun())
        {
            _log = log;
            _mediaFolderPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "KioskMenuImages");
            _webClient = new WebClient();
            _savedMediaPath = new SavedImagesCache();
            _savedLanviLorMediaStringNameById = new SerializableCache<string, string>(
                Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "SavedLanviLorImagesByIds.json"));
        }

        /// <summary>
        /// Returns the wait until the next 03:00 local time. At 14:30, today's 03:00 has passed, so
        /// the target moves to tomorrow and the result is 12h30m. At exactly 03:00 the result is
        /// zero.
        /// </summary>
        private static TimeSpan CalculateNextRun()
        {
            var now = DateTime.Now;
            var runTime = new DateTime(now.Year, now.Month, now.Day, 3, 0, 0);

            if (now > runTime)
                runTime = runTime.AddDays(1);

            return runTime - now;
        }

        /// <summary>
        /// Returns the Guid under which the media is stored locally, downloading it when no usable
        /// local copy exists. A 404 from the server, and any other WebException, yields null; other
        /// exceptions propagate.
        /// </summary>
        public Guid? DownloadExternalMedia(string mediaUrl)
        {
            string mediaName = string.Empty;
            try
            {
                if (!Directory.Exists(_mediaFolderPath))
                {
                    Directory.CreateDirectory(_mediaFolderPath);
                }

                // For a URL ending in banner.png with no stored mapping, mediaId is "banner.png".
                // Once a mapping exists it is the stored "<guid>.png", which the folder search
                // below then finds.
                string mediaId = GetMediaIdFromUrl(mediaUrl);
                string mediaPath = Path.Combine(_mediaFolderPath, mediaId);

                // The match is a substring test on full paths, and it succeeds only when the
                // matching file's name without extension parses as a Guid.
                if (IsExternalMediaExist(mediaId, out Guid? savedMediaId))
                {
                    if (!_savedMediaPath.Items.Contains(mediaPath))
                    {
                        _savedMediaPath.Add(mediaPath);
                    }

                    return savedMediaId;
                }

                string mediaIdWithoutExtension = Path.GetFileNameWithoutExtension(mediaId);

                bool isMediaStringNameId = Guid.TryParse(mediaIdWithoutExtension, out var newMediaId);
                
                // old logic, when guid was a name of media file
                if (isMediaStringNameId)
                {
                   _webClient.DownloadFile(mediaUrl, mediaPath);
                   _savedMediaPath.Add(mediaPath);
                }
                // New logic, when string name was a file name with some guid name
                else if (_savedLanviLorMediaStringNameById.TryGetById(mediaIdWithoutExtension, out mediaName) 
                         && File.Exists(Path.Combine(_mediaFolderPath, mediaName)))
                {
                    mediaPath = Path.Combine(_mediaFolderPath, mediaName);
                    
                    if (!_savedMediaPath.Items.Contains(mediaPath))
                    {
                        _savedMediaPath.Add(mediaPath);
                    }
                }
                else
                {
                    // file deleted but managment list wasn't clearer 
                    if (_savedLanviLorMediaStringNameById.Contains(mediaIdWithoutExtension))
                    {
                        _savedLanviLorMediaStringNameById.Delete(mediaIdWithoutExtension);
                    }
                    
                    if (_savedMediaPath.Items.Contains(mediaPath))
                    {
                        _savedMediaPath.Items.Remove(mediaPath);
                    }

                    newMediaId = Guid.NewGuid();
                    // The extension is whatever follows the last dot, so "banner.png" gives "png"
                    // and the file becomes "<new guid>.png". A name without a dot yields the whole
                    // name as the extension.
                    string mediaExtension = mediaId.Split('.').Last();
                    mediaName = $"{newMediaId}.{mediaExtension}";
                    
                    mediaPath = Path.Combine(_mediaFolderPath, mediaName);
                    
                    _webClient.DownloadFile(mediaUrl, mediaPath);
                    _savedMediaPath.Add(mediaPath);
                    // Keyed by the source name without extension, so the next call for the same
                    // URL resolves to this Guid file through GetMediaIdFromUrl.
                    _savedLanviLorMediaStringNameById.AddOrUpdate(mediaIdWithoutExtension, mediaName);
                }
                
                return newMediaId;
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError &&
                    ex.Response is HttpWebResponse response &&
                    response.StatusCode == HttpStatusCode.NotFound)
                {
                    // mediaName is still empty here when the download failed in the Guid-named
                    // branch.
                    _log.Error($"Got http status code 404, image {mediaName} not found in S3 repository");
                    return null;
                }
            }
            return null;
        }

        private bool IsExternalMediaExist(string mediaUrl, out Guid? mediaId)
        {
            mediaId = null;
            // The first file whose full path contains the given text wins; the parameter holds a
            // file name, not a URL.
            string? savedMediaFilePath = Directory.EnumerateFiles(_mediaFolderPath).FirstOrDefault(filePath => filePath.Contains(mediaUrl));

            if (string.IsNullOrEmpty(savedMediaFilePath))
            {
                return false;
            }

            string savedMediaFileId = GetMediaIdFromFilePath(savedMediaFilePath);

            if (!Guid.TryParse(savedMediaFileId, out Guid id))
            {
                return false;
            }
            
            mediaId = id;
            return true;

        }

        private string GetMediaIdFromFilePath(string mediaPath)
        {
            return Path.GetFileNameWithoutExtension(Path.GetFileName(mediaPath));
        }

        /// <summary>
        /// Returns the stored Guid file name when the URL's file name without extension has a
        /// mapping, and otherwise the URL's file name unchanged.
        /// </summary>
        private string GetMediaIdFromUrl(string mediaUrl)
        {
            var mediaName = Path.GetFileName(mediaUrl);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(mediaName);
            
            if (!_savedLanviLorMediaStringNameById.TryGetById(fileNameWithoutExtension, out var guidFileName))
                return mediaName;

            return guidFileName;
        }

        public string GetMediaById(Guid mediaId, bool isRestRequest = false)
        {
            string normalizedWithDashes = mediaId.ToString("D");   // 9287a4c4-...
            string normalizedWithoutDashes = mediaId.ToString("N"); // 9287a4c4...

            // An exact, case-insensitive match of the name without extension is tried first, with
            // the Guid written both with and without dashes.
            string mediaPath = Directory.EnumerateFiles(_mediaFolderPath).FirstOrDefault(filePath =>
                string.Equals(Path.GetFileNameWithoutExtension(filePath), normalizedWithDashes, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(Path.GetFileNameWithoutExtension(filePath), normalizedWithoutDashes, StringComparison.OrdinalIgnoreCase));

            if (string.IsNullOrEmpty(mediaPath))
            {
                // As a fallback, any path that contains the lowercase 32-digit form of the Guid
                // anywhere is accepted.
                var guidWithoutHyphen = mediaId.ToString().ToLower().Replace("-", "");
                mediaPath = Directory.GetFiles(_mediaFolderPath).FirstOrDefault(filePath => filePath.ToLower().Contains(guidWithoutHyphen));
                if (string.IsNullOrEmpty(mediaPath))
                {
                    _log.Error($"Can't find media by id: {mediaId}, in directory {_mediaFolderPath}!");
                    return String.Empty;
                }
            }
            
            if (!File.Exists(mediaPath))
            {
                _log.Error($"Media with id {mediaId} doesn't exist!");
                return string.Empty;
            }

            // REST callers get the path for any extension. Other callers get Base64 for images,
            // the path for videos, and an empty string for anything else.
            if (isRestRequest) return mediaPath;
            if (IsImage(mediaPath))
            {
                byte[] mediaData = File.ReadAllBytes(mediaPath);
                string base64Media = Convert.ToBase64String(mediaData);
                return base64Media;
            }

            if (IsVideo(mediaPath))
            {
                return mediaPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// The method is async void, so any exception must be caught inside it. It waits in
        /// 5-minute steps until the list of known media is filled and stops growing, so nothing
        /// is deleted before usage is known.
        /// </summary>
        protected override async void TimerCallback()
        {
            try
            {
                // Clearing old unused media
                int previousCount = -1;
                // previousCount starts at -1, so the loop always waits at least one five-minute
                // step even when the list is already filled and stable.
                while (_savedMediaPath.Items.Count == 0 || _savedMediaPath.Items.Count != previousCount)
                {
                    previousCount = _savedMediaPath.Items.Count;
                    await Task.Delay(TimeSpan.FromMinutes(5));
                }
                // Membership is a test on exact full paths, so a file is kept only if its path was
                // added exactly as Path.Combine built it.
                List<string> unusedMediaPath = Directory.GetFiles(_mediaFolderPath).Where(mediaPath => !_savedMediaPath.Items.Contains(mediaPath)).ToList();
                _log.Info($"Starting to check unused media by timer:");
                foreach (var mediaPath in unusedMediaPath)
                {
                    var file = new FileInfo(mediaPath);

                    // Files not in the list that were created in the last seven days are kept,
                    // which protects fresh downloads not yet recorded.
                    if (file.CreationTimeUtc < DateTime.UtcNow.AddDays(-7))
                    {
                        TryDeleteMedia(mediaPath); 
                        _log.Info("Deleted unused media successfully: " + mediaPath);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Got {ex.GetType()} in {nameof(TimerCallback)}", ex);
            }
        }

        /// <summary>
        /// Classifies by extension only, ignoring case; the file is never opened.
        /// </summary>
        public bool IsVideo(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            var ext = Path.GetExtension(url).ToLowerInvariant();

            return ext == ".mp4" || ext == ".mov" || ext == ".avi" || ext == ".mkv" || ext == ".webm";
        }
        public bool IsImage(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            var ext = Path.GetExtension(url).ToLowerInvariant();

            return ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".bmp" || ext == ".webp";
        }
        /// <summary>
        /// This only clears the saved list, and no files are deleted here. The timer job then waits
        /// until the list is filled again and stops growing before deleting anything.
        /// </summary>
        public void DeleteOldMedia()
        {
            try
            {
                _savedMediaPath.Clear();
            }
            catch (Exception ex)
            {
                _log.Error("Error while deleting old media", ex);
            }
        }
        


        /// <summary>
        /// Failures are logged and reported as false, so one locked file does not stop the clean-up
        /// loop.
        /// </summary>
        private bool TryDeleteMedia(string fileFullName)
        {
            try
            {
                File.Delete(fileFullName);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to delete file '{fileFullName}': {ex.Message}");
                return false;
            }
        }
    }
}
