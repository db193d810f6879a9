/*
 * Turns product and group pictures, found by Guid, into Base64 strings and keeps them in a static
 * cache. TryGetById serves cached entries and fills misses through GetImageById.
 * ReloadImagesDictionary clears the cache and refills it for every key of the saved
 * visibleProducts dictionary. GetImageById tries these sources in order: the external URL of a
 * menu product, the front API product image, the external URL of a main-menu group, then the front
 * API group image. External pictures are downloaded into a temporary file under the plugin data
 * storage directory, read into memory and then deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.iiko;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services
{
    class SavedImageService
    {
        /// <summary>
        /// Cache of Base64 picture strings keyed by product or group id. Only successful lookups
        /// are stored, so an id with no image is looked up again on every request.
        /// </summary>
        public static Dictionary<Guid, string> Images = new Dictionary<Guid, string>();

        /// <summary>
        /// Returns the cached or freshly loaded Base64 picture, or null. Any exception from the
        /// lookup is swallowed, so callers only get a string or null.
        /// </summary>
        public static string TryGetById(Guid key)
        {
            if (Images.ContainsKey(key))
            {
                return Images[key]; // Возвращаем, если нашли в открытом сейчас меню    
            }
            else
            {
                try
                {
                    var img = GetImageById(key);
                    if (img != null)
                    {
                        Images.Add(key, img);
                        return img;
                    }
                }
                catch
                {
                }
            }
            return null;
        }


        /// <summary>
        /// Downloads imageUrl into tempImages, reads it back and deletes the file in finally. If
        /// anything fails it logs a warning and returns false, leaving imageBytes null.
        /// </summary>
        private static bool TryGetExternalImage(string imageUrl, out byte[] imageBytes)
        {
            imageBytes = null;
            var externalImageRawPath = string.Empty;
            bool success = false;
            try
            {
                if (!Directory.Exists(PluginContext.Integration.GetDataStorageDirectoryPath() + @"\tempImages\"))
                {
                    Directory.CreateDirectory(PluginContext.Integration.GetDataStorageDirectoryPath() + @"\tempImages\");
                }
                WebClient client = new WebClient();
                var tempImagesDirectory = PluginContext.Integration.GetDataStorageDirectoryPath() + @"\tempImages\";
                var fileName = Path.GetFileName(imageUrl.Split('/').Last());
                var candidatePath = tempImagesDirectory + fileName;
                // Rejects names that are empty, are dot entries or resolve outside tempImages, so
                // the download path stays inside that directory.
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." ||
                    !Path.GetFullPath(candidatePath).StartsWith(Path.GetFullPath(tempImagesDirectory), StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid image file name in URL.", nameof(imageUrl));
                }
                externalImageRawPath = candidatePath;
                if (File.Exists(externalImageRawPath))
                {
                    // A leftover file from an earlier download is removed first. If that delete
                    // fails it is ignored, and DownloadFile then writes over the existing file.
                    try
                    {
                        File.Delete(externalImageRawPath);
                        Thread.Sleep(500);
                    }
                    catch (Exception) { }
                }
                client.DownloadFile(imageUrl, externalImageRawPath);
                imageBytes = File.ReadAllBytes(externalImageRawPath);
                success = true;
            }
            catch (IOException e)
            {
                // When the file is locked by another process, this waits a second and reads
                // whatever is on disk. It returns true although success was never set, and the
                // finally block still deletes the file.
                if (e.Message.Contains("because it is being used by another process"))
                {
                    try
                    {
                        Thread.Sleep(1000);
                        imageBytes = File.ReadAllBytes(externalImageRawPath);
                        return true;
                    }
                    catch (Exception e2)
                    {
                        PluginContext.Log.Warn($"IOException: {imageUrl}\n{e2}");
                    }
                }
                else
                {
                    PluginContext.Log.Warn($"IOException2: {imageUrl}\n{e}");
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"Exception: {imageUrl}\n{e}");
            }
            finally
            {
                // If the failure came before a path was chosen, this delete fails and the
                // exception is ignored.
                try
                {
                    File.Delete(externalImageRawPath);
                }
                catch (Exception) { }
            }
            return success;
        }

        /// <summary>
        /// Returns a Base64 string or null. Exceptions other than InvalidCastException reach the
        /// caller, e.g. when LanviLorMenu is null.
        /// </summary>
        private static string GetImageById(Guid id)
        {
            byte[] b;
            try
            {
                var product = MenuLoader.LanviLorMenu.Products.FirstOrDefault(x => x.Id == id);
                if (product == null)
                {
                    // Проверим все дополнительное меню
                    product = MenuLoader.LanviLorAdditionalMenu?.Products?.FirstOrDefault(x => x.Id == id);
                }
                
                // A failed download does not return here; it falls through to the front API image.
                if (product != null && !string.IsNullOrEmpty(product.ExternalPictureUrl))
                {
                    if (TryGetExternalImage(product.ExternalPictureUrl, out b))
                    {
                        var img = Convert.ToBase64String(b);
                        return img;
                    }
                }
                //Главная попытка - извлечь картинку из продукта стоп-листа
                var stopListProduct = PluginContext.Operations.TryGetProductById(id);
                // A product known to the API but with no usable image ends the search with null,
                // and the group branch is never tried.
                if (stopListProduct != null)
                {
                    if (stopListProduct.HasMenuImage)
                    {
                        b = PluginContext.Operations.TryGetProductMenuImage(stopListProduct);
                        if (b != null)
                        {
                            var img = Convert.ToBase64String(b);
                            return img;
                        }
                    }
                } else
                {
                    // Serves as a jump into the group branch when the id is not a product in the
                    // front API.
                    throw new InvalidCastException();
                }
            }
            catch (InvalidCastException)
            {
                try
                {
                    // Вторичная - извлечь картинку из группы.
                    var group = MenuLoader.LanviLorMenu.Groups.FirstOrDefault(x => x.Id == id);
                    // Groups are looked up only in the main menu, not in the additional menu.
                    if (group != null && !string.IsNullOrEmpty(group.ExternalPictureUrl))
                    {
                        if (TryGetExternalImage(group.ExternalPictureUrl, out b))
                        {
                            var img = Convert.ToBase64String(b);
                            return img;
                        }
                    }
                    // Same fallback as for products: if the external download fails, the front API
                    // group image is tried.
                    var stopListGroup = PluginContext.Operations.TryGetProductGroupById(id);
                    if (stopListGroup != null)
                    {
                        if (stopListGroup.HasMenuImage)
                        {
                            b = PluginContext.Operations.TryGetProductGroupMenuImage(stopListGroup);
                            if (b != null)
                            {
                                var img = Convert.ToBase64String(b);
                                return img;
                            }
                        }
                    }
                }
                catch (InvalidCastException)
                {
                }

            }

            return null; // Не удалось ничего сделать
        }

        public static void ReloadImagesDictionary()
        {
            Images.Clear();
            // Only the keys of the saved dictionary are used; its string lists are ignored.
            // Exceptions from loading or from GetImageById are not caught here and leave Images
            // partly filled.
            var dictionary = DebugHelper.LoadFromFile<Dictionary<Guid, List<string>>>("visibleProducts");
            foreach (var productKey in dictionary.Keys)
            {
                var img = GetImageById(productKey);
                if (img != null)
                    Images.Add(productKey, img);
            }
            // The count includes only the keys that produced an image.
            PluginContext.Log.Info($"Image reload completed. Count: {Images.Count}");
        }
    }
}
