// Stand-in for the front program's plugin API: members of the data interfaces the plugins read (called members only).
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
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;

namespace Resto.Front.Api.Data.Security
{
    public partial interface IUser { string Code { get; } }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface IProductGroup
    {
        string Number { get; }
        IProductGroup TryGetParent();
        IReadOnlyList<IProductGroup> GetChildGroups();
        IReadOnlyList<IProduct> GetChildProducts();
        IReadOnlyList<IProduct> TryGetChildProducts();
    }
    public partial interface IProductSize { string KitchenName { get; } int MenuIndex { get; } }
    public partial interface IProduct
    {
        ProductType Type { get; }
        string FullName { get; }
        string ForeignName { get; }
        string KitchenName { get; }
        string Description { get; }
        string DescriptionForeign { get; }
        string FastCode { get; }
        bool IsActive { get; }
        bool CanSetOpenPrice { get; }
        bool HasMenuImage { get; }
        bool ImmediateCookingStart { get; }
        bool UseBalanceForSell { get; }
        int MenuIndex { get; }
        TimeSpan? ExpirationTime { get; }
        System.Drawing.Color? BackgroundColor { get; }
        System.Drawing.Color? FontColor { get; }
        decimal FoodValueCaloricity { get; }
        decimal FoodValueCarbohydrate { get; }
        decimal FoodValueFat { get; }
        decimal FoodValueProtein { get; }
        string MeasuringUnitName { get; }
        IMeasuringUnit MeasuringUnit { get; }
        OrderItemCourse DefaultCourse { get; }
        IProductCategory Category { get; }
        ITaxCategory TaxCategory { get; }
        ICookingPlaceType CookingPlaceType { get; }
        IOuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; }
        RateSchedule RateSchedule { get; }
        ICompoundItemTemplate Template { get; }
        IReadOnlyList<IBarcodeContainer> BarcodeContainers { get; }
        IProductGroup TryGetParent();
        IReadOnlyList<IProductSize> TryGetDisabledSizes();
        IReadOnlyList<IRestaurantSection> GetIncludedInMenuSections();
        IReadOnlyList<IRestaurantSection> TryGetIncludedInMenuSections();
        IReadOnlyList<ISimpleModifier> GetSimpleModifiers(IPriceCategory priceCategory = null);
        IReadOnlyList<IGroupModifier> GetGroupModifiers(IPriceCategory priceCategory = null);
        IReadOnlyList<ITemplatedModifierParams> GetTemplatedModifiersParams();
    }
    public partial interface IBarcodeContainer { string Barcode { get; } }
    public partial interface IChildModifier { IProduct Product { get; } int DefaultAmount { get; } int MinimumAmount { get; } int MaximumAmount { get; } int FreeOfChargeAmount { get; } }
    public partial interface ISimpleModifier { IProduct Product { get; } int DefaultAmount { get; } int MinimumAmount { get; } int MaximumAmount { get; } int FreeOfChargeAmount { get; } int MenuIndex { get; } }
    public partial interface IGroupModifier { IProductGroup ProductGroup { get; } IReadOnlyList<IChildModifier> Items { get; } int MinimumAmount { get; } int MaximumAmount { get; } int FreeOfChargeAmount { get; } int MenuIndex { get; } }
    public partial interface ITemplatedModifierParams { IProduct Product { get; } IProductGroup ProductGroup { get; } int DefaultAmount { get; } int? MinimumAmount { get; } int? MaximumAmount { get; } int FreeOfChargeAmount { get; } }
    public partial interface IProductCategory { string Name { get; } }
    public partial interface ICompoundItemTemplate
    {
        IReadOnlyList<IGroupModifier> GetCommonGroupModifiers(IPriceCategory priceCategory);
        IReadOnlyList<ISimpleModifier> GetCommonSimpleModifiers(IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetSplittableGroupModifiers(IPriceCategory priceCategory);
        IReadOnlyList<ISimpleModifier> GetSplittableSimpleModifiers(IPriceCategory priceCategory);
    }
    public interface IMeasuringUnit : IEntity { string Name { get; } }
    public interface ICookingPlaceType : IEntity { string Name { get; } }
    public interface IHierarchicalMenu { IReadOnlyList<IProductGroup> ProductGroups { get; } IReadOnlyList<IProduct> Products { get; } }
}

namespace Resto.Front.Api.Data.Taxes
{
    public partial interface ITaxCategory { string Name { get; } decimal? VatPercent { get; } }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderItemStatus { Added, CookingAllowed, Cooking, NotCooking, NotCooked, PrintedNotCooking, Ready, Served }

    public partial interface IOrder
    {
        string OriginName { get; }
        string ExternalNumber { get; }
        DateTime? BillTime { get; }
        int EstimatedGuestsCount { get; }
        IUser Waiter { get; }
        IUser Cashier { get; }
        IOrderType OrderType { get; }
        Guid? LastChangedTerminalId { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IDiscountItem> Discounts { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IReadOnlyList<IOrderCombo> Combos { get; }
        IReadOnlyList<IOrderDonationItem> Donations { get; }
        IIikoCard51Info IikoCard51Info { get; }
        string TryGetOrderExternalDataByKey(string key);
    }
    public partial interface IOrderRootItem { OrderItemStatus Status { get; } IUser Waiter { get; } }
    public partial interface IOrderCookingItem { IOrderItemComment Comment { get; } }
    public interface IOrderItemComment { string Comment { get; } }
    public partial interface IOrderProductItem { decimal? TaxPercent { get; } }
    public partial interface IOrderModifierItem { IProductGroup ProductGroup { get; } decimal ResultSum { get; } decimal? TaxPercent { get; } }
    public partial interface IOrderCompoundItemComponent { IReadOnlyList<IOrderModifierItem> Modifiers { get; } decimal ResultSum { get; } decimal? TaxPercent { get; } }
    public partial interface IOrderCompoundItem
    {
        IProduct Product { get; }
        IProductSize Size { get; }
        IReadOnlyList<IGroupModifier> AvailableCommonGroupModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableCommonSimpleModifiers { get; }
    }
    public partial interface IOrderServiceItem { IProduct Service { get; } decimal? TaxPercent { get; } }
    public partial interface IOrderCombo { string Name { get; } int Amount { get; } Assortment.IProductSize Size { get; } decimal Price { get; } Guid SourceActionId { get; } Guid ProgramId { get; } Guid GuestId { get; } IReadOnlyDictionary<Guid, Guid> OrderRootItemsByGroups { get; } }
    public partial interface IDiscountType { string Name { get; } bool IsActive { get; } }
    public partial interface IDiscountItem : IEntity { IDiscountType DiscountType { get; } }
    public partial interface IAppliedDiscountItem { IDiscountItem Discount { get; } decimal DiscountSum { get; } bool IsRounding { get; } IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; } }
    public partial interface IPriceCategory { string Name { get; } }
    public partial interface IOrderDonationItem : IEntity { decimal Sum { get; } }
    public interface IIikoCard51Info { IIikoCard51Coupon Coupon { get; } }
    public interface IIikoCard51Coupon { string Number { get; } }
    public enum OrderServiceType { Common, DeliveryByCourier, DeliveryByClient }

    public partial interface IDeliveryOrder
    {
        int DeliveryId { get; }
        DeliveryStatus DeliveryStatus { get; }
        IDeliveryAddress Address { get; }
        IClient Client { get; }
        string Comment { get; }
        IUser Courier { get; }
        DateTime CreateTime { get; }
        DateTime ExpectedDeliverTime { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes { Common, DeliveryByCourier, DeliveryByClient, CommonOrder = Common, Delivery = DeliveryByCourier }
    public partial interface IOrderType { string Name { get; } OrderServiceTypes OrderServiceType { get; } bool IsDefaultForServiceType { get; } }
    public partial interface IRestaurant { string Name { get; } }
    public partial interface ITerminal { string Name { get; } }
    public partial interface ITerminalsGroup { string Name { get; } ITable DefaultTable { get; } }
    public partial interface IPointOfSale { string Name { get; } }
    public partial interface ITerminalSettings { bool IsMainCashDesk { get; } System.Globalization.CultureInfo Culture { get; } }
    public partial interface IDeliverySettings { int DefaultDeliveryDurationInMinutes { get; } }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public partial interface ITable { int Number { get; } string Name { get; } bool IsActive { get; } IRestaurantSection Section { get; } }
    public partial interface IRestaurantSection { string Name { get; } IReadOnlyList<ITable> Tables { get; } }
}

namespace Resto.Front.Api.Data.Payments
{
    public partial interface IPaymentType { string Name { get; } PaymentTypeKind Kind { get; } bool IsEnabled { get; } bool IsHidden { get; } bool IsCombinable { get; } bool PrintCheque { get; } bool ProcessAsDiscount { get; } bool FiscalizeAsDiscount { get; } }
    public partial interface IPaymentItem
    {
        decimal Sum { get; }
        IPaymentType Type { get; }
        PaymentStatus Status { get; }
        bool IsPrepay { get; }
        bool IsExternal { get; }
        IPaymentItemAdditionalData AdditionalData { get; }
        ICurrencyInfo CurrencyInfo { get; }
    }
    public interface ICurrencyInfo { string IsoName { get; } decimal Rate { get; } }
    public partial interface IPaymentDataContext
    {
        void SetInfoForReports(string info, string additionalInfo);
        void SetRollbackData(string data);
        void SetCustomData(string data);
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public partial interface IClient
    {
        string Name { get; }
        string Surname { get; }
        string CardNumber { get; }
        Guid IikoBizId { get; }
        IReadOnlyList<IPhone> Phones { get; }
        IReadOnlyList<IEmail> Emails { get; }
    }
    public interface IPhone { string Value { get; } bool IsMain { get; } }
    public interface IEmail { string Value { get; } bool IsMain { get; } }
    public partial class PhoneDto { public string PhoneValue { get; set; } public bool IsMain { get; set; } }
    [Serializable] public class EmailDto { public string EmailValue { get; set; } public bool IsMain { get; set; } }
    public partial interface IReserve { IClient Client { get; } IOrder Order { get; } string CancelReason { get; } }
    public partial interface IDeliveryAddress { string Line1 { get; } IStreet Street { get; } string House { get; } string Flat { get; } string Comment { get; } }
    public interface IStreet : IEntity { string Name { get; } ICity City { get; } }
    public interface ICity : IEntity { string Name { get; } }
    public interface IMarketingSource : IEntity { string Name { get; } }
    public interface IDeliveryCancelCause : IEntity { string Name { get; } }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType { ExactMatch, BySubString, Weak, Like, Accurate = ExactMatch, EXACT = ExactMatch }
    [Flags] public enum ClientFields { None = 0, Name = 1, Phone = 2, Card = 4, Email = 8, MagneticCard = 16, Barcode = 32, UserPhone = Phone, PHONE = Phone, CARD_NUMBER = Card, BARCODE = Barcode }
    [Flags] public enum StreetFields { None = 0, Street = 1, Search = 2 }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public partial interface IKitchenOrder { int Number { get; } Guid BaseOrderId { get; } string OriginName { get; } ITable Table { get; } IReadOnlyList<IKitchenOrderCookingItem> Items { get; } }
    public partial interface IKitchenOrderCookingItem { Guid BaseOrderItemId { get; } KitchenOrderItemProcessingStatus ProcessingStatus { get; } IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; } }
    public partial interface IKitchenOrderModifierItem { Guid BaseOrderModifierId { get; } KitchenOrderItemProcessingStatus ProcessingStatus { get; } }
}

namespace Resto.Front.Api.OperationContexts
{
    public partial interface IPaymentScreenUpdatedContext { Guid OrderId { get; } IReadOnlyList<IPaymentItem> Payments { get; } }
}

namespace Resto.Front.Api.Editors
{
    public partial interface ISubmittedEntities
    {
        IOrder Get(Stubs.IOrderStub stub);
        IOrderProductItem Get(Stubs.IOrderProductItemStub stub);
        IClient Get(Stubs.IClientStub stub);
    }
}
