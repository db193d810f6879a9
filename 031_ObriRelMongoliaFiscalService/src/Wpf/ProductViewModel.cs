/*
 * Holds one item row of the reason code dialog for WPF binding. Only TaxProductCode raises change
 * notifications, and each set of it also notifies HasCode, so bindings on the derived flag
 * refresh.
 */
using System;
using System.ComponentModel;

namespace ObriRel.MongoliaFiscalService.Wpf
{
    /// <summary>One VAT-exempt item of the order in the reason code dialog.</summary>
    public class ProductViewModel : INotifyPropertyChanged
    {
        private string _taxProductCode;

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string TaxType { get; set; }

        public string TaxProductCode
        {
            get => _taxProductCode;
            set
            {
                _taxProductCode = value;
                // The event fires on every set, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TaxProductCode)));
                // HasCode has no setter of its own, so its change is announced here; without this
                // event a binding to HasCode would keep its old state.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasCode)));
            }
        }

        public bool HasCode => !string.IsNullOrEmpty(TaxProductCode);

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
