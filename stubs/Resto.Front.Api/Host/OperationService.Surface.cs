// Stand-in host (see README, stubs): the rest of the operation service. Reads of host data are real;
// what the stand-in does not do yet says so with NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    internal partial class OperationService
    {
        // callbacks the plugin hands over stay in its own domain; the host presses them later
        public List<(string caption, Delegate callback)> Buttons { get; } = new List<(string, Delegate)>();
        public List<IPaymentProcessor> PaymentProcessors { get; } = new List<IPaymentProcessor>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();

        private IDisposable Keep<T>(List<T> list, T item)
        {
            lock (list) list.Add(item);
            return new Disposable(() => { lock (list) list.Remove(item); });
        }

        IDisposable IOperationService.AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback) => Keep(Buttons, (caption, (Delegate)callback));
        IDisposable IOperationService.AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry) => Keep(Buttons, (caption, (Delegate)callback));
        (Guid buttonId, IDisposable subscription) IOperationService.AddButtonToPaymentScreen(string header, bool showOkPopup, bool showCancelPopup,
            Action<(IOrder order, IOperationService os, IViewManager vm, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> onButtonPressDelegate, string iconPathData)
            => (Guid.NewGuid(), Keep(Buttons, (header, (Delegate)onButtonPressDelegate)));
        (Guid buttonId, IDisposable subscription) IOperationService.AddButtonToPaymentScreen(string caption, bool? showInOperationLastButton, bool? sortWithOtherButtons,
            Action<(IOrder order, IOperationService os, IViewManager vm, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> callback, string imagePathData)
            => (Guid.NewGuid(), Keep(Buttons, (caption, (Delegate)callback)));
        bool IOperationService.TryEditCurrentPaymentScreen(Action<(IPaymentScreenUpdatedContext context, IOperationService os, IViewManager vm)> action) => false;

        void IOperationService.AddClientToOrder(ICredentials credentials, IOrder order, IClient client) => throw new NotSupportedException("stand-in host: AddClientToOrder");
        void IOperationService.AddClientToOrder(IOrder order, IClient client, ICredentials credentials) => throw new NotSupportedException("stand-in host: AddClientToOrder");
        void IOperationService.AddDiscount(IDiscountType discountType, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: AddDiscount");
        IPaymentItem IOperationService.AddExternalFiscalizedPaymentItem(decimal sum, IPaymentItemAdditionalData data, IPaymentType paymentType, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: AddExternalFiscalizedPaymentItem");
        IPaymentItem IOperationService.AddExternalPaymentItem(decimal sum, bool readOnly, IPaymentItemAdditionalData data, IPaymentItemAdditionalData organizationPaymentDetails, IPaymentType paymentType, IOrder order, ICredentials applyingUser, string externalId) => throw new NotSupportedException("stand-in host: AddExternalPaymentItem");
        void IOperationService.AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: AddFlexibleSumDiscount");
        void IOperationService.AddOrUpdateCustomData(string key, string data) => throw new NotSupportedException("stand-in host: AddOrUpdateCustomData");
        void IOperationService.AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: AddOrderExternalData");
        IPaymentItem IOperationService.AddPaymentItem(decimal sum, IPaymentItemAdditionalData data, IPaymentType paymentType, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: AddPaymentItem");
        void IOperationService.BillOrder(IOrder order, int? billNumber, ICredentials credentials) => throw new NotSupportedException("stand-in host: BillOrder");
        void IOperationService.CancelBill(ICredentials credentials, IOrder order) => throw new NotSupportedException("stand-in host: CancelBill");
        void IOperationService.CancelBill(IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: CancelBill");
        void IOperationService.CancelNewDelivery(IDeliveryOrder deliveryOrder, IDeliveryCancelCause cause, string comment, ICredentials credentials) => throw new NotSupportedException("stand-in host: CancelNewDelivery");
        void IOperationService.ChangeClientCardNumber(string cardNumber, IClient client, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeClientCardNumber");
        void IOperationService.ChangeClientEmails(IReadOnlyList<EmailDto> emails, IClient client, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeClientEmails");
        void IOperationService.ChangeClientIikoBizId(Guid? iikoBizId, IClient client, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeClientIikoBizId");
        void IOperationService.ChangeClientPhones(IReadOnlyList<PhoneDto> phones, IClient client, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeClientPhones");
        void IOperationService.ChangeClientSurname(string surname, IClient client, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeClientSurname");
        void IOperationService.ChangeDeliveryPhone(string phone, IDeliveryOrder deliveryOrder, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeDeliveryPhone");
        bool IOperationService.ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IReadOnlyList<IKitchenOrderCookingItem> items, IReadOnlyList<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status) => throw new NotSupportedException("stand-in host: ChangeKitchenOrderItemsProcessingStatus");
        void IOperationService.ChangeOrderAppliedIikoCard5ManualConditions(IReadOnlyList<Guid> conditions, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeOrderAppliedIikoCard5ManualConditions");
        void IOperationService.ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItem item, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeOrderCookingItemAmount");
        void IOperationService.ChangeOrderExternalNumber(string externalNumber, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeOrderExternalNumber");
        void IOperationService.ChangeOrderIikoCard5Coupon(string coupon, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeOrderIikoCard5Coupon");
        void IOperationService.ChangeOrderOriginName(string originName, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeOrderOriginName");
        void IOperationService.ChangePaymentItemSum(decimal sum, decimal? tipsSum, decimal? sumForFiscalization, IPaymentItem paymentItem, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangePaymentItemSum");
        void IOperationService.ChangeSelectiveDiscount(IReadOnlyList<IOrderProductItem> selectedItems, IOrder order, IDiscountType discountType, ICredentials credentials) => throw new NotSupportedException("stand-in host: ChangeSelectiveDiscount");
        bool IOperationService.CheckPermissions(IUser user, IEnumerable<string> permissionCodes) => throw new NotSupportedException("stand-in host: CheckPermissions");
        void IOperationService.CloseCafeSession(ICredentials credentials) => throw new NotSupportedException("stand-in host: CloseCafeSession");
        bool IOperationService.ClosePersonalSession(ICredentials credentials, IUser user) => throw new NotSupportedException("stand-in host: ClosePersonalSession");
        IClient IOperationService.CreateClient(Guid id, string name, IReadOnlyList<PhoneDto> phones, string cardNumber, DateTime? dateCreated, ICredentials credentials) => throw new NotSupportedException("stand-in host: CreateClient");
        void IOperationService.DeleteDiscount(IDiscountItem discountItem, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: DeleteDiscount");
        void IOperationService.DeleteDiscount(IDiscountType discountType, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: DeleteDiscount");
        void IOperationService.DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: DeleteExternalPaymentItem");
        void IOperationService.DeleteOrder(IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: DeleteOrder");
        void IOperationService.DeleteOrderExternalData(string key, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: DeleteOrderExternalData");
        void IOperationService.DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: DeletePaymentItem");
        IReadOnlyList<IPaymentType> IOperationService.GetActivePaymentTypes(IPaymentProcessor paymentProcessor) => throw new NotSupportedException("stand-in host: GetActivePaymentTypes");
        IReadOnlyList<IPaymentType> IOperationService.GetActivePaymentTypes(string paymentSystemKey) => throw new NotSupportedException("stand-in host: GetActivePaymentTypes");
        IReadOnlyList<IProduct> IOperationService.GetAllProducts() => State.Data.Products;
        IReadOnlyList<IProductGroup> IOperationService.GetChildGroupsByProductGroup(IProductGroup productGroup) => State.Data.Groups.Where(g => g.ParentId == productGroup.Id).ToList();
        IReadOnlyList<IProduct> IOperationService.GetChildProductsByProductGroup(IProductGroup productGroup) => State.Data.Products.Where(p => p.GroupId == productGroup.Id).ToList();
        IClient IOperationService.GetClientById(Guid id) => throw new NotSupportedException("stand-in host: GetClientById");
        IReadOnlyList<IGroupModifier> IOperationService.GetCommonGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetCommonGroupModifiers");
        IReadOnlyList<ISimpleModifier> IOperationService.GetCommonSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetCommonSimpleModifiers");
        IReadOnlyList<ICookingPlaceType> IOperationService.GetCookingPlaceTypes() => throw new NotSupportedException("stand-in host: GetCookingPlaceTypes");
        ICredentials IOperationService.GetCredentials() => new Credentials { UserId = State.Data.Users.First().Id };
        ICredentials IOperationService.GetDefaultCredentials() => new Credentials { UserId = State.Data.Users.First().Id };
        IReadOnlyList<IDeliveryCancelCause> IOperationService.GetDeliveryCancelCauses() => throw new NotSupportedException("stand-in host: GetDeliveryCancelCauses");
        IDeliveryOrder IOperationService.GetDeliveryOrderById(Guid id) => throw new NotSupportedException("stand-in host: GetDeliveryOrderById");
        IReadOnlyList<IDeliveryOrder> IOperationService.GetDeliveryOrders(bool includeDeleted) => throw new NotSupportedException("stand-in host: GetDeliveryOrders");
        IReadOnlyList<IProductSize> IOperationService.GetDisabledSizesByProduct(IProduct product) => throw new NotSupportedException("stand-in host: GetDisabledSizesByProduct");
        IDiscountType IOperationService.GetDiscountTypeById(Guid id) => throw new NotSupportedException("stand-in host: GetDiscountTypeById");
        IReadOnlyList<IDiscountType> IOperationService.GetDiscountTypes() => throw new NotSupportedException("stand-in host: GetDiscountTypes");
        IHierarchicalMenu IOperationService.GetHierarchicalMenu() => throw new NotSupportedException("stand-in host: GetHierarchicalMenu");
        IDeliverySettings IOperationService.GetHostDeliverySettings() => throw new NotSupportedException("stand-in host: GetHostDeliverySettings");
        IRestaurant IOperationService.GetHostRestaurant() => throw new NotSupportedException("stand-in host: GetHostRestaurant");
        ITerminal IOperationService.GetHostTerminal() => throw new NotSupportedException("stand-in host: GetHostTerminal");
        IReadOnlyList<IPointOfSale> IOperationService.GetHostTerminalPointsOfSale() => throw new NotSupportedException("stand-in host: GetHostTerminalPointsOfSale");
        ITerminalSettings IOperationService.GetHostTerminalSettings() => throw new NotSupportedException("stand-in host: GetHostTerminalSettings");
        ITerminalsGroup IOperationService.GetHostTerminalsGroup() => throw new NotSupportedException("stand-in host: GetHostTerminalsGroup");
        IReadOnlyList<Guid> IOperationService.GetIncludedInMenuSectionsByProduct(IProduct product) => throw new NotSupportedException("stand-in host: GetIncludedInMenuSectionsByProduct");
        IKitchenOrder IOperationService.GetKitchenOrderById(Guid id) => throw new NotSupportedException("stand-in host: GetKitchenOrderById");
        IReadOnlyList<IOrderType> IOperationService.GetOrderTypes() => throw new NotSupportedException("stand-in host: GetOrderTypes");
        IPaymentType IOperationService.GetPaymentTypeById(Guid id) => throw new NotSupportedException("stand-in host: GetPaymentTypeById");
        IReadOnlyList<IPaymentType> IOperationService.GetPaymentTypes() => throw new NotSupportedException("stand-in host: GetPaymentTypes");
        decimal? IOperationService.GetPrice(IProduct product, IProductSize size, IPriceCategory priceCategory, DateTime time) => throw new NotSupportedException("stand-in host: GetPrice");
        IProductGroup IOperationService.GetProductGroupById(Guid id) => State.Data.Groups.FirstOrDefault(g => g.Id == id) ?? throw new Exceptions.EntityNotFoundException($"Product group {id} not found.");
        IReadOnlyList<IProductGroup> IOperationService.GetProductGroups() => State.Data.Groups;
        IReadOnlyList<IProductSize> IOperationService.GetProductScaleSizes(IProductScale scale) => scale?.Sizes ?? new List<IProductSize>();
        Dictionary<IProduct, decimal> IOperationService.GetProductsRemainingAmounts() => throw new NotSupportedException("stand-in host: GetProductsRemainingAmounts");
        IReadOnlyList<IRestaurantSection> IOperationService.GetRestaurantSections() => throw new NotSupportedException("stand-in host: GetRestaurantSections");
        IReadOnlyList<IGroupModifier> IOperationService.GetSplittableGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetSplittableGroupModifiers");
        IReadOnlyList<ISimpleModifier> IOperationService.GetSplittableSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetSplittableSimpleModifiers");
        Dictionary<ProductAndSize, decimal> IOperationService.GetStopListProductsRemainingAmounts() => throw new NotSupportedException("stand-in host: GetStopListProductsRemainingAmounts");
        IReadOnlyList<ITable> IOperationService.GetTables() => throw new NotSupportedException("stand-in host: GetTables");
        IReadOnlyList<ITaxCategory> IOperationService.GetTaxCategories() => throw new NotSupportedException("stand-in host: GetTaxCategories");
        IReadOnlyList<IRestaurantSection> IOperationService.GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup) => throw new NotSupportedException("stand-in host: GetTerminalsGroupRestaurantSections");
        IUser IOperationService.GetUser(ICredentials credentials) => State.Data.Users.FirstOrDefault(u => u.Id == credentials.UserId) ?? throw new Exceptions.EntityNotFoundException($"User {credentials.UserId} not found.");
        IReadOnlyList<IUser> IOperationService.GetUsers() => State.Data.Users;
        bool IOperationService.IsAllCafeSessionsClosed() => throw new NotSupportedException("stand-in host: IsAllCafeSessionsClosed");
        bool IOperationService.IsAllCafeSessionsOpen() => throw new NotSupportedException("stand-in host: IsAllCafeSessionsOpen");
        void IOperationService.MarkOrderAsTab(string tabName, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: MarkOrderAsTab");
        void IOperationService.OpenCafeSession(ICredentials credentials) => throw new NotSupportedException("stand-in host: OpenCafeSession");
        bool IOperationService.OpenPersonalSession(ICredentials credentials, IUser user) => throw new NotSupportedException("stand-in host: OpenPersonalSession");
        void IOperationService.PayOrder(IOrder order, bool printCheque, ICredentials credentials) => throw new NotSupportedException("stand-in host: PayOrder");
        void IOperationService.PrintOrderItems(IOrder order, IReadOnlyList<IOrderCookingItem> items, ICredentials credentials) => throw new NotSupportedException("stand-in host: PrintOrderItems");
        void IOperationService.ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials) => throw new NotSupportedException("stand-in host: ProcessPrepay");
        IDisposable IOperationService.RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => Keep(ChequeTaskProcessors, chequeTaskProcessor);
        IDisposable IOperationService.RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder, FiscalPaymentTypeGroup fiscalPaymentTypeGroup) => Keep(PaymentProcessors, paymentProcessor);
        void IOperationService.RemoveOrderClient(ICredentials credentials, IOrder order, IClient client) => throw new NotSupportedException("stand-in host: RemoveOrderClient");
        void IOperationService.RemoveOrderClient(IOrder order, IClient client, ICredentials credentials) => throw new NotSupportedException("stand-in host: RemoveOrderClient");
        IReadOnlyList<IClient> IOperationService.SearchClients(ICredentials credentials, string searchValue, SearchType searchArea, ClientFields searchBy) => throw new NotSupportedException("stand-in host: SearchClients");
        IReadOnlyList<IClient> IOperationService.SearchClients(string searchValue, ICredentials credentials, SearchType searchArea, ClientFields searchBy) => throw new NotSupportedException("stand-in host: SearchClients");
        IReadOnlyList<IStreet> IOperationService.SearchStreets(string searchValue, SearchType searchType, StreetFields searchBy, ICity city) => throw new NotSupportedException("stand-in host: SearchStreets");
        void IOperationService.SetDeliveryCustomerAuthorizedInIikoBiz(IDeliveryOrder deliveryOrder, ICredentials credentials) => throw new NotSupportedException("stand-in host: SetDeliveryCustomerAuthorizedInIikoBiz");
        void IOperationService.SetOrderType(IOrderType orderType, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: SetOrderType");
        void IOperationService.StartProductsCooking(IOrder order, IReadOnlyList<IOrderCookingItem> items, ICredentials credentials) => throw new NotSupportedException("stand-in host: StartProductsCooking");
        IDeliverySettings IOperationService.SymeVoDeliverySettings() => throw new NotSupportedException("stand-in host: SymeVoDeliverySettings");
        IClient IOperationService.TryGetClientById(Guid id) => throw new NotSupportedException("stand-in host: TryGetClientById");
        IClient IOperationService.TryGetClientByPhone(ICredentials credentials, string phone) => throw new NotSupportedException("stand-in host: TryGetClientByPhone");
        IClient IOperationService.TryGetClientByPhone(string phone, ICredentials credentials) => throw new NotSupportedException("stand-in host: TryGetClientByPhone");
        string IOperationService.TryGetCustomData(string key) => throw new NotSupportedException("stand-in host: TryGetCustomData");
        IDeliveryOrder IOperationService.TryGetDeliveryOrderById(Guid id) => throw new NotSupportedException("stand-in host: TryGetDeliveryOrderById");
        IReadOnlyList<IProductSize> IOperationService.TryGetDisabledSizesByProduct(IProduct product) => throw new NotSupportedException("stand-in host: TryGetDisabledSizesByProduct");
        IDiscountType IOperationService.TryGetDiscountTypeById(Guid id) => throw new NotSupportedException("stand-in host: TryGetDiscountTypeById");
        IMarketingSource IOperationService.TryGetMarketingSourceById(Guid id) => throw new NotSupportedException("stand-in host: TryGetMarketingSourceById");
        string IOperationService.TryGetOrderExternalDataByKey(IOrder order, string key) => order.TryGetOrderExternalDataByKey(key);
        IOrderType IOperationService.TryGetOrderTypeById(Guid id) => throw new NotSupportedException("stand-in host: TryGetOrderTypeById");
        IProductGroup IOperationService.TryGetParentByProduct(IProduct product) => State.Data.Products.FirstOrDefault(p => p.Id == product.Id)?.Group;
        IProductGroup IOperationService.TryGetParentByProductGroup(IProductGroup productGroup) => State.Data.Groups.FirstOrDefault(g => g.Id == productGroup.Id)?.ParentGroup;
        IPaymentType IOperationService.TryGetPaymentTypeById(Guid id) => throw new NotSupportedException("stand-in host: TryGetPaymentTypeById");
        IProductGroup IOperationService.TryGetProductGroupById(Guid id) => State.Data.Groups.FirstOrDefault(g => g.Id == id);
        byte[] IOperationService.TryGetProductGroupMenuImage(IProductGroup productGroup) => throw new NotSupportedException("stand-in host: TryGetProductGroupMenuImage");
        byte[] IOperationService.TryGetProductMenuImage(IProduct product) => throw new NotSupportedException("stand-in host: TryGetProductMenuImage");
        IProductSize IOperationService.TryGetProductSizeById(Guid id) => State.Data.Products.Where(p => p.ScaleInfo != null).SelectMany(p => p.ScaleInfo.SizeList).FirstOrDefault(s => s.Id == id);
        IReceiptPrinter IOperationService.TryGetReceiptChequePrinter(bool useFiscalRegister) => throw new NotSupportedException("stand-in host: TryGetReceiptChequePrinter");
        bool IOperationService.TryRemoveCustomData(string key) => throw new NotSupportedException("stand-in host: TryRemoveCustomData");
        void IOperationService.UpdatePaymentScreenButtonState(Guid buttonId, string caption, string iconGeometry, bool? isEnabled) => throw new NotSupportedException("stand-in host: UpdatePaymentScreenButtonState");
    }
}
