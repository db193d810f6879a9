/*
 * Hosts the list of saved bouquets. It creates a BouquetsViewModel from the view manager, binds it
 * as DataContext, and minimizes or restores the window when the view model raises its events.
 * Unlike the builder window, the constructor has no try/catch, so errors reach the caller.
 */
using SymeVo.RalreRex.WPFs.Abstractions;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System.Windows;

namespace SymeVo.RalreRex.WPFs.Bouquets
{
    /// <summary>
    /// Логика взаимодействия для BouquetsView.xaml
    /// </summary>
    public partial class BouquetsView : Window, IBaseView
    {
        public BouquetsView(IViewManager viewManager, IOrder order, IOperationService operationService)
        {
            InitializeComponent();

            var viewModel = new BouquetsViewModel(viewManager);
            DataContext = viewModel;

            viewModel.MinimizeWindow += OnMinimizeWindow;
            viewModel.NormalizeWindow += OnNormalizeWindow;
        }

        public void OnMinimizeWindow() => WindowState = WindowState.Minimized;
        public void OnNormalizeWindow() => WindowState = WindowState.Normal;

        /// <summary>
        /// Starts the on-screen keyboard through cmd in the sysnative folder; cmd exits once osk is
        /// started.
        /// </summary>
        private void KeyboardButtonClick(object sender, RoutedEventArgs e) =>
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = @"c:\\windows\\sysnative\\cmd.exe",
                Arguments = "/k start osk && exit",
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            });

        /// <summary>
        /// One line per wheel event in either direction; the event is marked handled so the default
        /// scroll does not also apply.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var scv = sender as System.Windows.Controls.ScrollViewer;
            if (e.Delta > 0)
                scv.LineUp();
            else
                scv.LineDown();

            e.Handled = true;
        }
    }
}
