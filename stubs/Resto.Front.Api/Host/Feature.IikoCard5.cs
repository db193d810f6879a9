// Stand-in host (see README, stubs): members 024 calls — the restaurant's currency, orders with or
// without the closed ones, SubmitChanges with the session first.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    public partial class Restaurant
    {
        Data.Organization.ICurrency Data.Organization.IRestaurant.Currency => new Currency { FormatInfo = new System.Globalization.NumberFormatInfo { CurrencySymbol = CurrencySymbol } };
    }

    [Serializable]
    public class Currency : Data.Organization.ICurrency
    {
        public System.Globalization.NumberFormatInfo FormatInfo { get; set; }
    }

    internal partial class OperationService
    {
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed)
            => GetOrders(includeDeleted).Where(o => includeClosed || o.Status != OrderStatus.Closed).ToList();

        public IEntitiesMap SubmitChanges(IEditSession editSession, ICredentials credentials) => SubmitChanges(credentials, editSession);
    }
}
