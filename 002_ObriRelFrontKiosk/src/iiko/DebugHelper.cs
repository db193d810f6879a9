/*
 * Stores and reads objects as JSON files under the plugin's data storage directory, one file per
 * name with ".json" appended. DumpToFile writes raw text or serializes any object, LoadFromFile
 * reads a file back into a given type, and ExistsFile and GetLastWriteFileTime let a caller check
 * a file before loading it. The write and load methods log failures through the plugin log instead
 * of throwing, so callers get no exception when the disk or serialization fails.
 */
using Resto.Front.Api;
using System;
using System.IO;
using Newtonsoft.Json;
using System.Text;

namespace ObriRel.Front.Kiosk.iiko
{
    public static class DebugHelper
    {
        /// <summary>
        /// Writes the string as given, with no JSON formatting; a name "orders" becomes
        /// "orders.json" in the storage directory and replaces any file of that name.
        /// </summary>
        public static void DumpToFile(string fileName, string content)
        {
            try
            {
                var savePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{fileName}.json");
                File.WriteAllText(savePath, content);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error dumping object to file", e);
            }
        }

        public static void DumpToFile<T>(string fileName, T content)
        {
            try
            {
                var savePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{fileName}.json");
                // Indented output keeps dumps readable, and ignoring reference loops skips
                // back-references instead of failing on object graphs that point to themselves.
                var serializer = JsonSerializer.Create(
                    new JsonSerializerSettings
                    {
                        Formatting = Formatting.Indented,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    });
                // FileMode.Create truncates an existing file, FileShare.Read lets other readers
                // open it during the write, and the encoder writes UTF-8 without a byte order
                // mark.
                using (var fs = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                using (var sw = new StreamWriter(fs, new UTF8Encoding(false)))
                using (var jsonTextWriter = new JsonTextWriter(sw))
                {
                    serializer.Serialize(jsonTextWriter, content);
                    jsonTextWriter.Flush();
                    sw.Flush();
                    fs.Flush();
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error dumping object to file", e);
            }
        }

        public static T LoadFromFile<T>(string fileName)
        {
            try
            {
                var savePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{fileName}.json");
                if (File.Exists(savePath))
                {
                    // FileShare.ReadWrite lets the file be opened even while another handle is
                    // writing it; the reader honours a byte order mark before falling back to
                    // UTF-8.
                    using (var fs = new FileStream(savePath, FileMode.Open, FileAccess.Read,
                              FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs, Encoding.UTF8, true))
                    using (var jsonTextWriter = new JsonTextReader(sr))
                    {
                        return JsonSerializer.CreateDefault().Deserialize<T>(jsonTextWriter);
                    }
                }

                PluginContext.Log.Warn("Trying to reach non-existent file " + savePath + ".");
                // A missing file and any read or parse error both give default(T), e.g. null for
                // classes, so callers must check the result.
                return default(T);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error loading object of type " + typeof(T).Name + " to file", e);
                return default(T);
            }
        }

        /// <summary>
        /// Unlike the methods above, this and GetLastWriteFileTime do not catch exceptions.
        /// </summary>
        public static bool ExistsFile(string fileName)
        {
            var savePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{fileName}.json");
            return File.Exists(savePath);
        }

        public static DateTime GetLastWriteFileTime(string fileName)
        {
            var savePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{fileName}.json");
            return File.GetLastWriteTimeUtc(savePath);
        }
    }
}
