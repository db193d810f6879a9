// Stand-in for the front program's plugin API: types the plugins name (called members only).
using System;
using System.Collections.Generic;

namespace Resto.Front.Api
{
    public interface IReceiptPrinter : Data.Print.IPrinterQueueRef { }
}

namespace Resto.Front.Api.Data.Payments
{
    public partial interface IPaymentItem : Common.IEntity { }
    public partial interface IPaymentType : Common.IEntity { }
    public partial interface IPaymentDataContext { }
    public partial interface IPaymentItemAdditionalData { }
    public enum PaymentTypeKind { Unknown, Cash, Card, Credit, Voucher, Writeoff }
    public enum PaymentStatus { New, Wait, Processed, Paid, Payout }
    public enum FiscalPaymentTypeGroup { UseExtension, Cash, NonCash }
}

namespace Resto.Front.Api.Data.Organization
{
    public partial interface IPointOfSale : Common.IEntity { }
    public partial interface IOrderType : Common.IEntity { }
    public partial interface IRestaurant : Common.IEntity { }
    public partial interface ITerminal : Common.IEntity { }
    public partial interface ITerminalsGroup : Common.IEntity { }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public partial interface ITable : Common.IEntity { }
    public partial interface IRestaurantSection : Common.IEntity { }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface IBarcodeContainer { }
    public partial interface IChildModifier { }
    public partial interface IGroupModifier { }
    public partial interface ISimpleModifier { }
    public partial interface ITemplatedModifierParams { }
    public partial interface IProductCategory : Common.IEntity { }
    public partial interface ICompoundItemTemplate : Common.IEntity { }
    public enum ProductType { Dish, Goods, Modifier, Service, Rate, DISH = Dish, GOODS = Goods, MODIFIER = Modifier, SERVICE = Service, RATE = Rate }
    [Serializable] public class RateSchedule { }
    [Serializable] public partial class ProductAndSize { }
}

namespace Resto.Front.Api.Data.Orders
{
    public partial interface IAppliedDiscountItem { }
    public partial interface IDiscountItem { }
    public partial interface IOrderServiceItem : IOrderCookingItem { }
    public partial interface IOrderCombo : Common.IEntity { }
    public partial interface IDiscountType : Common.IEntity { }
    public partial interface IPriceCategory : Common.IEntity { }
}

namespace Resto.Front.Api.Data.Brd
{
    public partial interface IClient : Common.IEntity { }
    public partial interface IReserve : Common.IEntity { }
    [Serializable] public partial class PhoneDto { }
    public enum DeliveryStatus { Unconfirmed, New, Waiting, OnWay, Delivered, Closed, Cancelled, Failed, Complete, Denied, CANCELLED = Cancelled }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public partial interface INewEntityStub : IEntityStub { }
    public partial interface IOrderStub : IEntityStub { }
    public partial interface INewOrderRootItemStub : INewEntityStub { }
    public partial interface IOrderGuestItemStub : IEntityStub { }
    public partial interface INewOrderGuestItemStub : IOrderGuestItemStub, INewEntityStub { }
    public partial interface IOrderCookingItemStub : IEntityStub { }
    public partial interface IOrderProductItemStub : IOrderCookingItemStub { }
    public partial interface IOrderCompoundItemStub : IOrderCookingItemStub { }
    public partial interface IOrderCompoundItemComponentStub : IEntityStub { }
    public partial interface IClientStub : IEntityStub { }
    public partial interface INewDeliveryOrderStub : INewOrderStub { }
}

namespace Resto.Front.Api.Editors
{
    public partial interface ISubmittedEntities { }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public partial interface IKitchenOrder : Common.IEntity { }
    public partial interface IKitchenOrderCookingItem : Common.IEntity { }
    public partial interface IKitchenOrderModifierItem : Common.IEntity { }
    public enum KitchenOrderItemProcessingStatus { Idle, Processing1, Processing2, Processing3, Processing4, Processed, Served, Processing = Processing1 }
}

namespace Resto.Front.Api.OperationContexts
{
    public partial interface INavigatingToPaymentScreenOperationContext { }
    public partial interface IPaymentScreenUpdatedContext { }
}

namespace Resto.Front.Api.Devices
{
    public partial interface ICashRegisterInfo { }
}

namespace Resto.Front.Api.Data.Device
{
    [Serializable] public partial class BeforeDoCheckActionResult { }
    [Serializable] public class CashRegisterChequeExtensions { }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    [Serializable] public partial class ChequeTask { }
    [Serializable] public partial class ChequeSale { }
    [Serializable] public partial class Ffd12ChequeSaleData { }
}

namespace Resto.Front.Api.Data.Device.Results
{
    [Serializable] public class PostResult { }
}

namespace Resto.Front.Api.Data.View
{
}

namespace Resto.Front.Api.Data.Taxes
{
    public partial interface ITaxCategory : Common.IEntity { }
}

namespace Resto.Front.Api.Data.Cheques
{
    [Serializable] public partial class ShortenedChequeExtensions { }
}

namespace Resto.Front.Api.Data.Common
{
    [Serializable] public struct VoidValue { }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class UsedImplicitlyAttribute : Attribute { public UsedImplicitlyAttribute() { } public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) { TargetFlags = targetFlags; } public ImplicitUseTargetFlags TargetFlags { get; } }
    [Flags] public enum ImplicitUseTargetFlags { Default = 1, Itself = Default, Members = 2, WithMembers = Itself | Members }
    [AttributeUsage(AttributeTargets.Parameter)] public sealed class InstantHandleAttribute : Attribute { }
}

namespace Resto.Front.Api
{
    [Serializable] public partial class BarcodeInputDialogResult { }
    [Serializable] public partial class PhoneInputDialogResult { }
    [Serializable] public partial class CardInputDialogResult { }
}
