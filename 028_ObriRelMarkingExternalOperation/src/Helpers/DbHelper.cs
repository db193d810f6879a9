/*
 * Finds the alcohol marking plugin's SQL Server Compact storage file under the user's roaming
 * application data folder and reads every row of its Tap table into TapKegEntityItem objects.
 * TryGetTapKegItems checks each step of the path and turns any failure into a logged false result.
 * GetTapKegItemsFromDb does the reading and retries a failed read after a pause, using a static
 * counter shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ObriRel.MarkingExternalOperation.Models.DTOs.TapKegBeer;
using Resto.Front.Api;

namespace ObriRel.MarkingExternalOperation.Helpers;

internal static class DbHelper
{
    /// <summary>
    /// Counts failed database reads. It is set back to zero only when the retry limit is passed,
    /// and a successful read leaves it unchanged.
    /// </summary>
    private static int _attempt = 0;

    /// <summary>
    /// Returns true with the list when the folder, the plugin subfolder and the storage file are
    /// all found and the read succeeds. Otherwise it logs the exception and returns false with a
    /// null list.
    /// </summary>
    internal static bool TryGetTapKegItems(out List<TapKegEntityItem> tapKegEntityItems)
    {
        try
        {
            tapKegEntityItems = null;
            var applicationDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            var iikoStorageDir = Path.Combine(applicationDataDir, @"iiko\CashServer\EntitiesStorage\Plugins");

            if (!Directory.Exists(iikoStorageDir))
            {
                throw new IOException($"Directory \"{iikoStorageDir}\" not found!");
            }

            var folderName = "Resto.Front.Api.AlcoholMarkingPlugin";
            // Picks the first subdirectory whose full path contains the plugin name. If several
            // match, enumeration order decides which one is used.
            var alcoholMarkingFolderDir =
                Directory.GetDirectories(iikoStorageDir).FirstOrDefault(d => d.Contains(folderName));

            if (string.IsNullOrEmpty(alcoholMarkingFolderDir))
            {
                throw new IOException(
                    $"Folder containing the name \"{folderName}\" in the directory \"{iikoStorageDir}\" was not found!");
            }

            var dbAlcoholMarkingStorageName = "AlcoholMarkingPluginStorage.sdf";
            var dbAlcoholMarkingStoragePath = Path.Combine(alcoholMarkingFolderDir, dbAlcoholMarkingStorageName);

            var fileInfo = new FileInfo(dbAlcoholMarkingStoragePath);
            if (!fileInfo.Exists)
            {
                throw new IOException($"File \"{dbAlcoholMarkingStoragePath}\" not found!");
            }

            // An exception that is still thrown after the retries inside GetTapKegItemsFromDb is
            // caught below and becomes a false result.
            tapKegEntityItems = GetTapKegItemsFromDb(dbAlcoholMarkingStoragePath);
            return true;
        }
        catch (Exception ex)
        {
            PluginContext.Log.Error($"{ex}");
            tapKegEntityItems = null;
            return false;
        }
    }

    private static List<TapKegEntityItem> GetTapKegItemsFromDb(string filePath)
    {
        try
        {
            var items = new List<TapKegEntityItem>();

            using (var connection = new SqlCeConnection($"Data Source={filePath}"))
            {
                connection.Open();
                using (var command = new SqlCeCommand("SELECT * FROM Tap", connection))
                {
                    using (var queryResult = command.ExecuteReader())
                    {
                        while (queryResult.Read())
                        {
                            var id = queryResult["Id"].ToString();
                            // A NULL column value comes back as DBNull, whose ToString gives an
                            // empty string, so the emptiness check below also filters out NULL
                            // values.
                            var productId = queryResult["ProductId"]?.ToString();
                            var commodityMark = queryResult["CommodityMark"]?.ToString();
                            // Commas become dots before decimal.Parse, which uses the invariant
                            // culture, so "1,5" and "1.5" both parse as 1.5.
                            var volume = queryResult["Volume"]?.ToString().Replace(',', '.') ?? "0";

                            // Rows without a product id or a commodity mark are skipped without
                            // logging.
                            if (!string.IsNullOrEmpty(productId) && !string.IsNullOrEmpty(commodityMark))
                            {
                                // A row that fails to parse is logged and dropped without aborting
                                // the rest of the read. Examples are an id that is not a Guid, a
                                // mark shorter than 16 characters, or a volume that is not a
                                // number.
                                try
                                {
                                    var tapKegEntityItem = new TapKegEntityItem()
                                    {
                                        Id = Guid.Parse(id),
                                        ProductId = Guid.Parse(productId),
                                        CommodityMark = MarkHelper.EscapeSpecialCharacters(commodityMark),
                                        Gtin = MarkHelper.GetGtinFromMark(commodityMark),
                                        Volume = decimal.Parse(volume, CultureInfo.InvariantCulture)
                                    };

                                    items.Add(tapKegEntityItem);
                                }
                                catch (Exception ex)
                                {
                                    PluginContext.Log.Error($"{ex}");
                                }
                            }
                        }
                    }
                }
            }

            return items;
        }
        catch (Exception)
        {
            // Trace with the counter starting at 0: failures at counts 0 through 5 each wait 2 s
            // and retry. The seventh failure finds 6 > 5, resets the counter and rethrows, so
            // about 12 s of waiting in total.
            if (_attempt++ > 5)
            {
                _attempt = 0;
                throw;
            }
            else
            {
                Thread.Sleep(2000);
                // Each retry reopens the connection and builds a new list, so rows from the failed
                // attempt are never duplicated.
                return GetTapKegItemsFromDb(filePath);
            }
        }
    }
}
