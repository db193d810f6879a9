/*
 * Hosts the bouquet builder window. It creates a BouquetBuilderViewModel from the view manager, a
 * state and an optional selected bouquet, and binds it as DataContext. The view model can minimize
 * or restore the window by raising two events. If construction fails, the error is logged, shown
 * in a popup and the window is closed. The window also opens the on-screen keyboard and turns each
 * mouse-wheel event into a one-line scroll.
 */
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.WPFs.Abstractions;
using SymeVo.RalreRex.WPFs.Bouquets;
using SymeVo.RalreRex.WPFs.Enums;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Windows;

namespace SymeVo.RalreRex.WPFs.BouquetBuilder
{
    public partial class BouquetBuilderView : Window, IBaseView
    {
        /// <summary>
        /// selectedBouquet defaults to null.
        /// </summary>
        public BouquetBuilderView(
            IViewManager viewManager,
            BouquetBuilderViewState bouquetBuilderViewState,
            BouquetModel selectedBouquet = null)
        {
            try
            {
                InitializeComponent();

                var viewModel = new BouquetBuilderViewModel(viewManager, bouquetBuilderViewState, selectedBouquet);
                DataContext = viewModel;

                viewModel.MinimizeWindow += OnMinimizeWindow;
                viewModel.NormalizeWindow += OnNormalizeWindow;
            }
            catch (Exception ex)
            {
                // Covers failures in InitializeComponent as well as in the view model constructor;
                // Close is called from inside the constructor.
                PluginContext.Log.Error(ex);
                viewManager.ShowErrorPopup(ex.Message ?? "");
                Close();
            }
        }


        public void OnMinimizeWindow() => WindowState = WindowState.Minimized;

        public void OnNormalizeWindow() => WindowState = WindowState.Normal;

        /// <summary>
        /// Runs cmd from the sysnative folder, through which a 32-bit process reaches the 64-bit
        /// system directory; cmd starts osk and then exits.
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
        /// Scrolls exactly one line per wheel event, whatever the size of Delta. Marking the event
        /// handled stops the default wheel scrolling from also running.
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
