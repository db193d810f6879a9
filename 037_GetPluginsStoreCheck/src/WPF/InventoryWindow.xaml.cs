/*
 * Shows the inventory form. The constructor fills the view model before it becomes the
 * DataContext, so the bindings first see a filled form. Send runs the view model's send handler
 * through WindowStateHandler.
 */
using System.Windows;
using Get.Plugins.StoreCheck.Model;

namespace Get.Plugins.StoreCheck.WPF
{
    /// <summary>The inventory form: the configured products, the quantities counted, and Send.</summary>
    public partial class InventoryWindow : Window
    {
        private readonly ViewModel _viewModel = new ViewModel();

        public InventoryWindow()
        {
            InitializeComponent();
            _viewModel.FillInventoryForm();
            DataContext = _viewModel;
        }

        private void SendClick(object sender, RoutedEventArgs e) => this.WindowStateHandler(_viewModel.SendInventoryHandler);
    }
}
