using System;

namespace ObriRel.MongoliaFiscalService.Interfaces
{
    /// <summary>The order-edit and payment-screen buttons and the payment-screen subscription; Dispose removes them.</summary>
    public interface IOrderHandler : IDisposable
    {
    }
}
