/*
 * Adapts a product order item to IMarkingOrderItem. Identity, name and sum come from the wrapped
 * item on each read, and both marking operations go to the plugin operations API with the caller's
 * order and credentials.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace ObriRel.SouschefMarking.SdkAdapters
{
    internal sealed class ProductOrderItemAdapter : IMarkingOrderItem
    {
        private readonly IOrderProductItem _item;
        
        public ProductOrderItemAdapter(IOrderProductItem item)
        {
            _item = item;
        }

        public Guid Id => _item.Id;
        public Guid ProductId => _item.Product.Id;
        public string ProductName => _item.Product.Name;
        public decimal ResultSum => _item.ResultSum;
        
        /// <summary>
        /// Unlike the modifier adapter, skipping a scan is supported for product items.
        /// </summary>
        public void SkipMarking(IOrder order, ICredentials credentials)
        {
            PluginContext.Operations.SkipScanningOrderItemMarkingCode(order, _item, credentials);
        }

        public void ChangeMarkingCode(string mark, IOrder order, ICredentials credentials)
        {
            PluginContext.Operations.ChangeOrderItemMarkingCode(mark, order, _item, credentials);
        }

    }
}
