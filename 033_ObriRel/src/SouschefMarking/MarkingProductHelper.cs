/*
 * Decides whether an order item with a marked product needs a marking code, and runs the scan for
 * it. CheckIfProductIsMarked and the other predicates read the product's nomenclature code and the
 * shared kitchen-order item cache. ProcessMarkingOrderItem consults the same cache and may ask the
 * user whether to rescan. It then shows the scanning window, writes the code to the order item and
 * records the outcome back in the cache. The configured processing status is read once at
 * construction and compared with cached statuses throughout.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using ObriRel.SouchiefMarking.WPF.View;
using ObriRel.SouschefMarking.WPF.Factory;
using ObriRel.SouschefMarking.SdkAdapters;

namespace ObriRel.SouschefMarking
{
    internal sealed class MarkingProductHelper : IMarkingProductHelper
    {
        private readonly ILogSousChefMarkingPlugin _logger;
        private readonly IMarkedKitchenOrdersItemCache _markedKitchenOrdersItemCache;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IWindowsShower _windowsShower;
        /// <summary>
        /// Threshold status from settings; cached entries whose status equals it count as already
        /// handled at that stage.
        /// </summary>
        private readonly KitchenOrderItemProcessingStatus _processingStatusFromConfig;

        public MarkingProductHelper(ILogSousChefMarkingPlugin logger,
            IMarkedKitchenOrdersItemCache markedKitchenOrdersItemCache,
            ISettingsProvider settingsProvider,
            IWindowsShower windowsShower)
        {
            _logger = logger;
            _markedKitchenOrdersItemCache = markedKitchenOrdersItemCache;
            _settingsProvider = settingsProvider;
            _windowsShower = windowsShower;
            _processingStatusFromConfig = _settingsProvider.KitchenOrderItemProcessingStatus;
        }

        public void ProcessMarkingOrderItem(IKitchenOrder kitchenOrder,
            IOrder order,
            IKitchenOrderCookingItem kitchenOrderItem,
            IMarkingOrderItem markingOrderItem)
        {
            WPF.Factory.IMarkingScanningViewModelFactory factory = DependencyInjectionContainer.GetService<WPF.Factory.IMarkingScanningViewModelFactory>();

            // A cached entry decides whether the scan is skipped or the user must first confirm a
            // rescan.
            if (_markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, markingOrderItem.Id, out MarkedKitchenOrderItem cachedOrderItem))
            {
                // MarkedSkippedRescan means the user already chose not to rescan; it stays until
                // the tracker resets it to Marked once the item's status drops below the
                // threshold.
                if (cachedOrderItem.MarkedOrderItemState == MarkedOrderItemState.MarkedSkippedRescan)
                {
                    return;
                }

                // An item marked earlier whose cached status is below the threshold has come back
                // for processing, so the user is asked before its code is overwritten.
                if (cachedOrderItem.MarkedOrderItemState == MarkedOrderItemState.Marked && cachedOrderItem.KitchenOrderItemProcessingStatus < _processingStatusFromConfig)
                {
                    WPF.ViewModel.IDialogResultViewModel dialogResultViewModel = DependencyInjectionContainer
                        .GetService<WPF.Factory.IDialogResultViewModelFactory>()
                        .Create($"Позиция {markingOrderItem.ProductName} была промаркирована ранее, вы действительно хотите повторно отсканировать марку?", "ПРОПУСТИТЬ", "ОТСКАНИРОВАТЬ");

                    _windowsShower.Show(dialogResultViewModel);

                    // A false result records the skip together with the current processing status,
                    // so later changes at that status are filtered out by the tracker's cache
                    // check.
                    if (dialogResultViewModel.DialogResult == false)
                    {
                        cachedOrderItem.MarkedOrderItemState = MarkedOrderItemState.MarkedSkippedRescan;
                        cachedOrderItem.KitchenOrderItemProcessingStatus = kitchenOrderItem.ProcessingStatus;

                        _markedKitchenOrdersItemCache.AddOrUpdate(ref kitchenOrder, markingOrderItem.Id, cachedOrderItem);
                        return;
                    }
                }
            }

            // The order is fetched again, so the scanning window is built from current data rather
            // than from the instance passed in.
            order = PluginContext.Operations.TryGetOrderById(kitchenOrder.BaseOrderId);

            ObriRel.SouchiefMarking.WPF.ViewModel.IMarkingScanningWindowViewModel markingScanningViewModel = factory.Create(markingOrderItem, order);

            _windowsShower.Show(markingScanningViewModel);

            // The window's IsMarkValid and Mark are read after Show returns; an invalid or missing
            // scan is cached as NotMarked with the current status.
            if (!markingScanningViewModel.IsMarkValid)
            {
                _markedKitchenOrdersItemCache.AddOrUpdate(
                    ref kitchenOrder,
                    markingOrderItem.Id,
                    new MarkedKitchenOrderItem(MarkedOrderItemState.NotMarked, kitchenOrderItem.ProcessingStatus));

                return;
            }

            string mark = markingScanningViewModel.Mark;

            // The order is reloaded before ChangeMarkingCode, which applies the scanned code using
            // the default credentials from PluginContext.Operations.
            order = PluginContext.Operations.GetOrderById(kitchenOrder.BaseOrderId);

            markingOrderItem.ChangeMarkingCode(
                mark,
                order,
                PluginContext.Operations.GetDefaultCredentials());

            // Caching Marked with the current status lets later events at the same status be
            // skipped.
            _markedKitchenOrdersItemCache.AddOrUpdate(
                ref kitchenOrder,
                markingOrderItem.Id,
                new MarkedKitchenOrderItem(MarkedOrderItemState.Marked, kitchenOrderItem.ProcessingStatus));

            kitchenOrder = PluginContext.Operations.GetKitchenOrderById(kitchenOrder.Id);

            _logger.Info($"For order product item with name: {markingOrderItem.ProductName}, kitchen order item id: {kitchenOrderItem.Id} ,mark added with value: {mark}");
        }

        public bool CheckIfProductIsMarked(
            Resto.Front.Api.Data.Assortment.IProduct product,
            Guid baseOrderItemId,
            IKitchenOrder kitchenOrder)
        {
            if (product.OuterEconomicActivityNomenclatureCode == null)
            {
                _logger.Info($"Order product item id: {product.Id} name: {product.Name} has null OuterEconomicActivityNomenclatureCode, is not valid to marking");
            }

            if (product.OuterEconomicActivityNomenclatureCode != null && product.OuterEconomicActivityNomenclatureCode.IsMarked == false)
            {
                _logger.Info($"Order product item id: {product.Id} name: {product.Name} has IsMarked false, is not valid to marking");
            }

            if (_markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, baseOrderItemId, out var cachedOrderItem)
                && cachedOrderItem.MarkedOrderItemState == MarkedOrderItemState.Marked
                && cachedOrderItem.KitchenOrderItemProcessingStatus == _processingStatusFromConfig)
            {
                _logger.Info($"Order product item id: {product.Id} name: {product.Name} has commodity mark and his kitchen order processing status not changed");
            }

            // True only for a product whose nomenclature code exists and is marked and that either
            // has no cache entry or has a cached status different from the configured one. For
            // example, an entry cached as NotMarked at the configured status still yields false,
            // since the state is not checked here.
            return product.OuterEconomicActivityNomenclatureCode != null && product.OuterEconomicActivityNomenclatureCode.IsMarked && (cachedOrderItem == null || ((cachedOrderItem != null && (cachedOrderItem.KitchenOrderItemProcessingStatus != _processingStatusFromConfig))));
        }

        public bool IsProductMarkingAndHandledEarly(
            Resto.Front.Api.Data.Assortment.IProduct product,
            Guid baseOrderItemId,
            IKitchenOrder kitchenOrder)
        {
            // The TryGetValue result is ignored and cachedOrderItem is relied on being null when
            // nothing is cached, so any entry, whatever its state, makes this true for a marked
            // product.
            _markedKitchenOrdersItemCache.TryGetValue(kitchenOrder, baseOrderItemId, out var cachedOrderItem);

            return product.OuterEconomicActivityNomenclatureCode != null && product.OuterEconomicActivityNomenclatureCode.IsMarked && cachedOrderItem != null;
        }

        public bool IsProductMarking(Resto.Front.Api.Data.Assortment.IProduct product)
        {
            // Checks only the product's nomenclature code, ignoring the cache.
            return product.OuterEconomicActivityNomenclatureCode != null && product.OuterEconomicActivityNomenclatureCode.IsMarked;
        }
    }
}
