/*
 * Checks that a SqliteDatabase collection keeps its entries in the file. A first database writes
 * them, and a second one opened on the same path reads them back, removes them and clears them. A
 * second collection then tests the mapper settings. Each run uses a fresh temp directory, which
 * the finally block deletes.
 */
using System;
using System.IO;
using Get.Common.SqlLiteCache;
using Xunit;

public class SqliteCacheTests
{
    public class Item { public string Name { get; set; } public int Qty { get; set; } }

    [Fact]
    public void StoresReadsBackAndRemovesEntriesInAFile()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var path = Path.Combine(dir, "cache.sqlite");
        var a = Guid.NewGuid();
        var b = Guid.NewGuid();
        try
        {
            using (var db = new SqliteDatabase(path))
            {
                var items = db.CreateNewCollection<Guid, Item>("items");
                items.AddOrUpdate(a, new Item { Name = "tea", Qty = 1 });
                items.AddOrUpdate(b, new Item { Name = "cake", Qty = 2 });
                // Key a again replaces the entry instead of adding one, so Count stays 2 and the
                // reopened file gives Qty 3.
                items.AddOrUpdate(a, new Item { Name = "tea", Qty = 3 });
                Assert.Equal(2, items.Count);
            }

            // Reopening the path shows the entries were written to the file and were not only held
            // by the first instance.
            using (var db = new SqliteDatabase(path))
            {
                var items = db.CreateNewCollection<Guid, Item>("items");
                Assert.Equal(2, items.Count);
                Assert.True(items.TryGetById(a, out var tea));
                Assert.Equal(3, tea.Qty);
                Assert.Equal("cake", items.GetAll()[b].Name);

                items.Remove(a);
                Assert.False(items.Contains(a));
                Assert.Equal(new[] { b }, items.GetAllKeys());
                items.RemoveAll();
                Assert.Equal(0, items.Count);
                Assert.Empty(items.GetAllEntities());

                var trimmed = db.CreateNewCollection<Guid, Item>("trimmed", new MapperSettings { TrimWhiteSpace = true, ParseEmptyStringToNull = true });
                trimmed.AddOrUpdate(a, new Item { Name = "  tea " });
                // Whitespace only: trimmed to an empty string, which ParseEmptyStringToNull turns
                // into null.
                trimmed.AddOrUpdate(b, new Item { Name = "   " });
                Assert.Equal("tea", trimmed.GetAll()[a].Name);
                Assert.Null(trimmed.GetAll()[b].Name);
            }
        }
        finally
        {
            // Pooled connections can keep the database file open, so the pools are cleared before
            // the directory is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }
    }
}
