/*
 * Keeps a list of saved image paths in a JSON file in the plugin's data storage directory, under
 * the single key "SavedImages". The backing cache is static, so every instance reads and writes
 * the same file.
 */
using Get.Common.Cache;
using Resto.Front.Api;
using System.Collections.Generic;
using System.IO;

namespace ObriRel.Front.Kiosk.Services
{
    public class SavedImagesCache
    {
        private static readonly SerializableCache<string, List<string>> SavedImagesPath =
            new SerializableCache<string, List<string>>(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
                "SavedImagesPaths.json"));

        private const string CacheKeyName = "SavedImages";

        public List<string> Items { get; set; }

        public SavedImagesCache()
        {
            List<string> items;
            // A missing key gives an empty list, so Add never meets a null Items.
            Items = SavedImagesPath.TryGetById(CacheKeyName, out items) ? items : new List<string>();
        }

        public void Add(string imagePath)
        {
            Items.Add(imagePath);
            // Each Add writes the whole list back under the one key.
            SavedImagesPath.AddOrUpdate(CacheKeyName, Items);
        }

        public void Clear()
        {
            // Only the backing cache is emptied; Items on an existing instance keeps its entries.
            SavedImagesPath.Clear();
        }
    }
}
