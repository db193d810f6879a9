/*
 * Exercises the back office kiosk plugin without the back office. A loaded EntityManager and a
 * temporary plugin settings file supply its data. The tests check the section's menu group, the
 * compiled markup resources, the registration and auto-added dish forms, the kiosk menu controller
 * against a local settings storage service, and the refresh-times model. The constructor resets
 * the shared statics (AssemblyId, EntityManager.INSTANCE and its settings path) before every test,
 * and Dispose deletes that test's directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using Get.KioskData.Menu;
using Newtonsoft.Json;
using ObriRel.Back.Kiosk;
using ObriRel.Back.Kiosk.AssemblySettings;
using ObriRel.Back.Kiosk.GeneralSettings;
using ObriRel.Back.Kiosk.Properties;
using ObriRel.Back.Kiosk.Registration;
using RemoteServices;
using Resto.Data;
using PluginSettingsStore = Resto.Front.Api.Host.PluginSettingsStore;
using Resto.Framework.Data;
using Xunit;
using WinForms = System.Windows.Forms;

// The WPF tabs (terminals, general settings) can't be loaded under Mono (their classes derive from WPF types,
// and the general settings live in static members of the WPF control); what runs here is the section, the
// Windows Forms registration and auto-added dish forms (under xvfb-run), the kiosk menu editor's controller
// and the refresh-times model.
public class BackKioskTests : IDisposable
{
    /// <summary>
    /// One company id is shared by every test in the run. It serves as the registration's company
    /// and as the organisation key in the settings storage.
    /// </summary>
    private static readonly Guid Company = Guid.NewGuid();
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "bk-" + Guid.NewGuid().ToString("N"));
    private readonly string _settings;

    public BackKioskTests()
    {
        Directory.CreateDirectory(_dir);
        // The plugin leaves its storage responses open (as it does in the back office); Mono frees their
        // connections only when collected, so more than the default two are allowed.
        ServicePointManager.DefaultConnectionLimit = 20;
        _settings = Path.Combine(_dir, "pluginsettings.json");
        // The plugin's settings record is written under this id, and the registration test looks
        // the record up by it.
        ConfigurationPlugin.AssemblyId = new Guid("3f6b2a1e-8c4d-4e5f-9a7b-2d1c0e9f8a61");
        // Products and groups come from BackData.json, while plugin settings go to the per-test
        // file.
        EntityManager.INSTANCE = EntityManager.Load("BackData.json");
        EntityManager.INSTANCE.PluginSettingsPath = _settings;
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Section_lists_its_tabs_and_is_hidden_when_the_settings_records_cannot_be_read()
    {
        // At this point no settings file exists yet, and the group carries the three tabs in this
        // order.
        var group = new ConfigurationPlugin().MenuGroup;
        Assert.Equal("FenvoDex", group.Name);
        Assert.Equal(new[] { Resources.TerminalsSettings, Resources.GeneralSettings, Resources.Registration }, group.Items.Select(i => i.Text));
        Assert.Equal(new Guid("3f6b2a1e-8c4d-4e5f-9a7b-2d1c0e9f8a61"), ConfigurationPlugin.AssemblyId); // 002's id

        // A lone brace is not valid JSON, so reading the settings records fails and MenuGroup
        // comes back null.
        File.WriteAllText(_settings, "{");
        Assert.Null(new ConfigurationPlugin().MenuGroup);
    }

    // The tabs' markup is found by the name InitializeComponent loads ("/ObriRel.Back.Kiosk;component/<name>.xaml"
    // gives <name>.baml in the assembly's .g.resources).
    [Fact]
    public void Every_markup_the_controls_load_is_in_the_assembly_under_that_name()
    {
        var assembly = typeof(ConfigurationPlugin).Assembly;
        using var reader = new ResourceReader(assembly.GetManifestResourceStream("ObriRel.Back.Kiosk.g.resources"));
        // The component paths are searched for in the assembly's raw bytes. Decoding them as
        // UTF-16 from offset 0 and from offset 1 finds strings that start on either an even or an
        // odd byte.
        var bytes = File.ReadAllBytes(assembly.Location);
        var loaded = new[] { 0, 1 }.SelectMany(o => Regex.Matches(Encoding.Unicode.GetString(bytes, o, bytes.Length - o), @";component/([\w/]+)\.xaml").Cast<Match>());
        // Both sides are sorted and compared as whole sequences. So every .baml resource must be
        // named by a loader, every loaded name must have its resource, and the counts must match.
        Assert.Equal(reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).OrderBy(n => n), loaded.Select(m => m.Groups[1].Value + ".baml").OrderBy(n => n));
    }

    [Fact]
    public void Registration_form_shows_the_stored_company_and_writes_what_is_entered_where_the_front_reads_it()
    {
        // LoadConfig has to succeed before the form is built, or the test stops here.
        Assert.True(SettingsLoader.LoadConfig());
        RegistrationForm.Save(new SKRegistration { CompanyId = Company, CompanyName = "Cafe" });
        using (var form = new RegistrationForm(null))
        {
            // The first two text boxes show the stored company id and name, and only the name is
            // edited before accepting.
            var boxes = form.Controls.OfType<WinForms.TextBox>().ToList();
            Assert.Equal((Company.ToString(), "Cafe"), (boxes[0].Text, boxes[1].Text));
            boxes[1].Text = "Cafe 2";
            form.Show();
            ((WinForms.Button)form.AcceptButton).PerformClick();
        }

        // The record is found by AssemblyId in the file set in the constructor. Its SKRegistration
        // entry is typed TextBox and holds the registration as JSON.
        var record = PluginSettingsStore.Load(_settings).Single(r => r.Id == ConfigurationPlugin.AssemblyId);
        var setting = record.Settings.Single(s => s.Key == "SKRegistration");
        Assert.Equal("TextBox", setting.Type);
        var read = JsonConvert.DeserializeObject<SKRegistration>(setting.Value);
        Assert.Equal((Company, "Cafe 2"), (read.CompanyId.Value, read.CompanyName));
    }

    [Fact]
    public void Auto_added_dish_form_opens_on_the_rule_it_changes()
    {
        var products = EntityManager.INSTANCE.GetAll<Product>();
        // A ForDish rule adds 2 Fries for every Burger, with names resolved to ids through the
        // loaded products.
        var rule = new SKAutoAddingDish { Id = 1, AddingDishId = products.Single(p => p.Name == "Fries").Id, Amount = 2, Type = AutoAddingDishTypes.ForDish, DishId = products.Single(p => p.Name == "Burger").Id, ForEveryDish = true };
        using (var form = new AutoAddingDishForm(rule))
        {
            form.Show();
            // Controls are searched by name through the whole control tree. StartsWith only
            // requires the combo text to begin with the product name.
            string Text(string name) => form.Controls.Find(name, true).Single().Text;
            Assert.StartsWith("Fries", Text("dishToAddComboBox"));
            Assert.StartsWith("Burger", Text("dishComboBox"));
            Assert.Equal((Resources.ForDish, "2"), (Text("typeComboBox"), Text("amountTextBox")));
        }
    }

    [Fact]
    public void Kiosk_menu_is_saved_to_the_settings_storage_and_read_back()
    {
        // The storage service runs behind a local HTTP host, and the plugin's PluginStorageUrl
        // setting is pointed at its data endpoint.
        var storage = new SettingsStorageService();
        using (var host = new RemoteServiceHost(storage))
        {
            ObriRel.Back.Kiosk.Properties.Settings.Default["PluginStorageUrl"] = host.BaseUrl + "api/data/";
            // The saved registration supplies Company, the organisation under which the menu is
            // posted here and read back by storage.Get below.
            RegistrationForm.Save(new SKRegistration { CompanyId = Company, CompanyName = "Cafe" });
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers["Content-Type"] = "application/json";
                // Seeds the storage with an empty SettingsMenu under data type SKMenu. The menu is
                // serialized into raw_data inside the posted JSON.
                web.UploadString(host.BaseUrl + "api/data/", JsonConvert.SerializeObject(new { org = Company, data_type = "SKMenu", raw_data = JsonConvert.SerializeObject(new SettingsMenu()) }));
            }

            var editor = new SSTMenuController(null);
            editor.LoadData();
            Assert.Empty(editor.Model.TreeItems);
            var products = EntityManager.INSTANCE.GetAll<Product>();
            var kitchen = EntityManager.INSTANCE.GetAll<ProductGroup>().Single(g => g.Name == "Kitchen");
            // Adding the Kitchen group together with Burger and Fries yields one hierarchy group
            // holding two products. Fries is then moved up before saving.
            editor.AddSelectedProductsAndGroups(new ProductTreeEntity[] { kitchen, products.Single(p => p.Name == "Burger"), products.Single(p => p.Name == "Fries") }.ToList());
            var fries = editor.Model.TreeItems.Single(i => i.FullName == "Fries");
            editor.MoveNodeUp(fries);
            // After SaveData the model reports no pending changes, and the stored JSON holds that
            // single group.
            editor.SaveData(false);
            Assert.False(editor.Model.IsChanged);

            var stored = JsonConvert.DeserializeObject<SettingsMenu>(storage.Get(Company.ToString(), "SKMenu").RawData);
            Assert.Equal(kitchen.Id, stored.KioskHierarchy.Single().GroupId);
            Assert.Equal(2, stored.KioskHierarchy.Single().Products.Count);

            var again = new SSTMenuController(null);
            again.LoadData();
            // A fresh controller rebuilds three tree items from storage: the group and its two
            // products.
            Assert.Equal(3, again.Model.TreeItems.Count);
        }
    }

    [Fact]
    public void Refresh_times_are_kept_sorted_and_a_bad_index_is_ignored()
    {
        var model = new GeneralSettingsViewModel();
        // Times are kept sorted on insert, so 09:05 comes before 10:00. Index 5 is past the end of
        // the list, and RemoveData ignores it.
        model.AddData("10:00");
        model.AddData("09:05");
        model.RemoveData(5);
        Assert.Equal(new[] { "09:05", "10:00" }, model.Data);
        // "7:5" is rejected with FormatException, and the list stays as it was.
        Assert.Throws<FormatException>(() => model.AddData("7:5"));
        Assert.Equal(new[] { "09:05", "10:00" }, model.Data);
    }
}
