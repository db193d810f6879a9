/*
 * View model for a WPF dialog that assigns a VAT reason code to each product. Selecting a product
 * rebuilds Codes from the full list, keeping codes with that product's tax type that are valid
 * now. Selecting a code enables applying it to every product of that code's tax type. Each
 * assignment re-raises CanSave and the save command's enabled state. Saving copies the products
 * into Result and closes the window passed as the command parameter; only the constructor with
 * arguments sets the commands and lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using ObriRel.MongoliaFiscalService.DTOs;

namespace ObriRel.MongoliaFiscalService.Wpf
{
    public class SelectVatReasonCodeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Full code list from the response, kept so Codes can be rebuilt whenever the product
        /// changes.
        /// </summary>
        private readonly List<VatReasonCode> AllCodes;

        public ObservableCollection<ProductViewModel> Products { get; }
        public ObservableCollection<VatReasonCode> Codes { get; } = new ObservableCollection<VatReasonCode>();

        private ProductViewModel _selectedProduct;
        public ProductViewModel SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                _selectedProduct = value;
                OnPropertyChanged(nameof(SelectedProduct));
                FilterCodes();
            }
        }

        private VatReasonCode _selectedCode;
        public VatReasonCode SelectedCode
        {
            get => _selectedCode;
            set
            {
                _selectedCode = value;
                OnPropertyChanged(nameof(SelectedCode));
                ((RelayCommand)ApplyAllCommand).RaiseCanExecuteChanged();
            }
        }

        public ICommand ApplyAllCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public List<ProductViewModel> Result { get; private set; }

        /// <summary>
        /// True when every product has a code, and also for an empty product list.
        /// </summary>
        public bool CanSave => Products.All(p => p.HasCode);

        public SelectVatReasonCodeViewModel() { }

        public SelectVatReasonCodeViewModel(List<ProductViewModel> products, VatReasonCodeResponse codes)
        {
            Products = new ObservableCollection<ProductViewModel>(products);
            AllCodes = codes.Data.ToList();

            // Enabled only while a code is selected; the SelectedCode setter re-raises this check.
            ApplyAllCommand = new RelayCommand(_ => ApplyAll(), _ => SelectedCode != null);
            SaveCommand = new RelayCommand(w => Save(w), _ => CanSave);
            CancelCommand = new RelayCommand(w => Cancel(w), null);
        }

        private void FilterCodes()
        {
            Codes.Clear();
            if (SelectedProduct == null) return;

            string format = "yyyy-MM-dd HH:mm:ss";
            var culture = CultureInfo.InvariantCulture;

            // A date that fails to parse in exactly this format becomes DateTime.MinValue. A bad
            // end date therefore excludes the code, while a bad start date acts as no lower limit.
            DateTime ParseDate(string value) =>
                DateTime.TryParseExact(value, format, culture, DateTimeStyles.None, out var dt)
                    ? dt : DateTime.MinValue;

            DateTime now = DateTime.Now;

            foreach (var item in AllCodes
                .Where(x => x.TaxTypeName == SelectedProduct.TaxType)
                .Where(x =>
                {
                    // A null start or end date leaves that side of the window open.
                    var start = x.StartDate == null ? DateTime.MinValue : ParseDate(x.StartDate);
                    var end = x.EndDate == null ? DateTime.MaxValue : ParseDate(x.EndDate);
                    // Both bounds are inclusive.
                    return start <= now && now <= end;
                }))
            {
                Codes.Add(item);
            }
        }

        public void ApplySelected()
        {
            // Only the selected product changes; both selections are dereferenced here.
            SelectedProduct.TaxProductCode = SelectedCode.TaxProductCode;
            OnPropertyChanged(nameof(CanSave));
            ((RelayCommand)SaveCommand).RaiseCanExecuteChanged();
        }

        private void ApplyAll()
        {
            // Products that already had a code but share this tax type are overwritten too.
            foreach (var p in Products.Where(p => p.TaxType == SelectedCode.TaxTypeName))
            {
                p.TaxProductCode = SelectedCode.TaxProductCode;
            }

            OnPropertyChanged(nameof(CanSave));
            ((RelayCommand)SaveCommand).RaiseCanExecuteChanged();
        }

        private void Save(object window)
        {
            // New list holding the same product objects the dialog edited.
            Result = Products.ToList();
            if (window is Window w)
            {
                w.DialogResult = true;
                w.Close();
            }
        }

        private void Cancel(object window)
        {
            // Cancel leaves Result unset.
            if (window is Window w)
            {
                w.DialogResult = false;
                w.Close();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
