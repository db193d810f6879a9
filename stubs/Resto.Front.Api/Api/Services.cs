// Stand-in for the front program's plugin API: the services a plugin calls (called members only).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IUser GetCurrentUser();

        IReadOnlyList<IProduct> GetActiveProducts();
        IProduct GetProductById(Guid productId);
        IProduct TryGetProductById(Guid productId);
        IReadOnlyList<IRemovalType> GetActiveRemovalTypes();

        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false);
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);

        IEditSession CreateEditSession();
        IEntitiesMap SubmitChanges(ICredentials credentials, IEditSession editSession);
        bool TryEditCurrentOrder(Action<(IOrder order, IOperationService os, IViewManager vm)> action);

        void AddNotificationMessage(string message, string source, TimeSpan? timeout = null);
        void AddErrorMessage(string message, string source, TimeSpan? timeout = null);
        void AddWarningMessage(string message, string source, TimeSpan? timeout = null);

        IDisposable RegisterExternalOperation(string serviceName, string operationName,
            Func<(byte[] data, string sourceServiceName, int apiVersion, Guid operationLocalExecutionId), byte[]> handler);
        IEnumerable<(int licenseModuleId, string serviceName, string operationName)> GetExternalOperations();
        byte[] CallExternalOperation(int licenseModuleId, string serviceName, string operationName, byte[] data, IViewManager viewManager = null);
    }

    public partial interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<IScreen> ScreenChanged { get; }
    }

}

namespace Resto.Front.Api.UI
{
    public partial interface IViewManager
    {
        void ShowOkPopup(string title, string message);
        void ShowClosePopup(string title, string message);
        bool ShowOkCancelPopup(string title, string message);
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public interface IEntityStub { Guid Id { get; } }
    public partial interface INewOrderItemStub : IOrderProductItemStub { }
    public partial interface INewOrderStub : IEntityStub { }
}

namespace Resto.Front.Api.Editors
{
    public partial interface IEntitiesMap
    {
        IOrder Get(INewOrderStub stub);
        IOrderProductItem Get(INewOrderItemStub stub);
    }

    /// <summary>Changes collected here reach the order only through SubmitChanges.</summary>
    public partial interface IEditSession
    {
        INewOrderStub CreateOrder(object table = null);
        INewOrderItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size = null, OrderItemCourse course = OrderItemCourse.Unspecified);
        void ChangeOrderItemAmount(decimal amount, IOrderRootItem item, IOrderStub order);
        void SetOpenPrice(decimal price, IOrderProductItemStub item, IOrderStub order);
        void DeleteOrderItem(IOrderStub order, IOrderRootItem item);
        void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrderStub order, IReadOnlyList<IOrderRootItem> items);
    }
}
