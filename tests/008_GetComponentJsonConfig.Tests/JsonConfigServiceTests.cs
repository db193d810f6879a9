/*
 * Tests JsonConfigService with TestSettings, using a fresh temp directory for each test. It covers
 * writing defaults when the file is missing, rewriting an existing file to the known keys, and
 * raising Changed after an edit on disk. It also covers copying values from a legacy .dll.config
 * that sits beside the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Get.Component.JsonConfig;
using Newtonsoft.Json.Linq;
using Xunit;

public class TestSettings
{
    /// <summary>
    /// During migration, the legacy setting named ServerUrl is expected to land in Url.
    /// </summary>
    [MapFromSettingName("ServerUrl")]
    public string Url { get; set; }
    public int Port { get; set; } = 8080;
}

public class JsonConfigServiceTests
{
    private static string NewPath() =>
        Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName, "settings.json");

    [Fact]
    public void CreatesDefaultsAndDropsUnknownKeys()
    {
        var path = NewPath();
        using (var service = new JsonConfigService<TestSettings>(path))
            Assert.Equal(8080, service.Get().Port);
        Assert.Equal(8080, (int)JObject.Parse(File.ReadAllText(path))["Port"]);

        // Lowercase "port" is expected to be read as Port 9. Obsolete should be dropped and the
        // missing Url written back as an empty string.
        File.WriteAllText(path, "{\"port\": 9, \"Obsolete\": true}");
        new JsonConfigService<TestSettings>(path).Dispose();
        using (var service = new JsonConfigService<TestSettings>(path))
            Assert.Equal(9, service.Get().Port);
        var json = JObject.Parse(File.ReadAllText(path));
        Assert.Null(json["Obsolete"]);
        Assert.Equal("", (string)json["Url"]);
    }

    [Fact]
    public void RaisesChangedForAnEditOnDisk()
    {
        var path = NewPath();
        using var service = new JsonConfigService<TestSettings>(path);
        var changed = new ManualResetEventSlim();
        // The handler ignores settings whose Port is not 9090, so only the edit below sets the
        // signal.
        service.Changed += (_, s) => { if (s.Port == 9090) changed.Set(); };
        Thread.Sleep(200);
        File.WriteAllText(path, "{\"Url\": \"x\", \"Port\": 9090}");
        Assert.True(changed.Wait(TimeSpan.FromSeconds(15)));
        Assert.Equal(9090, service.Get().Port);
    }

    [Fact]
    public void MigratesValuesFromDllConfig()
    {
        var path = NewPath();
        var dir = Path.GetDirectoryName(path);
        var library = typeof(JsonConfigService<>).Assembly;
        var copy = Path.Combine(dir, Path.GetFileName(library.Location));
        // Migration is expected to find the .config next to the assembly's Location. The library
        // is therefore copied and loaded from the temp directory, which puts the legacy file
        // beside it.
        File.Copy(library.Location, copy);
        var assembly = Assembly.LoadFile(copy);
        Assert.Equal(copy, assembly.Location);
        var legacy = copy + ".config";
        File.WriteAllText(legacy, "<configuration><applicationSettings><P.Settings>" +
            "<setting name=\"ServerUrl\"><value>http://127.0.0.1:5000</value></setting>" +
            "<setting name=\"Port\"><value>7000</value></setting></P.Settings></applicationSettings></configuration>");

        using var service = new JsonConfigService<TestSettings>(path);
        service.TryMigrateSettingsFromDotNetConfig<TestSettings>(assembly);

        Assert.Equal("http://127.0.0.1:5000", service.Get().Url);
        Assert.Equal(7000, (int)JObject.Parse(File.ReadAllText(path))["Port"]);
        // After migration, the legacy file no longer holds its applicationSettings section.
        Assert.DoesNotContain("applicationSettings", File.ReadAllText(legacy));
    }
}
