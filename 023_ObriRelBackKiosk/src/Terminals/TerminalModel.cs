using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Get.KioskData.Menu;
using Resto.Data;
using Resto.Framework.Common;
using Resto.Framework.Data;

namespace ObriRel.Back.Kiosk.Terminals
{
    /// <summary>
    /// The terminals tab's view model: the lists to choose from and the fields of the chosen terminal's
    /// configuration; every edit is written into that configuration and marks the model changed.
    /// </summary>
    public class TerminalModel : INotifyPropertyChanged
    {
        private SSTConfig _config;
        private Group _group;

        public event PropertyChangedEventHandler PropertyChanged;

        public BindingList<Group> Groups { get; set; }
        public BindingList<Table> Tables { get; set; }
        public BindingList<Table> TakeawayTables { get; set; }
        public BindingList<OrderType> OrderTypes { get; set; }
        public BindingList<OrderType> TakeawayOrderTypes { get; set; }

        public string[] CurrencyLabels { get; } = { "руб.", "тг.", "$", "€" };
        public string[] CurrencyFullLabels { get; } = { "рублей", "тенге", "dollars", "euros" };
        public string[] CurrencySymbols { get; } = { "₽", "₸", "$", "€" };
        public string[] KopeckLabels { get; } = { "коп.", "тиын", "cents", "cents" };
        public int[] Rotations { get; } = { 0, 90, 180, 270 };

        public bool HasChanges { get; set; }

        public Dictionary<string, SolidColorBrush> ColorPalette { get; set; } = new Dictionary<string, SolidColorBrush>();

        public void SetCurrentConfig(SSTConfig config)
        {
            _config = config;
            var tables = EntityManager.INSTANCE.GetAllNotDeleted<Table>();
            var table = tables.FirstOrDefault(t => t.Id == config.DefaultTableId) ?? tables.FirstOrDefault(t => t.Id == config.TakeawayTableId);
            _group = Groups.FirstOrDefault(g => g.Id == table?.SectionId) ?? Groups.FirstOrDefault();
            FillTables();
            OrderTypes.Clear();
            TakeawayOrderTypes.Clear();
            OrderTypes.AddRange(EntityManager.INSTANCE.GetAllNotDeleted<OrderType>());
            TakeawayOrderTypes.AddRange(EntityManager.INSTANCE.GetAllNotDeleted<OrderType>());
            ColorPalette = (config.VisualConfig.ColorPalette ?? new Dictionary<string, string>())
                .ToDictionary(p => p.Key, p => new SolidColorBrush((Color)ColorConverter.ConvertFromString(p.Value)));
            HasChanges = false;
            OnPropertyChanged(string.Empty);
        }

        private void FillTables()
        {
            Tables.Clear();
            TakeawayTables.Clear();
            var tables = EntityManager.INSTANCE.GetAllNotDeleted<Table>().Where(t => _group == null || t.SectionId == _group.Id).ToList();
            Tables.AddRange(tables);
            TakeawayTables.AddRange(tables);
        }

        private void Edit(Action<SSTConfig> edit, [CallerMemberName] string property = null)
        {
            if (_config == null) return;
            edit(_config);
            HasChanges = true;
            OnPropertyChanged(property);
        }

        public string Title { get => _config?.Name; set => Edit(c => c.Name = value); }
        public string ExternalCode { get => _config?.Code; set => Edit(c => c.Code = value); }
        public bool PrintReports { get => _config?.PrintReports ?? false; set => Edit(c => c.PrintReports = value); }

        public Group RestaurantGroup
        {
            get => _group;
            set
            {
                _group = value;
                FillTables();
                OnPropertyChanged();
            }
        }

        public Guid? DefaultTableId { get => _config?.DefaultTableId; set => Edit(c => c.DefaultTableId = value); }
        public Guid? OrderTypeId { get => _config?.OrderTypeId; set => Edit(c => c.OrderTypeId = value); }
        public Guid? TakeawayTableId { get => _config?.TakeawayTableId; set => Edit(c => c.TakeawayTableId = value); }
        public Guid? TakeawayOrderTypeId { get => _config?.TakeawayOrderTypeId; set => Edit(c => c.TakeawayOrderTypeId = value); }
        public int Rotation { get => _config?.VisualConfig.Rotation ?? 0; set => Edit(c => c.VisualConfig.Rotation = value); }

        public int CurrencyIndex
        {
            get => Math.Max(0, Array.IndexOf(CurrencyLabels, _config?.VisualConfig.CurrencyLabel));
            set { if (_config != null) HasChanges = true; }
        }

        public string Mac => _config?.MAC;
        public string Hostname => _config?.Hostname;
        public string LastRevision => _config?.LastRevision?.ToString("dd.MM.yyyy HH:mm:ss") ?? "";
        public string Layout => _config?.VisualConfig.Layout.ToString();

        /// <summary>Writes the shown palette into the configuration as colour strings.</summary>
        public void UpdateColorPalette()
        {
            if (_config == null) return;
            _config.VisualConfig.ColorPalette = ColorPalette.ToDictionary(p => p.Key, p => ToHex(p.Value.Color));
            HasChanges = true;
            ColorPalette = new Dictionary<string, SolidColorBrush>(ColorPalette);
            OnPropertyChanged(nameof(ColorPalette));
        }

        public void SetDarkPalette() => SetPalette(VisualConfig.DarkPallets);

        public void SetLightPalette() => SetPalette(VisualConfig.LightPallets);

        private void SetPalette(Dictionary<LayoutType, Dictionary<string, string>> palettes)
        {
            if (_config == null || !palettes.TryGetValue(_config.VisualConfig.Layout, out var palette)) return;
            ColorPalette = palette.ToDictionary(p => p.Key, p => new SolidColorBrush((Color)ColorConverter.ConvertFromString(p.Value)));
            UpdateColorPalette();
        }

        private static string ToHex(Color c) => c.A == 255 ? $"#{c.R:X2}{c.G:X2}{c.B:X2}" : $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}";

        private void OnPropertyChanged([CallerMemberName] string property = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
