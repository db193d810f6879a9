// Stand-in for the front program's plugin API (see README): members 024 (iikoCard 5 loyalty) calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface ICompoundItemTemplate { string Name { get; } IProductScale Scale { get; } }
}

namespace Resto.Front.Api.Data.Organization
{
    public partial interface IRestaurant { string CompanyName { get; } ICurrency Currency { get; } }
    public interface ICurrency { NumberFormatInfo FormatInfo { get; } }
    public partial interface ITerminalsGroup { IPriceCategory PriceCategory { get; } }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum IikoCard51SearchScope { Phone, CardNumber, CardTrack, TransactionId }

    /// <summary>What an iikoCard 5.1 payment carries: how the guest is found and by what.</summary>
    [Serializable]
    public class IikoCard51PaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public IikoCard51SearchScope SearchScope { get; set; }
        public string Credential { get; set; }
    }
}

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        /// <summary>The orders of the terminal; deleted ones and closed ones only when asked.</summary>
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed);
        IEntitiesMap SubmitChanges(IEditSession editSession, ICredentials credentials);
    }
}
