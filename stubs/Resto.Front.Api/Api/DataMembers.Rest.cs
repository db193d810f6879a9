// Stand-in for the front program's plugin API: further members of the data interfaces the plugins
// read (called members only, written from the plugins' calls).
using System;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Security
{
    public partial interface IUser { bool IsSessionOpen { get; } string CellPhone { get; } }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface IProductGroup { bool HasMenuImage { get; } }
}

namespace Resto.Front.Api.Data.Orders
{
    public partial interface IOrderCookingItem { Assortment.IProductSize Size { get; } }
    public partial interface IOrderDonationItem { IPaymentType Type { get; } }
    public partial interface IDiscountType { bool Deleted { get; } bool IsAutomatic { get; } bool CanApplySelectively { get; } bool DiscountByFlexibleSum { get; } }
}

namespace Resto.Front.Api.Data.Organization
{
    public partial interface IOrderType { bool IsActive { get; } }
    public partial interface IRestaurant { Guid DepartmentId { get; } bool IsRoundingDownOrderSum { get; } IAddressShowTypeSettings AddressShowTypeSettings { get; } }
    public interface IAddressShowTypeSettings { bool UseNewFormat { get; } }
    public partial interface ITerminalsGroup { ITerminal MainTerminal { get; } }
    public partial interface ITerminalSettings { bool IsMainTerminal { get; } }
    public partial interface IDeliverySettings { TimeSpan DefaultSelfServiceDeliveryDuration { get; } TimeSpan? SelfServiceDeliveryDuration { get; } }
    public partial interface IPointOfSale { ICashRegister CashRegister { get; } }
    public interface ICashRegister { int Number { get; } }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public partial interface IRestaurantSection { ITerminalsGroup TerminalsGroup { get; } }
    public partial interface ITable { IRestaurantSection RestaurantSection { get; } }
}

namespace Resto.Front.Api.Data.Brd
{
    public partial interface IDeliveryAddress { string Building { get; } string AdditionalInfo { get; } }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public partial interface IKitchenOrderCookingItem { bool Deleted { get; } }
    public partial interface IKitchenOrderProductItem : IKitchenOrderCookingItem { }
    public partial interface IKitchenOrderCompoundItem : IKitchenOrderCookingItem { }
}
