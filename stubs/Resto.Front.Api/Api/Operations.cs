// Stand-in for the front program's plugin API: the operation, notification and view services (called members only).
using System;
using System.Collections.Generic;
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
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        // users, credentials, permissions
        ICredentials GetCredentials();
        ICredentials GetDefaultCredentials();
        IUser GetUser(ICredentials credentials);
        IReadOnlyList<IUser> GetUsers();
        bool CheckPermissions(IUser user, IEnumerable<string> permissionCodes);

        // host
        IRestaurant GetHostRestaurant();
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IReadOnlyList<IPointOfSale> GetHostTerminalPointsOfSale();
        ITerminalSettings GetHostTerminalSettings();
        IDeliverySettings GetHostDeliverySettings();
        IDeliverySettings SymeVoDeliverySettings();
        IReadOnlyList<IRestaurantSection> GetRestaurantSections();
        IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup);
        IReadOnlyList<ITable> GetTables();
        IReadOnlyList<ICookingPlaceType> GetCookingPlaceTypes();
        IReadOnlyList<ITaxCategory> GetTaxCategories();
        IReceiptPrinter TryGetReceiptChequePrinter(bool useFiscalRegister);

        // menu
        IReadOnlyList<IProduct> GetAllProducts();
        IReadOnlyList<IProductGroup> GetProductGroups();
        IProductGroup GetProductGroupById(Guid id);
        IProductGroup TryGetProductGroupById(Guid id);
        IProductGroup TryGetParentByProduct(IProduct product);
        IProductGroup TryGetParentByProductGroup(IProductGroup productGroup);
        IReadOnlyList<IProductGroup> GetChildGroupsByProductGroup(IProductGroup productGroup);
        IReadOnlyList<IProduct> GetChildProductsByProductGroup(IProductGroup productGroup);
        IReadOnlyList<IProductSize> GetProductScaleSizes(IProductScale scale);
        IProductSize TryGetProductSizeById(Guid id);
        IReadOnlyList<IProductSize> GetDisabledSizesByProduct(IProduct product);
        IReadOnlyList<IProductSize> TryGetDisabledSizesByProduct(IProduct product);
        IReadOnlyList<Data.Organization.Sections.IRestaurantSection> GetIncludedInMenuSectionsByProduct(IProduct product);
        decimal GetPrice(IProduct product, IProductSize size, IPriceCategory priceCategory, DateTime time);
        IReadOnlyList<IGroupModifier> GetCommonGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<ISimpleModifier> GetCommonSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetSplittableGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<ISimpleModifier> GetSplittableSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
        Data.DataTransferObjects.HierarchicalMenu GetHierarchicalMenu();
        byte[] TryGetProductMenuImage(IProduct product);
        byte[] TryGetProductGroupMenuImage(IProductGroup productGroup);
        Dictionary<IProduct, decimal> GetProductsRemainingAmounts();
        Dictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts();

        // payment, order and discount types
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey);
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(IPaymentProcessor paymentProcessor);
        IPaymentType GetPaymentTypeById(Guid id);
        IPaymentType TryGetPaymentTypeById(Guid id);
        IReadOnlyList<IOrderType> GetOrderTypes();
        IOrderType TryGetOrderTypeById(Guid id);
        IReadOnlyList<IDiscountType> GetDiscountTypes();
        IDiscountType GetDiscountTypeById(Guid id);
        IDiscountType TryGetDiscountTypeById(Guid id);
        IMarketingSource TryGetMarketingSourceById(Guid id);

        // delivery, kitchen, clients
        IDeliveryOrder GetDeliveryOrderById(Guid id);
        IDeliveryOrder TryGetDeliveryOrderById(Guid id);
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted = false);
        IReadOnlyList<IDeliveryCancelCause> GetDeliveryCancelCauses();
        IKitchenOrder GetKitchenOrderById(Guid id);
        IClient GetClientById(Guid id);
        IClient TryGetClientById(Guid id);
        IClient TryGetClientByPhone(string phone, ICredentials credentials);
        IClient TryGetClientByPhone(ICredentials credentials, string phone);
        IReadOnlyList<IClient> SearchClients(string searchValue, ICredentials credentials, SearchType searchArea = SearchType.ExactMatch, ClientFields searchBy = ClientFields.Phone);
        IReadOnlyList<IClient> SearchClients(ICredentials credentials, string searchValue, SearchType searchArea = SearchType.ExactMatch, ClientFields searchBy = ClientFields.Phone);
        IReadOnlyList<IStreet> SearchStreets(string searchValue, SearchType searchType = SearchType.BySubString, StreetFields searchBy = StreetFields.Street, ICity city = null);

        // plugin's own data
        string TryGetCustomData(string key);
        void AddOrUpdateCustomData(string key, string data);
        bool TryRemoveCustomData(string key);
        string TryGetOrderExternalDataByKey(IOrder order, string key);

        // registrations
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder = false, FiscalPaymentTypeGroup fiscalPaymentTypeGroup = FiscalPaymentTypeGroup.UseExtension);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry = null);
        (Guid buttonId, IDisposable subscription) AddButtonToPaymentScreen(string header, bool showOkPopup, bool showCancelPopup,
            Action<(IOrder order, IOperationService os, IViewManager vm, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> onButtonPressDelegate, string iconPathData = null);
        (Guid buttonId, IDisposable subscription) AddButtonToPaymentScreen(string caption, bool? showInOperationLastButton, bool? sortWithOtherButtons,
            Action<(IOrder order, IOperationService os, IViewManager vm, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> callback, string imagePathData = null);
        void UpdatePaymentScreenButtonState(Guid buttonId, string caption = null, string iconGeometry = null, bool? isEnabled = null);
        bool TryEditCurrentPaymentScreen(Action<(IPaymentScreenUpdatedContext context, IOperationService os, IViewManager vm)> action);

        // cafe and personal sessions
        bool IsAllCafeSessionsOpen();
        bool IsAllCafeSessionsClosed();
        void OpenCafeSession(ICredentials credentials);
        void CloseCafeSession(ICredentials credentials);
        bool OpenPersonalSession(ICredentials credentials, IUser user = null);
        bool ClosePersonalSession(ICredentials credentials, IUser user = null);

        // one-call changes of an order (each is an edit session submitted at once)
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);
        void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials);
        void AddClientToOrder(IOrder order, IClient client, ICredentials credentials);
        void AddClientToOrder(ICredentials credentials, IOrder order, IClient client);
        void RemoveOrderClient(IOrder order, IClient client, ICredentials credentials);
        void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client);
        IPaymentItem AddExternalPaymentItem(decimal sum, bool readOnly, IPaymentItemAdditionalData data, IPaymentItemAdditionalData organizationPaymentDetails, IPaymentType paymentType, IOrder order, ICredentials applyingUser, string externalId = null);
        IPaymentItem AddExternalFiscalizedPaymentItem(decimal sum, IPaymentItemAdditionalData data, IPaymentType paymentType, IOrder order, ICredentials credentials);
        IPaymentItem AddPaymentItem(decimal sum, IPaymentItemAdditionalData data, IPaymentType paymentType, IOrder order, ICredentials credentials);
        void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void ChangePaymentItemSum(decimal sum, decimal? tipsSum, decimal? sumForFiscalization, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials);
        void PayOrder(IOrder order, bool printCheque, ICredentials credentials);
        void BillOrder(IOrder order, int? billNumber, ICredentials credentials);
        void CancelBill(IOrder order, ICredentials credentials);
        void CancelBill(ICredentials credentials, IOrder order);
        void DeleteOrder(IOrder order, ICredentials credentials);
        void MarkOrderAsTab(string tabName, IOrder order, ICredentials credentials);
        void PrintOrderItems(IOrder order, IReadOnlyList<IOrderCookingItem> items, ICredentials credentials);
        void StartProductsCooking(IOrder order, IReadOnlyList<IOrderCookingItem> items, ICredentials credentials);
        void SetOrderType(IOrderType orderType, IOrder order, ICredentials credentials);
        void ChangeOrderExternalNumber(string externalNumber, IOrder order, ICredentials credentials);
        void ChangeOrderOriginName(string originName, IOrder order, ICredentials credentials);
        void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItem item, IOrder order, ICredentials credentials);
        void AddDiscount(IDiscountType discountType, IOrder order, ICredentials credentials);
        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order, ICredentials credentials);
        void DeleteDiscount(IDiscountItem discountItem, IOrder order, ICredentials credentials);
        void DeleteDiscount(IDiscountType discountType, IOrder order, ICredentials credentials);
        void ChangeSelectiveDiscount(IReadOnlyList<IOrderProductItem> selectedItems, IOrder order, IDiscountType discountType, ICredentials credentials);
        void ChangeOrderIikoCard5Coupon(string coupon, IOrder order, ICredentials credentials);
        void ChangeOrderAppliedIikoCard5ManualConditions(IReadOnlyList<Guid> conditions, IOrder order, ICredentials credentials);
        void ChangeDeliveryPhone(string phone, IDeliveryOrder deliveryOrder, ICredentials credentials);
        void SetDeliveryCustomerAuthorizedInIikoBiz(IDeliveryOrder deliveryOrder, ICredentials credentials);
        void CancelNewDelivery(IDeliveryOrder deliveryOrder, IDeliveryCancelCause cause, string comment, ICredentials credentials);
        bool ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IReadOnlyList<IKitchenOrderCookingItem> items, IReadOnlyList<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status);

        // clients
        IClient CreateClient(Guid id, string name, IReadOnlyList<PhoneDto> phones, string cardNumber, DateTime? dateCreated, ICredentials credentials);
        void ChangeClientCardNumber(string cardNumber, IClient client, ICredentials credentials);
        void ChangeClientEmails(IReadOnlyList<EmailDto> emails, IClient client, ICredentials credentials);
        void ChangeClientIikoBizId(Guid? iikoBizId, IClient client, ICredentials credentials);
        void ChangeClientPhones(IReadOnlyList<PhoneDto> phones, IClient client, ICredentials credentials);
        void ChangeClientSurname(string surname, IClient client, ICredentials credentials);
    }

    public partial interface INotificationService
    {
        IObservable<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder { get; }
        IObservable<(IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService os, IViewManager viewManager)> BeforeDoCheque { get; }
        IObservable<(IOrder order, IUser user, IOperationService os, IViewManager viewManager)> BeforeOrderBill { get; }
        IObservable<(IOrder order, IReadOnlyCollection<IOrderCookingItem> cookingItems, IOperationService os, IViewManager viewManager)> BeforeServiceCheque { get; }
        IObservable<(IOrder order, IOperationService os, IViewManager viewManager)> ServiceChequePrinted { get; }
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionOpening { get; }
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionClosing { get; }
        IObservable<IUser> CurrentUserChanged { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
        IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged { get; }
        IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService os, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }
        IObservable<(IOrder order, Guid responsibleUserId, IUser user)> OrderStorned { get; }
        IObservable<(IPaymentScreenUpdatedContext context, IViewManager viewManager)> PaymentScreenUpdated { get; }
        IObservable<IProduct> ProductChanged { get; }
        IObservable<EntityChangedEventArgs<IProductGroup>> ProductGroupChanged { get; }
        IObservable<VoidValue> ProductsRemainingAmountsChanged { get; }
        IObservable<VoidValue> StopListProductsRemainingAmountsChanged { get; }
        IObservable<EntityChangedEventArgs<IReserve>> ReserveChanged { get; }
        IInterceptor<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager viewManager)> OrderEditCardSlided { get; }
        IInterceptor<(string barcode, IOrder order, IOperationService os, IViewManager viewManager)> OrderEditBarcodeScanned { get; }
    }

    /// <summary>A notification whose handler answers whether it handled the event.</summary>
    public interface IInterceptor<T>
    {
        IDisposable Subscribe(Func<T, bool> handler);
    }

    public partial interface IIntegrationService
    {
        string GetApplicationVersion();
        Data.Settings.IPluginSettings ObriRelSettings(Guid pluginId, Guid? terminalId = null);
        void UpdatePluginSettings(IEnumerable<Data.Settings.IPluginSettings> pluginsSettings);
    }
}

namespace Resto.Front.Api.UI
{
    public partial interface IViewManager
    {
        void ShowErrorPopup(string message);
        bool ShowYesNoPopup(string title, string message);
        bool ShowRetryCancelPopup(string title, string message, string retryButtonText = null, string cancelButtonText = null);
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex = -1);
        string ShowKeyboard(string caption, string initialText = "", bool isMultiline = false, int maxLength = int.MaxValue, bool capitalize = false);
        IInputDialogResult ShowExtendedKeyboardDialog(string caption, string defaultText = "", bool hideText = false, int maxLength = int.MaxValue, bool lockAlphabet = false,
            bool lockNumbers = false, bool shufflePositions = false, bool lockClear = false, string initialText = null, string keyBoardCharacterTable = null);
        IInputDialogResult ShowExtendedInputDialog(string title, string message, ExtendedInputDialogSettings settings);
    }

    public interface IInputDialogResult { }

    [Serializable]
    public partial class ExtendedInputDialogSettings
    {
        public bool EnableCardSlider { get; set; }
        public bool EnableBarcode { get; set; }
        public bool EnablePhone { get; set; }
        public bool EnableNumericString { get; set; }
        public bool EnableString { get; set; }
        public string TabTitleCardSlider { get; set; }
        public string TabTitleBarcode { get; set; }
        public string TabTitlePhone { get; set; }
        public string TabTitleNumericString { get; set; }
        public string TabTitleString { get; set; }
    }
}

namespace Resto.Front.Api
{
    public partial class BarcodeInputDialogResult : UI.IInputDialogResult { public string Barcode { get; set; } }
    public partial class PhoneInputDialogResult : UI.IInputDialogResult { public string PhoneNumber { get; set; } }
    public partial class CardInputDialogResult : UI.IInputDialogResult { public string Track1 { get; set; } public string Track2 { get; set; } public string Track3 { get; set; } public string FullCardTrack { get; set; } }
}
