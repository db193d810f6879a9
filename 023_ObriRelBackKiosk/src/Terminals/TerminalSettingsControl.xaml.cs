using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Get.KioskData.Menu;
using log4net;
using Newtonsoft.Json;
using Resto.BackApi.Core;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Common;
using Resto.Framework.Data;
using Resto.UI.Common;
using System.Windows.Markup;
using TextBox = Resto.Common.Plugins.TextBox;

namespace ObriRel.Back.Kiosk.Terminals {
	public class TerminalSettingsControl : UserControl, IComponentConnector
	{
	    private static Dictionary<Guid, List<ColorPaletteModel>> ColorPalettesByTerminalIds;
		private List<PointOfSale> _salePoints;
		private BindingList<SSTConfig> configs = new BindingList<SSTConfig>();
		private SSTConfig _currConfig;
		private readonly TerminalModel terminalModel = new TerminalModel();
		private readonly ILog _logger;

		public TerminalSettingsControl()
		{
			_logger = LogAccessor.GetLogger<TerminalSettingsControl>();
			_logger.Info("TerminalSettingsControl");
			ColorPalettesByTerminalIds = new Dictionary<Guid, List<ColorPaletteModel>>();
			ObriRel.Back.Kiosk.Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			InitializeComponent();
			terminalSelectionBox.Text = "Select the terminal";

            var allGroups = Resto.Framework.Data.EntityManager.INSTANCE
                .GetAllNotDeleted<Group>()
                .ToList();
            terminalModel.Groups = new BindingList<Group>();
			terminalModel.Tables = new BindingList<Table>();
			terminalModel.TakeawayTables = new BindingList<Table>();
			terminalModel.TakeawayOrderTypes = new BindingList<OrderType>();
            terminalModel.OrderTypes = new BindingList<OrderType>();

			if (allGroups.Any()) {
				var groups = from g in allGroups where !g.Deleted select g;
				terminalModel.Groups.AddRange(groups);
			}

		    _salePoints = EntityManager.INSTANCE.GetAllNotDeleted<PointOfSale>().ToList();
			
			configs.AddRange(LoadSettings());
			
			RefreshTerminalList();
			terminalSelectionBox.SelectionChanged += TerminalSelected;
			Unloaded += FormClosing;
			DataContext = terminalModel;
		}

		public void ColorPaletteCell_Click(object sender, SelectionChangedEventArgs args) {
			if (colorPaletteDataGrid.SelectedItem == null) return;
		    var val = (KeyValuePair<string, SolidColorBrush>) colorPaletteDataGrid.SelectedItem;
		    if (!(this.DataContext is TerminalModel viewModel)) return;
		    var colorDialog = new ColorPickerDialog(val.Value.Color) {
		        Owner = Window.GetWindow(this)
		    };
		    var result = colorDialog.ShowDialog();
		    if (!result.GetValueOrDefault()) return;
		    if (!colorDialog.SelectedColor.HasValue) return;
		    var brush = new SolidColorBrush(colorDialog.SelectedColor.Value);
		    var tmpPalette = viewModel.ColorPalette;
		    tmpPalette[val.Key] = brush;
		    viewModel.ColorPalette = tmpPalette;
		    viewModel.UpdateColorPalette();
		}

		public List<SSTConfig> LoadSettings()
        {
            try
            {
                var pluginSettingsRecords = EntityManager.INSTANCE.GetAll<PluginSettings>();
                var pluginSettings = pluginSettingsRecords.Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId).ToList();

                //delete additional setting records
                if (pluginSettingsRecords.Count > 1)
                {
                    foreach (var rec in pluginSettings.Skip(1))
                    {
                        rec.Deleted = true;
                        var call = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>
                            {new ByValue<PluginSettings>(rec)});
                        new AsyncCallHelper<object>().Call(call);
                    }
                    var validRecord = pluginSettingsRecords.Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId).FirstOrDefault();
                    validRecord.Deleted = false;
                    var callRec = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>
                        {new ByValue<PluginSettings>(validRecord)});
                    new AsyncCallHelper<object>().Call(callRec);
                }

                var allConfigs = PluginSettingsService.Deserialize(pluginSettings
                                                        .Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted)
                                                        .FirstOrDefault().RawValue)
                    .Where(c => c.Key.Contains("SSTConfig"))
                    .ToList();

                List<SSTConfig> configs = new List<SSTConfig>();

                foreach (var terminalSetting in allConfigs)
                {
                    var configIds = JsonConvert.DeserializeObject<List<Guid>>(((TextBox)terminalSetting).Value);

                    foreach (var g in configIds)
                    {
                        var config = LoadConfigs(pluginSettingsRecords, g);
                        configs.AddRange(config);
                    }       
                }

                return configs;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + ex.Message);
                return new List<SSTConfig>();
            }
		}

        private List<SSTConfig> LoadConfigs(ReadOnlyCollection<PluginSettings> settings, Guid configId)
        {
            List<SSTConfig> configs = new List<SSTConfig>();
            try
            {
                var pluginSettingsRecords = settings
                    .Where(s => s.PluginKey == configId)
                    .OrderByDescending(s => s.Created);

                //delete additional setting records
                if (settings.Count > 1)
                {
                    foreach (var rec in pluginSettingsRecords.Skip(1))
                    {
                        rec.Deleted = true;
                        var call = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>
                            {new ByValue<PluginSettings>(rec)});
                        new AsyncCallHelper<object>().Call(call);
                    }
                    var validRecord = settings
                        .Where(s => s.PluginKey == configId)
                        .OrderByDescending(s => s.Created)
                        .FirstOrDefault();
                    validRecord.Deleted = false;
                    var callRec = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>
                        {new ByValue<PluginSettings>(validRecord)});
                    new AsyncCallHelper<object>().Call(callRec);
                }

                var configData = PluginSettingsService.Deserialize(settings
                                            .Where(s => s.PluginKey == configId && !s.Deleted)
                                            .First().RawValue)
                                        .Where(c => c.Key.Contains("SSTConfig")).ToList();

                foreach (var s in configData)
                {
                    try
                    {
                        var loadedConfig = JsonConvert.DeserializeObject<SSTConfig>(((TextBox)s).Value);
                        ColorPalettesByTerminalIds.Add(loadedConfig.Id, loadedConfig
                            .VisualConfig
                            .ColorPalette
                            .Select(p => new ColorPaletteModel(p.Key, p.Value)).ToList());
                        configs.Add(loadedConfig);
                    }
                    catch (Exception nothing)
                    {
                        try
                        {
                            if (nothing.Message.Contains("Path 'visualConfig.layout'"))
                            {
                                var tmpResult = ((TextBox)s).Value.Split(',');
                                foreach(var str in tmpResult)
                                {
                                    if (str.Contains("layout"))
                                    {
                                        string newLayout = str.Split(':')[1].Replace("}", "");
                                        newLayout = newLayout.Replace("\"", "");
                                        var newConfig = JsonConvert.DeserializeObject<SSTConfig>(((TextBox)s).Value.Replace("\"layout\":\"" + newLayout + "\"", "\"layout\":\"Basic\""));
										newConfig.VisualConfig.ColorPalette = VisualConfig.LightPallets[LayoutType.Basic];
										ColorPalettesByTerminalIds[newConfig.Id] = newConfig.VisualConfig.ColorPalette.Select(p => new ColorPaletteModel(p.Key, p.Value)).ToList();
										configs.Add(newConfig);
                                        break;
                                    }
                                }
                            }
                            else
                            {
								MessageBox.Show(Properties.Resources.ErrorLoadingSettings + ": " + nothing.Message);
							}
                        }
                        catch (Exception ex)
                        {
							MessageBox.Show(Properties.Resources.ErrorLoadingSettings + ": " + ex.Message);
						}
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + ex.Message);
            }
            return configs;
        }

        private void RefreshTerminalList() {
			if (configs == null) return;
			terminalSelectionBox.Items.Clear();
			terminalSelectionBox.SelectedIndex = -1;
			settingsTabControl.IsEnabled = false;
			foreach (var name in configs.Select(i => i.Name).ToArray()) {
				terminalSelectionBox.Items.Add(name);
			}
		}

		private void TerminalSelected(object s, EventArgs a) {
		    if (terminalModel.HasChanges)
                if (MessageBox.Show(Properties.Resources.ExternalHierarchySaveDataBeforeClose, "",
				                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)  {
					SaveSettings();
				}

			// если конфигурация выбрана из списка, то загружаем ее
			if (terminalSelectionBox.SelectedItem != null) {

			    if (_currConfig != null)
			    {
                    _currConfig.VisualConfig.ColorPalette = ColorPalettesByTerminalIds[_currConfig.Id]
                        .ToDictionary(k =>k.LayoutOption, v => v.Color);
                }

				_currConfig = configs[terminalSelectionBox.SelectedIndex];
                terminalModel.SetCurrentConfig(_currConfig);
				settingsTabControl.IsEnabled = true;
			}
		}

		private PluginSettings CreateSettingsRecord(Guid settingId)
		{
			var settings = new List<Setting>();
            string settingsString = PluginSettingsService.Serialize(settings);
			var result = new PluginSettings(Guid.NewGuid(), settingId, "SSTConfigs", settingsString);
			var call = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>
				{new ByValue<PluginSettings>(result)});
			new AsyncCallHelper<object>().Call(call);
			result = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(s => s.PluginKey == settingId);
            return result;
		}

		private void DeleteSettings()
		{
			try
			{
				if (_currConfig == null)
				{
					System.Windows.MessageBox.Show(Properties.Resources.ErrorDeletingSettings ?? "");
					return;
				}
				var configsstr = JsonConvert.SerializeObject(configs.Where(c=>c.Id!=_currConfig.Id).Select(c => c.Id).ToList());
				var configSetting = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(c => c.PluginKey == ConfigurationPlugin.AssemblyId);
				var config = PluginSettingsService.Deserialize(configSetting.RawValue);

                config.RemoveAll(s => s.Key.Contains("SSTConfig"));
                var newSetting = new TextBox
                {
                    LabelText = "SSTConfigs",
                    Key = "SSTConfigs",
                    IsReadonly = false,
                    Value = configsstr
                };
                config.Add(newSetting);
                string configString = PluginSettingsService.Serialize(config);

                configSetting.RawValue = configString;
                var call =
				    ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(
				        new List<ByValue<PluginSettings>> {new ByValue<PluginSettings>(configSetting)});
				new AsyncCallHelper<object>().Call(call);

			    DeleteConfig();
			    System.Windows.MessageBox.Show(Properties.Resources.ConfigDeleted ?? "");
			}
			catch (Exception e)
			{
                System.Windows.MessageBox.Show(Properties.Resources.ErrorDeletingSettings + ": " + e.Message);
            }
		}

		private void SaveSettings()
		{
			try {
				var configsstr = JsonConvert.SerializeObject(configs.Select(c => c.Id).ToList());
				var configSetting = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(c => c.PluginKey == ConfigurationPlugin.AssemblyId);
				if (configSetting == null) {
					configSetting = CreateSettingsRecord(ConfigurationPlugin.AssemblyId );
				}
                var config = PluginSettingsService.Deserialize(configSetting.RawValue);
                
                config.RemoveAll(s => s.Key.Contains("SSTConfig"));
                var newSetting = new TextBox
                {
                    LabelText = "SSTConfigs",
                    Key = "SSTConfigs",
                    IsReadonly = false,
                    Value = configsstr
                };
                config.Add(newSetting);
                string configString = PluginSettingsService.Serialize(config);

                configSetting.RawValue = configString;
                var call =
                    ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(
                        new List<ByValue<PluginSettings>> {new ByValue<PluginSettings>(configSetting)});
                new AsyncCallHelper<object>().Call(call);

                if (_currConfig != null) {
					_currConfig.LastRevision = DateTime.Now;
					var index = configs.ToList().FindIndex(c => c.Id == _currConfig.Id);
					configs.RemoveAll(c => c.Id == _currConfig.Id);
					configs.Insert(index < 0 ? configs.Count : index, _currConfig);
				}

                foreach (var config1 in configs) {
					SaveConfig(config1);
				}
				_logger.Info("SaveSettings from ip " + GetLocalIpAddress() + " dns " + Dns.GetHostName());
				System.Windows.MessageBox.Show(Properties.Resources.SettingsSaved ?? "");
				terminalModel.HasChanges = false;
			}
			catch (Exception e)
			{
                System.Windows.MessageBox.Show(Properties.Resources.ErrorSavingSettings + ": " + e.Message);
            }
        }

        private void SaveConfig(SSTConfig config)
        {
			try {
				_logger.Info($"SaveConfig: {config.Id} {config.Hostname} from ip {GetLocalIpAddress()} dns {Dns.GetHostName()}");
				ColorPalettesByTerminalIds[config.Id] = config
					.VisualConfig
					.ColorPalette
					.Select(p => new ColorPaletteModel(p.Key, p.Value)).ToList();
				var configsstr = JsonConvert.SerializeObject(config);
				var configSetting = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(c => c.PluginKey == config.Id);
				if (configSetting == null) {
					// если записи нет, то создаем ее
					configSetting = CreateSettingsRecord(config.Id);
				}

                var settings = PluginSettingsService.Deserialize(configSetting.RawValue);
                var needSave = !CheckRevisionDate(config.LastRevision, settings, config.Id);
                settings.RemoveAll(s => s.Key.Contains("SSTConfig"));
                var newSetting = new TextBox
                {
                    LabelText = "SSTConfig " + config.MAC,
                    Key = "SSTConfig " + config.MAC,
                    IsReadonly = false,
                    Value = configsstr
                };
                settings.Add(newSetting);
                string settingsString = PluginSettingsService.Serialize(settings);

                configSetting.RawValue = settingsString;

                if (needSave)
                {
				    var call =
				        ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(
				            new List<ByValue<PluginSettings>> {new ByValue<PluginSettings>(configSetting)});
                    new AsyncCallHelper<object>().Call(call);
                }
			}
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(Properties.Resources.ErrorSavingSettings + " SST " + config.MAC + ": " + e.Message);
            }
        }

        private void DeleteConfig()
        {
            try
            {
                var configSetting = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(c => c.PluginKey == _currConfig.Id);
                var setting = PluginSettingsService.Deserialize(configSetting.RawValue);
                
                setting.RemoveAll(s => s.Key.Contains("SSTConfig"));
                string settingString = PluginSettingsService.Serialize(setting);

                configSetting.RawValue = settingString;
                configSetting.Deleted = true;
                configSetting.DeletedDate = DateTime.Now;
                var call =
                    ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(
                        new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(configSetting) });
                new AsyncCallHelper<object>().Call(call);

                configs.RemoveAll(c => c.Id == _currConfig.Id);
                _currConfig = null;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(Properties.Resources.ErrorDeletingSettings + " SST " + _currConfig.MAC + ": " + e.Message);
            }
        }

        private bool CheckRevisionDate(DateTime? lastRevision, List<Setting> settings, Guid configId)
        {
            try
            {
                foreach (var s in settings)
                {
                    try
                    {
                        var c = JsonConvert.DeserializeObject<SSTConfig>(((TextBox)s).Value);
                        if (c.Id == configId)
                        {
                            var revdate = c.LastRevision;
                            return revdate.Value > lastRevision;
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return false;
        }

		private void FormClosing(object s, EventArgs a) {
			if (!terminalModel.HasChanges) return;
            if (System.Windows.MessageBox.Show(Properties.Resources.ExternalHierarchySaveDataBeforeClose, "",
				MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
				SaveSettings();
			}
		}

		private void SaveButton_Click(object s, EventArgs a)
		{
			if (!terminalModel.HasChanges) return;
			SaveSettings();
			RefreshTerminalList();
		}

		private void DeleteButton_Click(object s, EventArgs a)
		{
		    var result = System.Windows.MessageBox.Show(Properties.Resources.MessageOnDeleteConfig,
		                                          Properties.Resources.CaptionOnDeleteConfig,
		                                          MessageBoxButton.YesNo,
		                                          MessageBoxImage.Question
		                                         );
			if (result != MessageBoxResult.Yes) return;
			DeleteSettings();
			RefreshTerminalList();
		}

		private void setDarkPalette_Click(object sender, RoutedEventArgs e) {
			terminalModel.SetDarkPalette();
		}

		private void setLightPalette_Click(object sender, RoutedEventArgs e) {
			terminalModel.SetLightPalette();
		}

		private void currencySelectionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				var selectedIndex = currencySelectionBox.SelectedIndex;

                try
				{
					_currConfig.VisualConfig.CurrencyLabel = terminalModel.CurrencyLabels[selectedIndex];
				}
				catch (Exception) {
					selectedIndex = 0;
					_currConfig.VisualConfig.CurrencyLabel = terminalModel.CurrencyLabels[selectedIndex];
				}

				_currConfig.VisualConfig.CurrencyFullLabel = terminalModel.CurrencyFullLabels[selectedIndex];
				_currConfig.VisualConfig.CurrencySymbol = terminalModel.CurrencySymbols[selectedIndex];
				_currConfig.VisualConfig.KopeckLabel = terminalModel.KopeckLabels[selectedIndex];
			}
			catch (Exception exception)
            {
                System.Windows.MessageBox.Show($"Error in currencySelectionBox_SelectionChanged \n {exception}",
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void LoadColorPalette_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				var openFileDlg = new System.Windows.Forms.OpenFileDialog
				{
					Filter = @"Json files (*.json)|*.json",
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
					RestoreDirectory = true
				};

                var dialogResult = openFileDlg.ShowDialog();
				if (dialogResult.Equals(System.Windows.Forms.DialogResult.Cancel)) return;

                var fileContent = File.ReadAllText(openFileDlg.FileName);
				var colorPaletteDictionary = JsonConvert.DeserializeObject<Dictionary<string, SolidColorBrush>>(fileContent);

				terminalModel.ColorPalette = colorPaletteDictionary;
				terminalModel.UpdateColorPalette();

                System.Windows.MessageBox.Show(Properties.Resources.TerminalsColorPaletteLoadMessage);

			}
			catch (Exception exception)
            {
                System.Windows.MessageBox.Show(
                    $"LoadColorPalette_OnClick {Properties.Resources.ErrorSavingSettings}\n{JsonConvert.SerializeObject(exception)}");
			}
			
		}

		private void SaveColorPalette_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!terminalModel.ColorPalette.Any())
				{
					System.Windows.MessageBox.Show("Can't save empty color palette");
					return;
				}

                var jsonConfig = JsonConvert.SerializeObject(terminalModel.ColorPalette);
				var saveFileDlg = new System.Windows.Forms.SaveFileDialog
				{
					Filter = @"Json files (*.json)|*.json",
					FileName = $"ColorPaletteConfig_{_currConfig.Name}_{_currConfig.Hostname}_{DateTime.Now:yyyy-MM-dd-HH-mm}",
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
					RestoreDirectory = true
				};

                var dialogResult = saveFileDlg.ShowDialog();
				if (dialogResult.Equals(System.Windows.Forms.DialogResult.Cancel)) return;

                File.WriteAllText(saveFileDlg.FileName, jsonConfig);
                System.Windows.MessageBox.Show(Properties.Resources.TerminalsColorPaletteSaveMessage);
			}
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(
                    $"SaveColorPalette_OnClick {Properties.Resources.ErrorSavingSettings}\n{JsonConvert.SerializeObject(exception)}");
            }

        }

        private static string GetLocalIpAddress()
        {
            try
            {
                return Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? "127.0.0.1";
			}
			catch (Exception)
			{
				return "127.0.0.1";
			}	
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
			if (_contentLoaded) {
				return;
			}
			_contentLoaded = true;
			var resourceLocater =
				new Uri(
				        "/ObriRel.Back.Kiosk;component/terminals/terminalsettingscontrol.xaml",
				        UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId) {
				case 1:
					terminalSelectionBox = (System.Windows.Controls.ComboBox)target;
					return;
				case 2:
					settingsTabControl = (System.Windows.Controls.TabControl)target;
					return;
				case 3:
					generalSettingsTab = (System.Windows.Controls.TabItem)target;
					return;
				case 4:
					globalSettingsGroupBox = (System.Windows.Controls.GroupBox)target;
					return;
				case 5:
					titleLabel = (System.Windows.Controls.Label)target;
					return;
				case 6:
					titleTextBox = (System.Windows.Controls.TextBox)target;
					return;
				case 7:
					extCodeLabel = (System.Windows.Controls.Label)target;
					return;
				case 8:
					extCodeTextBox = (System.Windows.Controls.TextBox)target;
					return;
				case 9:
					restaurantGroupSelectionLabel = (System.Windows.Controls.Label)target;
					return;
				case 10:
					restaurantGroupSelectionBox = (System.Windows.Controls.ComboBox)target;
					return;
				case 11:
					defaultTableSelectionLabel = (System.Windows.Controls.Label)target;
					return;
				case 12:
					defaultTableSelectionBox = (System.Windows.Controls.ComboBox)target;
					return;
				case 13:
					orderTypeSelectionLabel = (System.Windows.Controls.Label)target;
					return;
				case 14:
					orderTypeSelectionBox = (System.Windows.Controls.ComboBox)target;
					return;
                case 15:
                    takeawayTableSelectionLabel = (System.Windows.Controls.Label)target;
                    return;
                case 16:
                    takeawayTableSelectionBox = (System.Windows.Controls.ComboBox)target;
                    return;
                case 17:
					takeawayOrderTypeSelectionLabel = (System.Windows.Controls.Label)target;
					return;
				case 18:
					takeawayOrderTypeSelectionBox = (System.Windows.Controls.ComboBox)target;
                    return;
                case 19:
                    macAddrLabel = (System.Windows.Controls.Label)target;
                    return;
                case 20:
                    macAddrValueLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 21:
                    hostnameLabel = (System.Windows.Controls.Label)target;
                    return;
                case 22:
                    hostnameValueLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 23:
                    latestRevisionLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 24:
					visualConfigGroupBox = (System.Windows.Controls.GroupBox)target;
					return;
				case 25:
					currencyLabel = (System.Windows.Controls.Label)target;
					return;
				case 26:
					currencySelectionBox = (System.Windows.Controls.ComboBox)target;
					currencySelectionBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.currencySelectionBox_SelectionChanged);
					return;
				case 27:
					rotationSelectionLabel = (System.Windows.Controls.Label)target;
					return;
				case 28:
					rotationSelectionBox = (System.Windows.Controls.ComboBox)target;
					return;
				case 29:
					colorPaletteDataGrid = (System.Windows.Controls.DataGrid)target;
					colorPaletteDataGrid.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ColorPaletteCell_Click);
					return;
				case 30:
					layoutSelectionLabel = (System.Windows.Controls.Label)target;
					return;
				case 31:
					setDarkPalette = (System.Windows.Controls.Button)target;
					setDarkPalette.Click += new System.Windows.RoutedEventHandler(this.setDarkPalette_Click);
					return;
				case 32:
					setLightPalette = (System.Windows.Controls.Button)target;
					setLightPalette.Click += new System.Windows.RoutedEventHandler(this.setLightPalette_Click);
					return;
				case 33:
					SaveColorPalette = (System.Windows.Controls.Button)target;
					SaveColorPalette.Click += new System.Windows.RoutedEventHandler(this.SaveColorPalette_OnClick);
					return;
				case 34:
					LoadColorPalette = (System.Windows.Controls.Button)target;
					LoadColorPalette.Click += new System.Windows.RoutedEventHandler(this.LoadColorPalette_OnClick);
					return;
				case 35:
					saveSettingsButton = (System.Windows.Controls.Button)target;
					saveSettingsButton.Click += new System.Windows.RoutedEventHandler(this.SaveButton_Click);
					return;
				case 36:
					deleteSettingsButton = (System.Windows.Controls.Button)target;
					deleteSettingsButton.Click += new System.Windows.RoutedEventHandler(this.DeleteButton_Click);
					return;
			}
			_contentLoaded = true;
		}

		internal System.Windows.Controls.ComboBox terminalSelectionBox;
		internal System.Windows.Controls.TabControl settingsTabControl;
		internal System.Windows.Controls.TabItem generalSettingsTab;
		internal System.Windows.Controls.GroupBox globalSettingsGroupBox;
		internal System.Windows.Controls.Label titleLabel;
		internal System.Windows.Controls.TextBox titleTextBox;
		internal System.Windows.Controls.Label extCodeLabel;
		internal System.Windows.Controls.TextBox extCodeTextBox;
		internal System.Windows.Controls.Label restaurantGroupSelectionLabel;
		internal System.Windows.Controls.ComboBox restaurantGroupSelectionBox;
		internal System.Windows.Controls.Label defaultTableSelectionLabel;
		internal System.Windows.Controls.ComboBox defaultTableSelectionBox;
		internal System.Windows.Controls.Label orderTypeSelectionLabel;
		internal System.Windows.Controls.ComboBox orderTypeSelectionBox;
        internal System.Windows.Controls.Label takeawayTableSelectionLabel;
        internal System.Windows.Controls.ComboBox takeawayTableSelectionBox;
        internal System.Windows.Controls.Label takeawayOrderTypeSelectionLabel;
		internal System.Windows.Controls.ComboBox takeawayOrderTypeSelectionBox;
		internal System.Windows.Controls.Label macAddrLabel;
        internal System.Windows.Controls.TextBlock macAddrValueLabel;
        internal System.Windows.Controls.Label hostnameLabel;
        internal System.Windows.Controls.TextBlock hostnameValueLabel;
        internal System.Windows.Controls.TextBlock latestRevisionLabel;
        internal System.Windows.Controls.GroupBox visualConfigGroupBox;
		internal System.Windows.Controls.Label currencyLabel;
		internal System.Windows.Controls.ComboBox currencySelectionBox;
		internal System.Windows.Controls.Label rotationSelectionLabel;
		internal System.Windows.Controls.ComboBox rotationSelectionBox;
		internal System.Windows.Controls.DataGrid colorPaletteDataGrid;
		internal System.Windows.Controls.Label layoutSelectionLabel;
		internal System.Windows.Controls.Button setDarkPalette;
		internal System.Windows.Controls.Button setLightPalette;
		internal System.Windows.Controls.Button SaveColorPalette;
		internal System.Windows.Controls.Button LoadColorPalette;
		internal System.Windows.Controls.Button saveSettingsButton;
		internal System.Windows.Controls.Button deleteSettingsButton;
		private bool _contentLoaded;
	}
}
