/*
 * Adapts a modifier order item to IMarkingOrderItem, reading product data from the wrapped item on
 * each access and setting marking codes through the plugin operations API.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace ObriRel.SouschefMarking.SdkAdapters
{
    public sealed class ModifierOrderItemAdapter : IMarkingOrderItem
    {
        private readonly IOrderModifierItem _item;
        
        public ModifierOrderItemAdapter(IOrderModifierItem item)
        {
            _item = item;
        }

        public Guid Id => _item.Id;
        public Guid ProductId => _item.Product.Id;
        public string ProductName => _item.Product.Name;
        public decimal ResultSum => _item.ResultSum;

        /// <summary>
        /// Modifiers cannot skip marking here: every call throws NotSupportedException, so callers
        /// must not invoke it on this adapter.
        /// </summary>
        public void SkipMarking(IOrder order, ICredentials credentials)
        {
            throw new NotSupportedException();
        }

        public void ChangeMarkingCode(string mark, IOrder order, ICredentials credentials)
        {
            PluginContext.Operations.ChangeOrderModifierItemMarkingCode(mark, order, _item, credentials);
        }
    }
}
