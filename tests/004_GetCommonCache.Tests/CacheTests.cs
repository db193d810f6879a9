/*
 * Exercises two file-backed caches. A DataBase is opened twice on the same path and password to
 * show that keyed and auto-keyed collections persist. SerializableCache is reread through new
 * instances on its JSON path. Each test uses a unique temp path and deletes it in finally.
 */
using System;
using System.IO;
using Get.Common.Cache;
using Xunit;

public class CacheTests
{
    public class Item { public string Name { get; set; } public int Qty { get; set; } }

    [Fact]
    public void StoresReadsBackAndRemovesEntriesInAFile()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, "cache.db");
        try
        {
            Guid first;
            // The first DataBase is disposed before the second opens the same file, so the second
            // must read what the first wrote.
            using (var db = new DataBase(path, "secret"))
            {
                var keyed = db.CreateNewCollection<long, Item>("keyed");
                keyed.AddOrUpdate(7, new Item { Name = "tea", Qty = 1 });
                // A second AddOrUpdate on key 7 replaces the entry, so after reopening the
                // collection holds 2 entries and key 7 has Qty 3.
                keyed.AddOrUpdate(7, new Item { Name = "tea", Qty = 3 });
                keyed.AddOrUpdate(8, new Item { Name = "cake", Qty = 2 });
                var queue = db.CreateNewCollection<Item>("queue");
                // The collection without a key type returns a Guid from each Add; the first one is
                // kept to find that entry after reopening.
                first = queue.Add(new Item { Name = "a" });
                queue.Add(new Item { Name = "b" });
            }

            using (var db = new DataBase(path, "secret"))
            {
                var keyed = db.CreateNewCollection<long, Item>("keyed");
                Assert.Equal(2, keyed.Count);
                Assert.True(keyed.TryGetById(7, out var tea));
                Assert.Equal(3, tea.Qty);
                Assert.False(keyed.TryGetById(9, out _));
                keyed.Remove(7);
                Assert.Equal(new[] { 8L }, keyed.GetAllKeys());

                var queue = db.CreateNewCollection<Item>("queue");
                Assert.Equal(2, queue.Count);
                Assert.Equal("a", queue.GetById(first).Name);
                queue.Remove(first);
                Assert.False(queue.Contains(first));
                queue.RemoveAll();
                Assert.Equal(0, queue.Count);
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    public enum Status { New, Cooking }

    [Fact]
    public void SerializableCacheKeepsEntriesInItsJsonFile()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        var id = Guid.NewGuid();
        try
        {
            var cache = new SerializableCache<Guid, Status>(path);
            cache.AddOrUpdate(id, Status.New);
            cache.AddOrUpdate(id, Status.Cooking);

            // The first instance is never closed, so this read expects each AddOrUpdate to have
            // reached the file already, ending with Cooking.
            var reread = new SerializableCache<Guid, Status>(path);
            Assert.True(reread.TryGetById(id, out var status));
            Assert.Equal(Status.Cooking, status);
            Assert.Single(reread.Items);
            reread.Delete(id);
            // A third instance checks that Delete was written to the file as well.
            Assert.False(new SerializableCache<Guid, Status>(path).Contains(id));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
