/*
 * Downloads menu images from URLs into a local folder and serves them back as Base64 strings by
 * Guid. Each image is stored as "{guid}.{extension}". Names taken from a URL that are not Guids
 * get a new Guid, and that mapping is kept in a JSON-backed cache. Every file path handed out is
 * recorded in SavedImagesPath. A timer, first due at the next 03:00 local time, deletes files that
 * are not in that list and are older than seven days. DeleteOldImages empties the list, so files
 * that are not requested again become eligible for that cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Get.Common.Cache;
using PluginContext = Resto.Front.Api.PluginContext;

namespace ObriRel.Front.Kiosk.Services
{
    public class ImagesService : AbstarctTimedService
    {

        /// <summary>
        /// Sets the first run to the next 03:00 local time, while the base class uses period for
        /// later runs. At 14:30, today's 03:00 has passed, so the target moves to tomorrow and Due
        /// is 12h30m. At 01:00, Due is 2h.
        /// </summary>
        public ImagesService(TimeSpan period) : base(period) {
            var now = DateTime.Now;
            var scheduledTime = new DateTime(now.Year, now.Month, now.Day, 3, 0, 0);
            if (now > scheduledTime)
                scheduledTime = scheduledTime.AddDays(1);
            Due = scheduledTime - now;
        }

		/// <summary>
		/// Every image file lives directly in this folder, under the plugin's data storage
		/// directory. All lookups and the cleanup scan only this folder.
		/// </summary>
		private static readonly string ImagesFolderPath = Path.Combine(Resto.Front.Api.PluginContext.Integration.GetDataStorageDirectoryPath(), "KioskMenuImages");
        private static readonly WebClient WebClient = new WebClient();
        private static readonly SavedImagesCache SavedImagesPath = new SavedImagesCache();
        /// <summary>
        /// Maps the part of a URL file name before its first dot, when it is not a Guid, to the
        /// "{guid}.{ext}" file name it was saved under. It is persisted to JSON, so the mapping
        /// survives restarts.
        /// </summary>
        private static readonly SerializableCache<string, string> SavedLanviLorImageStringNameByGuids = new SerializableCache<string, string>(Path.Combine(Resto.Front.Api.PluginContext.Integration.GetDataStorageDirectoryPath(), "SavedLanviLorImagesByIds.json"));
        /// <summary>
        /// Returns the Guid that identifies the stored file, or null if any step throws. Whichever
        /// branch runs, the final full path is recorded in SavedImagesPath so the timer keeps the
        /// file.
        /// </summary>
        public static Guid? DownloadExternalImage(string imageUrl)
        {
            try
            {
                if (!Directory.Exists(ImagesFolderPath))
                {
                    Directory.CreateDirectory(ImagesFolderPath);
                }
                var imageIdInHub = GetImageIdFromUrl(imageUrl);
                var imgfullPath = Path.Combine(ImagesFolderPath, imageIdInHub);
                // A file already in the folder whose path contains this name, and whose name
                // before the dot is a Guid, is reused without downloading again.
                if (IsExternalImageExist(imageIdInHub, out Guid? existImageId))
                {
                    if (!SavedImagesPath.Items.Contains(imgfullPath))
                        SavedImagesPath.Add(imgfullPath);
                    return existImageId;
                }
                // Takes the text before the first dot: "burger.png" gives "burger".
                var imageNameWithExtension = imageIdInHub.Split('.').First();
                var isGuid =Guid.TryParse(imageNameWithExtension, out var guid);
                if (isGuid)
                {
                    WebClient.DownloadFile(imageUrl, imgfullPath);
                    SavedImagesPath.Add(imgfullPath);
                }
                else if (SavedLanviLorImageStringNameByGuids.TryGetById(imageNameWithExtension, out var actualNameByGuid) &&
                         File.Exists(Path.Combine(ImagesFolderPath, actualNameByGuid)))
                {
                    imgfullPath = Path.Combine(ImagesFolderPath, actualNameByGuid);
                    if (!SavedImagesPath.Items.Contains(imgfullPath))
                        SavedImagesPath.Add(imgfullPath);
                }
                else
                {
                    // The mapping is missing or points to a deleted file. The stale entry and path
                    // are dropped, and the image is downloaded under a fresh Guid. For
                    // "burger.png", the file becomes "{new guid}.png" and "burger" is mapped to
                    // that name.
                    if (SavedLanviLorImageStringNameByGuids.Contains(imageNameWithExtension))
                        SavedLanviLorImageStringNameByGuids.Delete(imageNameWithExtension);
                    if (SavedImagesPath.Items.Contains(imgfullPath))
                        SavedImagesPath.Items.Remove(imgfullPath);
                    guid = Guid.NewGuid();
                    var extension = imageIdInHub.Split('.').Last();
                    actualNameByGuid = $"{guid}.{extension}";
                    imgfullPath = Path.Combine(ImagesFolderPath, actualNameByGuid);
                    WebClient.DownloadFile(imageUrl, imgfullPath);
                    SavedImagesPath.Add(imgfullPath);
                    SavedLanviLorImageStringNameByGuids.AddOrUpdate(imageNameWithExtension, actualNameByGuid);
                }

                return guid;
            } catch (Exception  e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(DownloadExternalImage)}", e);
                return null;
            }
        }

        /// <summary>
        /// Matches by substring on the full path and takes the first file in enumeration order. It
        /// returns false when that file's name before the first dot does not parse as a Guid.
        /// </summary>
        private static bool IsExternalImageExist(string imageUrl, out Guid? imageId)
        {
            imageId = null;
            var img = Directory.EnumerateFiles(ImagesFolderPath)
                .FirstOrDefault(filePath => filePath.Contains(imageUrl));

            if (string.IsNullOrEmpty(img))
            {
                return false;
            }
            var existImageId = GetImageIdFromFilePath(img);

            if (!Guid.TryParse(existImageId, out var imageIdResult))
            {
                return false;
            }

            imageId = imageIdResult;
            return true;
        }

        private static string GetImageIdFromFilePath(string imagePath)
        {
            // Splits on backslash, so this expects Windows-style paths as returned by
            // Directory.EnumerateFiles.
            var fileWithExtension = imagePath.Split('\\').Last();
            var fileId = fileWithExtension.Split('.').First();
            return fileId;
        }
        
        /// <summary>
        /// For a URL ending in "/burger.png", "burger" is looked up in the mapping. If it is
        /// mapped, the stored "{guid}.png" name is returned; otherwise "burger.png" is returned as
        /// is.
        /// </summary>
        private static string GetImageIdFromUrl(string imagePath)
        {
            var fileWithExtension = imagePath.Split('/').Last();
            var splitedFileNameAndExtension = fileWithExtension.Split('.');
            var fileNameWithExtension = splitedFileNameAndExtension.First();
            
            if(SavedLanviLorImageStringNameByGuids.TryGetById(fileNameWithExtension, out var actualName))
                return actualName;
            return fileWithExtension;
        }
        
        public static string GetConvertedImageById(Guid imageId)
        {

            // Finds the first file whose lower-cased path contains the Guid in its hyphenated
            // form.
            var filePath = Directory.GetFiles(ImagesFolderPath)
                .FirstOrDefault(filePath => filePath.ToLower().Contains(imageId.ToString().ToLower()));

            if (string.IsNullOrEmpty(filePath))
            {
                // Falls back to the 32-digit form without hyphens, for files named that way. If
                // neither form matches, the result is an empty string.
                var guidWithoutHyphen = imageId.ToString().ToLower().Replace("-", "");
                filePath = Directory.GetFiles(ImagesFolderPath)
                    .FirstOrDefault(filePath => filePath.ToLower().Contains(guidWithoutHyphen));
                if (string.IsNullOrEmpty(filePath))
                {
                    PluginContext.Log.Error($"Can't find image by id: {imageId}, in directory {ImagesFolderPath}!");
                    return string.Empty;
                }
            }

            if (!File.Exists(filePath))
            {
                PluginContext.Log.Error($"Image with id {imageId} doesn't exist!");
                return string.Empty;
            }

            var imagebase64 = Convert.ToBase64String(File.ReadAllBytes(filePath));
            return imagebase64;
        }

        public static void DeleteOldImages()
        {
            try
            {
                // Only the list of kept paths is cleared; no file is touched here. Deletion
                // happens on the next timer run, for files not re-added to the list by then.
                SavedImagesPath.Clear();
            } catch (Exception e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(DeleteOldImages)}", e);
            }
        }

        protected override async void TimerCallback()
        {
            try
            {
                // With an empty list, every file older than seven days would count as unused. So
                // cleanup waits in 5-minute steps until at least one image has been recorded
                // again.
                while (SavedImagesPath.Items.Count == 0)
                {
                    await Task.Delay(TimeSpan.FromMinutes(5));
                }

                var filesToDelete = Directory.GetFiles(ImagesFolderPath)
                    .Where(imagePath => !SavedImagesPath.Items.Contains(imagePath))
                    .ToList();
                PluginContext.Log.Info("Starting to check unused images by timer:");
                foreach (var file in filesToDelete)
                {
                    var info = new FileInfo(file);
                    // Only files created more than seven days ago (UTC) are removed, so recent
                    // downloads not yet listed survive.
                    if (info.CreationTimeUtc < DateTime.UtcNow.AddDays(-7))
                    {
                        if (TryDeleteImage(file))
                            PluginContext.Log.Info("Deleted unused image successfully: " + file);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(DeleteOldImages)}", e);
            }
        }

        /// <summary>
        /// Failures are logged and reported as false, so one locked file does not stop the loop
        /// over the rest.
        /// </summary>
        private bool TryDeleteImage(string fileFullNames)
        {
            try
            {
                File.Delete(fileFullNames);
                return true;
            } catch (Exception e)
            {
                PluginContext.Log.Error("Failed to delete file '" + fileFullNames + "': " + e.Message);
                return false;
            }
        }
    }
}
