/*
 * Modal window that shows product rows and reason codes through a view model set as its data
 * context. A click on a code row applies the selection, and GetResult returns the view model's
 * Result list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObriRel.MongoliaFiscalService.DTOs;

namespace ObriRel.MongoliaFiscalService.Wpf
{
    public partial class SelectVatReasonCodeForm : Window
    {
        public SelectVatReasonCodeViewModel ViewModel { get; }

        public SelectVatReasonCodeForm(List<ProductViewModel> products, VatReasonCodeResponse codes)
        {
            InitializeComponent();
            ViewModel = new SelectVatReasonCodeViewModel(products, codes);
            DataContext = ViewModel;
        }

        private void CodeRowClicked(object sender, MouseButtonEventArgs e)
        {
            // Only forwards the click; the view model chooses what to apply.
            if (DataContext is SelectVatReasonCodeViewModel vm)
                vm.ApplySelected();
        }

        public List<ProductViewModel> GetResult()
        {
            return ViewModel.Result;
        }
    }
}
