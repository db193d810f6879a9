/*
 * Shows and edits the kiosk's general settings in a WPF control. It loads them over HTTP from a
 * plugin storage endpoint and posts them back. The constructor first reads the registration from
 * the locally stored plugin settings, because its CompanyId keys the general-settings record,
 * while the auto-adding dish list is stored again under the department Id and merged in on load.
 * Every handler edits the shared static GeneralSettings object in memory, and every save button
 * posts the whole object, so a save on one tab also sends unsaved edits made on other tabs. Grids
 * are rebuilt from GeneralSettings after each dialog or change by clearing and resetting
 * ItemsSource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Get.KioskData.Menu;
using GuiCommon;
using Newtonsoft.Json;
using Resto.Common;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Common;
using Resto.Framework.Data;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridAutoGeneratingColumnEventArgs = System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs;
using TabControl = System.Windows.Controls.TabControl;
using Menu = Get.KioskData.Menu;

namespace ObriRel.Back.Kiosk.GeneralSettings
{
    public partial class GeneralSettingsControl
    {
        /// <summary>
        /// Page whose texts the main and additional text boxes edit. It is set on each page
        /// selection and keeps the enum's default value until one is made.
        /// </summary>
        private Menu.Page _currentPage;

        /// <summary>
        /// View rows built from GeneralSettings.AutoAddingDishes. They are rebuilt after every
        /// change, and the grid shows only the subset that FilterAutoAddingDishesByOrderType picks
        /// for the current order type.
        /// </summary>
        private List<ViewAutoAddingDish> _autoAddingDishes;
        /// <summary>
        /// Read once when the type is first used. It keys the separate auto-adding dish record,
        /// which is stored under the department, not under the registration's CompanyId.
        /// </summary>
        private static readonly Guid _organizationId = CompanySetup.INSTANCE.Department.Id;
        /// <summary>
        /// Static so that the static SaveSettings can read CompanyId. It must be set before
        /// LoadSettings runs, because the GET URL is built from it.
        /// </summary>
        private static Menu.SKRegistration _registration;
        /// <summary>
        /// Acts as the DataContext and holds the refresh-time list. Additions and removals stay
        /// here until SaveTimeButton_Click copies them into GeneralSettings.
        /// </summary>
        private readonly GeneralSettingsViewModel _autoRefreshTime = new GeneralSettingsViewModel();
        /// <summary>
        /// Static and public, so it is one object for every instance of this control, and each new
        /// instance's constructor replaces it with freshly loaded data.
        /// </summary>
        public static Menu.SKGeneralSettings GeneralSettings;
        /// <summary>
        /// Maps combo display text to product Id. The entry with key string.Empty and value
        /// Guid.Empty sits at index 0 and means no promo dish.
        /// </summary>
        private Dictionary<string, Guid> _promoProductsForComboBox = new Dictionary<string, Guid>();
        /// <summary>
        /// Holds the list read by the last import. IsValidAutoDish prunes this field in place, and
        /// the pruned list then becomes GeneralSettings.AutoAddingDishes.
        /// </summary>
        private static List<Menu.SKAutoAddingDish> _autoDishesImport = new List<Menu.SKAutoAddingDish>();
        /// <summary>
        /// False means the grid shows outside-order rows; the order-type radio handlers flip it. It
        /// starts false, which matches the constructor's first filter call.
        /// </summary>
        public static bool IsInsideOrderType { get; private set; }

        public GeneralSettingsControl()
        {
            // Resource strings follow the current thread's culture from here on.
            Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Must run before LoadSettings. If it throws, the control cannot be constructed.
            _registration = LoadRegistrationSettings();
            // LoadSettings falls back to a new default object on failure, so GeneralSettings is
            // not null here.
            GeneralSettings = LoadSettings();

            // Replaces the fiscal tag DTO when either it or its entity list is null, so the grid
            // binding below always has a list.
            if (GeneralSettings.MeasuringUnitsFiscalTags?.Entities == null)
            {
                GeneralSettings.MeasuringUnitsFiscalTags = new MeasuringUnitsFiscalTagsDTO(true);
            }

            // Built before InitializeComponent, so the filter already has rows if an order-type
            // handler fires while the XAML loads.
            _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
            InitializeComponent();
            // Starts with outside-order rows, matching the initial false value of
            // IsInsideOrderType.
            addingDishesLDataGrid.ItemsSource = FilterAutoAddingDishesByOrderType(false);
            measuringUnitsDataGrid.ItemsSource = GeneralSettings.MeasuringUnitsFiscalTags.Entities;
            DataContext = _autoRefreshTime;
            // A copy, so adding or removing times does not touch GeneralSettings until it is
            // saved.
            _autoRefreshTime.Data = new ObservableCollection<string>(GeneralSettings.AutoRefreshTime);
        }
        
        /// <summary>
        /// Exports the in-memory list, not the server copy, as JSON to a file whose default name is
        /// stamped to the minute. Cancelling writes nothing. Any failure is shown with the
        /// serialized exception.
        /// </summary>
        private void ButtonExportAutoAddingDish(object sender, RoutedEventArgs e)
        {
            try
            {
                var json = JsonConvert.SerializeObject(GeneralSettings.AutoAddingDishes);
                var sfdMenu = new SaveFileDialog
                {
                    Filter = @"Json files (*.json)|*.json",
                    FileName = $@"AutoDishes_{DateTime.Now:yyyy-MM-dd-HH-mm}",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    RestoreDirectory = true
                };
                if (sfdMenu.ShowDialog().Equals(DialogResult.Cancel))
                {
                    return;
                }
                File.WriteAllText(sfdMenu.FileName, json);
                System.Windows.MessageBox.Show(Properties.Resources.ExportAutoDishesMessage);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show($@"ButtonExportAutoAddingDish " + Properties.Resources.ErrorSavingSettings + "\n" + JsonConvert.SerializeObject(exception));
            }
        }

        /// <summary>
        /// Replaces the whole auto-adding list with the file's contents, minus entries that fail
        /// validation, and then saves. Dishes that are in memory but absent from the file are
        /// dropped. If saving throws, the in-memory list has already been replaced.
        /// </summary>
        private void ButtonImportAutoAddingDish(object sender, RoutedEventArgs e)
        {
            try
            {
                var ofdMenu = new OpenFileDialog
                {
                    Filter = @"Json files (*.json)|*.json",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    RestoreDirectory = true
                };
                if (ofdMenu.ShowDialog().Equals(DialogResult.Cancel))
                {
                    return;
                }
                // Malformed JSON throws and ends in the catch. Empty text or a literal null yields
                // null, which is handled next.
                _autoDishesImport = JsonConvert.DeserializeObject<List<Menu.SKAutoAddingDish>>(File.ReadAllText(ofdMenu.FileName));
                if (_autoDishesImport == null)
                {
                    System.Windows.MessageBox.Show("Не удалось загрузить файл. Пожалуйста, проверьте его корректность и попробуйте снова.");
                    return;
                }
                // Must run before the assignment, because it removes invalid entries from
                // _autoDishesImport, the same list assigned next.
                IsValidAutoDish(_autoDishesImport);
                GeneralSettings.AutoAddingDishes = _autoDishesImport;
                SaveSettings();
                _autoAddingDishes = ViewAutoAddingDish.Convert(_autoDishesImport); 
                addingDishesLDataGrid.ItemsSource = null;
                // Keeps the current order-type filter, so only imported rows of that type appear.
                addingDishesLDataGrid.ItemsSource = FilterAutoAddingDishesByOrderType(IsInsideOrderType);
                System.Windows.MessageBox.Show(Properties.Resources.ImportAutoDishesMessage);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show($@"ButtonImportAutoAddingDish " + Properties.Resources.ErrorSavingSettings + "\n" + JsonConvert.SerializeObject(exception));
            }
        }
        
        /// <summary>
        /// Null asks the form for a new unit. The grid is rebound however the dialog closes;
        /// clearing ItemsSource first makes WPF re-read the same list object.
        /// </summary>
        private void AddButtonMU_Click(object sender, RoutedEventArgs e)
        {
            var uiMu = new MeasuringUnitsFiscalTagsInfoForm(null);
            uiMu.ShowDialog();
            measuringUnitsDataGrid.ItemsSource = null;
            measuringUnitsDataGrid.ItemsSource = GeneralSettings.MeasuringUnitsFiscalTags.Entities;
        }

        /// <summary>
        /// The selected row is matched back to the settings entry by UnitName, so with duplicate
        /// names the first one is edited.
        /// </summary>
        private void ChangeButtonMU_Click(object sender, RoutedEventArgs e)
        {
            if (measuringUnitsDataGrid.SelectedItem != null)
            {
                var measuringUnit = GeneralSettings.MeasuringUnitsFiscalTags.Entities.First(
                    x => x.UnitName == ((MeasuringUnitFiscalTagDTO)(measuringUnitsDataGrid.SelectedItem)).UnitName);

                // Preset units are refused before the form opens, so they cannot be changed
                // through the form.
                if (measuringUnit.CheckIsDefault())
                {
                    System.Windows.MessageBox.Show("Невозможно изменить преднастроенные единицы измерения.");
                    return;
                }

                var uiMu = new MeasuringUnitsFiscalTagsInfoForm(measuringUnit);
                uiMu.ShowDialog();
                measuringUnitsDataGrid.ItemsSource = null;
                measuringUnitsDataGrid.ItemsSource = GeneralSettings.MeasuringUnitsFiscalTags.Entities;
            }
        }

        /// <summary>
        /// Null opens the form for a new dish. The view rows are then rebuilt from GeneralSettings,
        /// with the current order-type filter applied.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var ad = new AutoAddingDishForm(null);
            ad.ShowDialog();
            _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
            addingDishesLDataGrid.ItemsSource = null;
            addingDishesLDataGrid.ItemsSource = FilterAutoAddingDishesByOrderType(IsInsideOrderType);
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (addingDishesLDataGrid.SelectedItem != null)
            {
                // The settings entry is matched by the Id of the selected view row, which relies
                // on Ids being unique.
                var ad = new AutoAddingDishForm(GeneralSettings.AutoAddingDishes.First(x => x.Id == ((ViewAutoAddingDish)(addingDishesLDataGrid.SelectedItem)).Id));
                ad.ShowDialog();
                _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
                addingDishesLDataGrid.ItemsSource = null;
                addingDishesLDataGrid.ItemsSource = FilterAutoAddingDishesByOrderType(IsInsideOrderType);
            }
        }

        /// <summary>
        /// Rebuilds from the in-memory settings only; nothing is fetched from the server.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
            addingDishesLDataGrid.ItemsSource = null;
            addingDishesLDataGrid.ItemsSource = FilterAutoAddingDishesByOrderType(IsInsideOrderType);
        }

        /// <summary>
        /// The DataGrid's new-item placeholder row is skipped, because it is not a
        /// ViewAutoAddingDish.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if ((addingDishesLDataGrid.SelectedItem != null) &&
                (!addingDishesLDataGrid.SelectedItem.ToString().Contains(@"NewItemPlaceholder")))
            {
                try
                {
                    if (System.Windows.MessageBox.Show(Properties.Resources.ExternalHierarchyDeleteItem, Properties.Resources.Delete, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        var currentId = ((ViewAutoAddingDish)(addingDishesLDataGrid.SelectedItem)).Id;
                        GeneralSettings.AutoAddingDishes.Remove(
                            GeneralSettings.AutoAddingDishes.First(x => x.Id == currentId));
                        // Renumbers from 1 in list order, so Ids stay contiguous. For example,
                        // deleting Id 2 from 1, 2, 3 leaves 1, 2. Grid rows and the edit lookup
                        // match on these Ids.
                        for (int i = 0; i < GeneralSettings.AutoAddingDishes.Count; i++)
                        {
                            GeneralSettings.AutoAddingDishes[i].Id = i + 1;
                        }
                        // Saves at once; exceptions from either POST reach the catch below.
                        SaveSettings();
                        _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
                        addingDishesLDataGrid.ItemsSource = null;
                        addingDishesLDataGrid.ItemsSource =FilterAutoAddingDishesByOrderType(IsInsideOrderType);
                    }
                }
                catch (Exception exception)
                {
                    System.Windows.MessageBox.Show($@"{exception}");
                }
            }
        }

        /// <summary>
        /// Accepts H:MM or HH:MM with hours 0 to 23 and minutes 00 to 59. For example, "9:30"
        /// passes and "24:00" fails. Input that fails is ignored without a message.
        /// </summary>
        private void AddButton_Time_Click(object sender, RoutedEventArgs e)
        {
            var regex = new Regex(@"^([0-1]?[0-9]|2[0-3]):[0-5][0-9]$");
            if (regex.IsMatch(TimeTextBox.Text))
            {
                _autoRefreshTime.AddData(TimeTextBox.Text);
                TimeTextBox.Text = @"00:00";
            }
        }

        private void DeleteButton_Time_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so nothing is removed then.
            if (TimeGrid.SelectedIndex >= 0)
            {
                _autoRefreshTime.RemoveData(TimeGrid.SelectedIndex);
            }
        }

        private void SaveTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only this button carries time edits into GeneralSettings, and the save then posts
            // the whole settings object.
            GeneralSettings.AutoRefreshTime = new List<string>(_autoRefreshTime.Data.ToList());
            try
            {
                SaveSettings();
                System.Windows.MessageBox.Show(Properties.Resources.SettingsSaved ?? "");
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Marks an entry invalid if no product has its AddingDishId, its Amount is below 1, its
        /// Type is not a defined AutoAddingDishTypes value, or another entry shares its Id.
        /// Duplicates are all marked; for example, two entries with Id 3 are both dropped. Entries
        /// with Id 0 are not checked and are kept. Invalid entries are removed from
        /// _autoDishesImport, and their AddingDishIds are listed in one message.
        /// </summary>
        private void IsValidAutoDish(List<Menu.SKAutoAddingDish> skAutoAddingDishes)
        {
            var invalidAutoDush = new List<Menu.SKAutoAddingDish>();
            // The product list is read once and searched for each entry.
            var productsDb = EntityManager.INSTANCE.GetAll<Product>();
            foreach (var skAutoAddingDish in skAutoAddingDishes.Where(x => x.Id != 0))
            {
                var checkDish = productsDb.FirstOrDefault(x => x.Id == skAutoAddingDish.AddingDishId);
                if (checkDish == null)
                {
                    invalidAutoDush.Add(skAutoAddingDish);
                    continue;
                }

                if (skAutoAddingDish.Amount < Decimal.One || 
                    !Enum.IsDefined(typeof(Menu.AutoAddingDishTypes), skAutoAddingDish.Type) ||
                    skAutoAddingDishes.Count(i => i.Id == skAutoAddingDish.Id) > 1)
                {
                    invalidAutoDush.Add(skAutoAddingDish);
                    continue;
                }
            }
            _autoDishesImport.RemoveAll(invalidAutoDush.Contains);
            if (invalidAutoDush.Count > 0) System.Windows.MessageBox.Show("Блюда не найдены или содержат ошибки:\n" + JsonConvert.SerializeObject(invalidAutoDush.Select(i => i.AddingDishId)));
        }

        /// <summary>
        /// Загрузить настройки плагина
        /// </summary>
        /// <returns>настройки плагина</returns>
        public Menu.SKGeneralSettings LoadSettings()
        {
            // GET keyed by the registration's CompanyId. The reply is an envelope whose RawData
            // holds the settings as a JSON string, so it is decoded twice.
            string urlSettings = $"{Properties.Settings.Default.PluginStorageUrl}?org={_registration.CompanyId}&data_type=SKGeneralSettings";
            const string methodSettings = "GET";
            try
            {
                var response = (HttpWebResponse)ApiRequest(new Uri(urlSettings), methodSettings).GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    string rawData = streamReader.ReadToEnd();
                    var settingsRoot = JsonConvert.DeserializeObject<Menu.SettingsResponse>(rawData);
                    var generalSettings = JsonConvert.DeserializeObject<Menu.SKGeneralSettings>(settingsRoot.RawData);
                    
                    // Adds dishes from the separate record only when no entry already has the same
                    // Id and AddingDishId pair. For example, with settings holding {1, A} and the
                    // record holding {1, A} and {2, B}, only {2, B} is added.
                    generalSettings.AutoAddingDishes.AddRange(LoadAutoAddingDishes().Where(d => !generalSettings.AutoAddingDishes.Any(g => g.Id == d.Id && g.AddingDishId == d.AddingDishId)));

                    return generalSettings;
                }
            }
            catch (WebException exception)
            {
                System.Windows.MessageBox.Show($"Failed to get SKGeneralSettings:\n{exception.Message}");
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Failed to get SKGeneralSettings:\n" + e.Message);
            }
            // Reached on any failure, including a non-200 success status or null data inside the
            // reply. The control then runs with default settings after the message.
            return new Menu.SKGeneralSettings();
        }

        private List<Menu.SKAutoAddingDish> LoadAutoAddingDishes()
        {
            // Keyed by the department Id, unlike the general settings.
            var url = $"{Properties.Settings.Default.PluginStorageUrl}?org={_organizationId}&data_type=AutoAddingDishes";
            const string method = "GET";

            try
            {
                var response = (HttpWebResponse)ApiRequest(new Uri(url), method).GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var StreamReader = new StreamReader(response.GetResponseStream());
                    string rawData = StreamReader.ReadToEnd();
                    var jsonRoot = JsonConvert.DeserializeObject<Menu.SettingsResponse>(rawData);
                    var autoAddingDishes = JsonConvert.DeserializeObject<List<Menu.SKAutoAddingDish>>(jsonRoot.RawData);
                    return autoAddingDishes;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Failed to get auto adding dishes:\n{ex.Message}");
            }

            // On failure an empty list is returned, so the merge in LoadSettings adds nothing.
            return Enumerable.Empty<Menu.SKAutoAddingDish>().ToList();
        }

        private static void SaveAutoAddingDishes()
        {
            // Posts the list on its own, separate from the copy embedded in the full settings that
            // SaveSettings sends.
            var rawData = JsonConvert.SerializeObject(GeneralSettings.AutoAddingDishes);
            var parameters = new Dictionary<string, object>
            {
                ["org"] = _organizationId,
                ["data_type"] = "AutoAddingDishes",
                ["raw_data"] = rawData
            };

            try
            {
                using var response = (HttpWebResponse)ApiRequest(new Uri(Properties.Settings.Default.PluginStorageUrl), "POST", parameters).GetResponse();
                // Only 201 Created counts as saved; any other success status becomes an
                // HttpRequestException that reaches the caller.
                if (response.StatusCode != HttpStatusCode.Created)
                {
                    throw new HttpRequestException($"Failed to save auto adding dishes, status code {response.StatusCode}");
                }
            }
            catch (WebException exception)
            {
                // Same rule as in SaveSettings: HTTP errors surface as exceptions carrying the
                // body text, and transport failures are rethrown as they are.
                if (exception.Response != null) throw new Exception(new StreamReader(exception.Response.GetResponseStream()).ReadToEnd());
                throw;
            }
        }

        /// <summary>
        /// Сохранить настройки на сервер (плагин стораге)
        /// </summary>
        /// <returns>успешная отправка или нет</returns>
        public static bool SaveSettings()
        {
            // Serializes the whole object, auto-adding dishes included, so the dish list is sent
            // both here and by SaveAutoAddingDishes.
            var rawData = JsonConvert.SerializeObject(GeneralSettings);
            string urlSettings = Properties.Settings.Default.PluginStorageUrl;
            var methodSettings = "POST";
            var parametersSettings = new Dictionary<string, object>
            {
                ["org"] = _registration.CompanyId,
                ["data_type"] = "SKGeneralSettings",
                ["raw_data"] = rawData
            };
            try
            {
                // HttpWebRequest throws WebException for error statuses, which the catch below
                // handles.
                using var response = (HttpWebResponse)ApiRequest(new Uri(urlSettings), methodSettings, parametersSettings).GetResponse();
                // Runs before the status check, so the dish list is posted even when the settings
                // POST answered with a success code other than 201. Its exceptions propagate to
                // the caller.
                SaveAutoAddingDishes();

                if (response.StatusCode == HttpStatusCode.Created)
                {
                    return true;
                }
            }
            catch (WebException exception)
            {
                // An HTTP error reply is rethrown with the server's body text. A WebException with
                // no response, such as a connection failure, is rethrown as it is, so the caller
                // shows the error instead of reporting the settings as saved.
                if (exception.Response != null) throw new Exception(new StreamReader(exception.Response.GetResponseStream()).ReadToEnd());
                throw;
            }

            // Returned for a success status other than 201. The save handlers do not read this
            // value.
            return false;
        }

        /// <summary>
        /// Загрузка параметров для регистрации
        /// </summary>
        private Menu.SKRegistration LoadRegistrationSettings()
        {
            try
            {
                var pluginSettings = EntityManager.INSTANCE.GetAll<PluginSettings>();

                var settings = PluginSettingsService.Deserialize(
                    pluginSettings.FirstOrDefault(s =>
                        s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted)
                        .RawValue);
                var settingsTextBox = (Resto.Common.Plugins.TextBox)settings.FirstOrDefault(c => c.Key.Contains("SKRegistration"));

                return JsonConvert.DeserializeObject<Menu.SKRegistration>(settingsTextBox.Value);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + exception.Message);
                throw new Exception(exception.StackTrace);
            }
        }

        /// <summary>
        /// Builds the request and writes the body at once. Parameters serialize to the string
        /// "null" only when none are given, so GET calls send no body; HttpWebRequest refuses a
        /// request stream for GET.
        /// </summary>
        private static HttpWebRequest ApiRequest(Uri uriWithQuery, string method, object parameters = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(uriWithQuery);
            req.Method = method;
            req.ContentType = "application/json";
            // A dictionary becomes one JSON object, and raw_data inside it is itself a JSON
            // string.
            var parameterPost = JsonConvert.SerializeObject(parameters);
            if (parameterPost != "null")
            {
                var postBytes = Encoding.UTF8.GetBytes(parameterPost);
                using (var requestStream = req.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                }
            }
            return req;
        }

        /// <summary>
        /// Maps property names to localized headers. Names not listed keep the property name as
        /// their header. UnitName and Tag are names of the measuring-unit rows' properties.
        /// </summary>
        private void AddingDishesLDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            switch (e.PropertyName)
            {
                case @"Id":
                    e.Column.Header = @"№";
                    break;
                case @"AddingDishName":
                    e.Column.Header = Properties.Resources.DishToAdd;
                    break;
                case @"AddingSizeName":
                    e.Column.Header = Properties.Resources.Size;
                    break;
                case @"Amount":
                    e.Column.Header = Properties.Resources.Amount;
                    break;
                case @"Type":
                    e.Column.Header = Properties.Resources.Type;
                    break;
                case @"DishName":
                    e.Column.Header = Properties.Resources.Dish ?? "";
                    break;
                case @"ScaleName":
                    e.Column.Header = Properties.Resources.Scale ?? "";
                    break;
                case @"ForEveryDish":
                    e.Column.Header = Properties.Resources.ForEveryDish;
                    break;
                case @"UnitName":
                    e.Column.Header = @"Единица измерения";
                    break;
                case @"Tag":
                    e.Column.Header = @"Тег";
                    break;
            }
        }

        /// <summary>
        /// Checked and Unchecked share this logic. True enables the combo; false or null disables
        /// it and selects index 0, the empty no-promo entry.
        /// </summary>
        private void AddPromoDishCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (addPromoDishCheckBox.IsChecked.HasValue)
            {
                if (addPromoDishCheckBox.IsChecked.Value)
                {
                    promoDishComboBox.IsEnabled = true;
                    return;
                }
            }
            promoDishComboBox.IsEnabled = false;
            promoDishComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Same logic as the Checked handler, so either event leaves the combo in step with the
        /// box.
        /// </summary>
        private void AddPromoDishCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (addPromoDishCheckBox.IsChecked.HasValue)
            {
                if (addPromoDishCheckBox.IsChecked.Value)
                {
                    promoDishComboBox.IsEnabled = true;
                    return;
                }
            }
            promoDishComboBox.IsEnabled = false;
            promoDishComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Decides PromoDishId and then saves in every case. It is null unless the box is checked
        /// and a real product is selected. Choosing the empty entry also clears the box and
        /// disables the combo.
        /// </summary>
        private void SavePromoButton_Click(object sender, RoutedEventArgs e)
        {
            if (addPromoDishCheckBox.IsChecked.HasValue)
            {
                if (addPromoDishCheckBox.IsChecked.Value && promoDishComboBox.SelectedValue != null)
                {
                    try
                    {
                        var id = promoDishComboBox.SelectedValue.ToString();
                        var emptyGuid = Guid.Empty;
                        // Guid.Empty marks the no-promo entry at index 0 of the combo.
                        if (id == emptyGuid.ToString())
                        {
                            GeneralSettings.PromoDishId = null;
                            promoDishComboBox.IsEnabled = false;
                            addPromoDishCheckBox.IsChecked = false;
                        }
                        else
                        {
                            GeneralSettings.PromoDishId = Guid.Parse(promoDishComboBox.SelectedValue.ToString());
                        }
                    }
                    catch (Exception exception)
                    {
                        // A value that does not parse clears the promo dish, and the save below
                        // still runs.
                        System.Windows.MessageBox.Show($"{promoDishComboBox.SelectedValue}\n{exception}");
                        GeneralSettings.PromoDishId = null;
                    }
                }
                else
                {
                    GeneralSettings.PromoDishId = null;
                }
            }
            else
            {
                GeneralSettings.PromoDishId = null;
            }

            try
            {
                SaveSettings();
                System.Windows.MessageBox.Show(Properties.Resources.SettingsSaved ?? "");
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void GeneralSettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged is a routed event that bubbles up from inner combo boxes and
                // grids, so only events raised by a TabControl are handled.
                if (e.Source is TabControl)
                {
                    var tabControl = e.AddedItems[0] as TabItem;
                    if (tabControl != null && tabControl.Name == @"promo")
                    {
                        // Загрузка в ComboBox из базы нужные Product
                        var products = EntityManager.INSTANCE.GetAll<Product>().ToList().Where(x => !x.Deleted && x.MainUnit.SystemName != @"kg").ToList();
                        products.Sort(x => x.NameLocal.Trim());
                        int index = 0;
                        
                        // Rebuilt on each visit to the promo tab, with the no-promo entry first.
                        _promoProductsForComboBox = new Dictionary<string, Guid>
                        {
                            { string.Empty, Guid.Empty}
                        };

                        promoDishComboBox.IsEnabled = true;
                        // Setting the box raises its Checked handler, which enables the combo.
                        addPromoDishCheckBox.IsChecked = true;
                        int i = 0;
                        foreach (var product in products)
                        {
                            try
                            {
                                var name = $"{product.NameLocal.Trim()} ({product.Type}). {Properties.Resources.Num} {product.Num}";
                                // Two products with the same display text make Add throw. The
                                // exception is shown for that product, and the loop goes on.
                                _promoProductsForComboBox.Add(name, product.Id);
                                if ((GeneralSettings.PromoDishId != null) &&
                                    (GeneralSettings.PromoDishId == product.Id))
                                {
                                    // i counts products, while the combo has the empty entry at
                                    // index 0. A match at i = 0 is stored as -1, so that 0 can
                                    // mean no match.
                                    index = i == 0 ? -1 : i;
                                }
                            }
                            catch (Exception exception)
                            {
                                System.Windows.MessageBox.Show($"{exception}");
                            }
                            i++;
                        }
                        promoDishComboBox.ItemsSource = _promoProductsForComboBox;
                        promoDishComboBox.DisplayMemberPath = @"Key";
                        promoDishComboBox.SelectedValuePath = @"Value";
                        // Shifts by one for the empty entry. For example, a match at i = 2 selects
                        // combo index 3, and -1 selects index 1.
                        if (index > 0)
                        {
                            promoDishComboBox.SelectedIndex = index + 1;
                        }
                        else if (index == -1)
                        {
                            promoDishComboBox.SelectedIndex = 1;
                        }
                        // With no match the promo dish is cleared in memory only, and the change
                        // is saved on the next save.
                        if (index == 0)
                        {
                            GeneralSettings.PromoDishId = null;
                            promoDishComboBox.IsEnabled = false;
                            addPromoDishCheckBox.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show($"{exception}");
            }
        }

        private void SaveOrderCreateSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var marketingSourceComboBoxSelectedItem = MarketingSourceComboBox.SelectedItem as MarketingSource;
                // When nothing is selected, Guid.Empty is stored. This happens before the
                // origin-name check, so it stays in memory even when that check stops the save.
                GeneralSettings.MarketingSourceId = marketingSourceComboBoxSelectedItem?.Id ?? Guid.Empty;
                if (String.IsNullOrEmpty(OriginNameTextBox.Text))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.ErrorSavingSettings + "\n" + Properties.Resources.ErrorEmpyOriginName);
                    return;
                }

                GeneralSettings.OrderOriginName = OriginNameTextBox.Text;
                GeneralSettings.CreateDeliveryOrderAfterPayment = CreateOrderAfterPaymentCheckBox.IsChecked.Value;
                SaveSettings();
                System.Windows.MessageBox.Show(Properties.Resources.SettingsSaved ?? "");
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Both checkbox handlers write to GeneralSettings at once; the value is posted by any
        /// later save.
        /// </summary>
        private void CreateOrderAfterPaymentCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            GeneralSettings.CreateDeliveryOrderAfterPayment = true;
        }

        private void CreateOrderAfterPaymentCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            GeneralSettings.CreateDeliveryOrderAfterPayment = false;
        }

        /// <summary>
        /// Fills the order-creation tab from GeneralSettings. A placeholder source with Guid.Empty
        /// is put at index 0 so that "not specified" can be chosen.
        /// </summary>
        private void OrderCreateSettingsTabControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(GeneralSettings.OrderOriginName))
            {
                OriginNameTextBox.Text = GeneralSettings.OrderOriginName;
            }

            CreateOrderAfterPaymentCheckBox.IsChecked = GeneralSettings.CreateDeliveryOrderAfterPayment;

            var markettingSources = EntityManager.INSTANCE.GetAll<MarketingSource>().ToList();
            markettingSources.Insert(0, new MarketingSource()
            {
                Id = Guid.Empty,
                Name = Properties.Resources.MarketingSourceNotSpecified
            });

            MarketingSourceComboBox.ItemsSource = markettingSources;
            if (GeneralSettings.MarketingSourceId.HasValue && !GeneralSettings.MarketingSourceId.Equals(Guid.Empty))
            {
                // FindIndex gives -1 when the stored source no longer exists, which leaves the
                // combo with no selection, and a save then stores Guid.Empty.
                MarketingSourceComboBox.SelectedIndex = markettingSources.FindIndex(m => m.Id.Equals(GeneralSettings.MarketingSourceId));
            }
            else
            {
                // no set value, index 0 will show "не выбран"
                MarketingSourceComboBox.SelectedIndex = 0;
            }
        }

        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the Cat and Card pages can be chosen.
            PageSelectionComboBox.ItemsSource = new List<Menu.Page>
            {
                Menu.Page.Cat,
                Menu.Page.Card
            };

            // With no stored texts, empty entries are created for both pages and nothing is
            // selected. Otherwise, reselecting _currentPage raises the selection handler, which
            // loads that page's texts into the boxes.
            if (GeneralSettings.PagesText == null)
            {
                GeneralSettings.PagesText = new Dictionary<Menu.Page, Menu.PageText>
                {
                    {Menu.Page.Cat, new Menu.PageText()},
                    {Menu.Page.Card, new Menu.PageText()}
                };
            }
            else
            {
                PageSelectionComboBox.SelectedValue = _currentPage;
            }
        }

        private void MainTextTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The preview shows the text without tags, while the raw text with markup is stored.
            MainTextPreviewTextBox.Text = StripHtmlTags(MainTextTextBox.Text);
            // The guard skips the store when the current page has no entry yet.
            if (GeneralSettings.PagesText.TryGetValue(_currentPage, out _))
            {
                GeneralSettings.PagesText[_currentPage].Primary = MainTextTextBox.Text;
            }
        }

        private void AdditionalTextTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            AdditionalTextPreviewTextBox.Text = StripHtmlTags(AdditionalTextTextBox.Text);
            if (GeneralSettings.PagesText.TryGetValue(_currentPage, out _))
            {
                GeneralSettings.PagesText[_currentPage].Secondary = AdditionalTextTextBox.Text;
            }
        }

        /// <summary>
        /// The non-greedy match removes each tag separately; for example, "&lt;b&gt;Hi&lt;/b&gt;
        /// there" becomes "Hi there". A tag broken across lines is kept, because . does not match a
        /// newline.
        /// </summary>
        private static string StripHtmlTags(string html)
        {
            return Regex.Replace(html, "<.*?>", string.Empty);
        }

        private void PageSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var selected = (Menu.Page)(sender as ComboBox).SelectedItem;

                // Set before the text boxes are filled, so their TextChanged handlers write into
                // the newly selected page and not the previous one.
                _currentPage = selected;
                // The indexer throws when the page has no entry, and the catch shows the
                // exception.
                var text = GeneralSettings.PagesText[selected];
                MainTextTextBox.Text = text.Primary;
                AdditionalTextTextBox.Text = text.Secondary;
                if (GeneralSettings.PagesText.TryGetValue(selected, out _))
                {
                    GeneralSettings.PagesText[selected].Primary = MainTextTextBox.Text;
                    GeneralSettings.PagesText[selected].Secondary = AdditionalTextTextBox.Text;
                }
                else
                {
                    GeneralSettings.PagesText.Add(selected, new Menu.PageText
                    {
                        Primary = MainTextTextBox.Text,
                        Secondary = AdditionalTextTextBox.Text
                    });
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show($"{exception}");
            }
        }

        private void SaveOtherSettinsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Posts the page texts that the text boxes already wrote into GeneralSettings,
                // together with everything else in memory.
                SaveSettings();
                System.Windows.MessageBox.Show(Properties.Resources.SettingsSaved ?? "");
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void OutsideOrderTypeButton_OnChecked(object sender, RoutedEventArgs e)
        {
            IsInsideOrderType = false;
            // The grid can still be null if this fires while InitializeComponent builds the XAML.
            if (addingDishesLDataGrid != null)
            {
                addingDishesLDataGrid.ItemsSource = null;
                addingDishesLDataGrid.ItemsSource = FilterAutoAddingDishesByOrderType(false);
            }
        }

        /// <summary>
        /// Switches the grid to inside-order rows.
        /// </summary>
        private void OutsideOrderTypeButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            IsInsideOrderType = true;  
            addingDishesLDataGrid.ItemsSource = null;
            addingDishesLDataGrid.ItemsSource = FilterAutoAddingDishesByOrderType(true);
        }
        
        /// <summary>
        /// Keeps each view row whose Id matches a settings entry with the requested Inside flag.
        /// For example, entries {Id 1, inside} and {Id 2, outside} with inside = false keep only
        /// row 2. With duplicate Ids, a row is kept if any entry with that Id matches.
        /// </summary>
        private List<ViewAutoAddingDish> FilterAutoAddingDishesByOrderType (bool inside)
        {
            return _autoAddingDishes.Where(d => 
                GeneralSettings.AutoAddingDishes.Any(autoAddingDish => 
                    autoAddingDish.Id.Equals(d.Id) && autoAddingDish.Inside.Equals(inside)))
                .ToList();
        }
    }
}
