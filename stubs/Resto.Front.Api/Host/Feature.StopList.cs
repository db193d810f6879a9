// Stand-in host (see README, stubs): the stop list — products with a remaining amount (a product not
// listed has no limit). Setting or clearing an amount raises ProductsRemainingAmountsChanged and
// StopListProductsRemainingAmountsChanged in every plugin's domain.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.Host
{
    /// <summary>Stop-list notifications, delivered in each plugin's domain.</summary>
    public interface IHostStopListListener
    {
        void RemainingAmountsChanged();
    }

    public partial class HostState
    {
        private readonly Dictionary<Guid, decimal> _remainingAmounts = new Dictionary<Guid, decimal>();

        public Dictionary<Guid, decimal> GetRemainingAmounts() { lock (_sync) return new Dictionary<Guid, decimal>(_remainingAmounts); }

        /// <summary>Sets a product's remaining amount (null: takes it off the stop list).</summary>
        public void SetRemainingAmount(Guid productId, decimal? amount)
        {
            if (Data.Products.All(p => p.Id != productId)) throw new Exceptions.EntityNotFoundException($"Product {productId} not found.");
            IHostStopListListener[] listeners;
            lock (_sync)
            {
                if (amount.HasValue) _remainingAmounts[productId] = amount.Value;
                else _remainingAmounts.Remove(productId);
                listeners = Listeners<IHostStopListListener>();
            }
            AddMessage("host", $"stop list: {Data.Products.First(p => p.Id == productId).Name} {(amount.HasValue ? amount.Value.ToString("0.###") : "no limit")}", "front");
            foreach (var listener in listeners) Raise(listener.RemainingAmountsChanged);
        }
    }

    public partial class PluginDomain : IHostStopListListener
    {
        void IHostStopListListener.RemainingAmountsChanged()
        {
            _productsRemainingAmountsChanged.OnNext(default);
            _stopListProductsRemainingAmountsChanged.OnNext(default);
        }
    }

    internal partial class OperationService
    {
        private Dictionary<IProduct, decimal> RemainingAmounts()
            => State.GetRemainingAmounts().ToDictionary(p => (IProduct)State.Data.Products.First(x => x.Id == p.Key), p => p.Value);
        private Dictionary<ProductAndSize, decimal> StopListRemainingAmounts()
            => RemainingAmounts().ToDictionary(p => new ProductAndSize { Product = p.Key }, p => p.Value);
    }
}
