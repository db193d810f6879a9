/*
 * Opens the plugin's bouquet windows on the UI thread through one lazily created shared instance.
 * Each method takes the order, operation service and view manager as a single tuple and builds a
 * topmost window inside a UiDispatcher callback. It then shows that window modally. Errors that
 * reach the method are logged and shown through the view manager's error popup.
 */
using ObriRel.Front.Kiosk.WPF;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.WPFs.BouquetBuilder;
using SymeVo.RalreRex.WPFs.Bouquets;
using SymeVo.RalreRex.WPFs.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;

namespace SymeVo.RalreRex.Helpers
{
    internal class WpfHelper
    {
        private static WpfHelper? _instance;

        /// <summary>
        /// These hold the most recently opened windows, and each call replaces the previous
        /// reference.
        /// </summary>
        private static BouquetBuilderView? _bouquetBuilderView { get; set; }
        private static BouquetsView? _bouquetsView { get; set; }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static WpfHelper Instance => _instance ??= new WpfHelper();

        public void ShowBouquets((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            try
            {
                UiDispatcher.DispatcherCallback(() =>
                                    {

                                        _bouquetsView = new BouquetsView(tuple.viewManager, tuple.order, tuple.operationService)
                                        {
                                            Topmost = true,
                                        };
                                        _bouquetsView.ShowDialog();
                                    });
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                tuple.viewManager.ShowErrorPopup(ex.Message);
            }
        }

        public void CreateBouquet((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            try
            {
                UiDispatcher.DispatcherCallback(() =>
                                    {
                                        // Only the view manager from the tuple reaches the
                                        // builder, which opens in the CreateBouquet state with
                                        // null as its third argument.
                                        _bouquetBuilderView = new BouquetBuilderView(tuple.viewManager, BouquetBuilderViewState.CreateBouquet, null)
                                        {
                                            Topmost = true,
                                        };
                                        _bouquetBuilderView.ShowDialog();
                                    });
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                tuple.viewManager.ShowErrorPopup(ex.Message);
            }
        }
    }
}
