// Stand-in host (see README, stubs): the data interfaces' further members on the in-memory entities;
// what the host does not hold yet reads as empty.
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
    public partial class User
    {
        string IUser.Code => default;
    }

    public partial class ProductGroup
    {
        /// <summary>
        /// This stub throws NotSupportedException for the group's child groups and child products,
        /// unlike the Front API, whose IProductGroup returns the groups and products under the
        /// group.
        /// </summary>
        IReadOnlyList<IProductGroup> IProductGroup.GetChildGroups() => throw new NotSupportedException("stand-in host: GetChildGroups");
        IReadOnlyList<IProduct> IProductGroup.GetChildProducts() => throw new NotSupportedException("stand-in host: GetChildProducts");
        string IProductGroup.Number => default;
        IReadOnlyList<IProduct> IProductGroup.TryGetChildProducts() => throw new NotSupportedException("stand-in host: TryGetChildProducts");
        IProductGroup IProductGroup.TryGetParent() => ParentGroup;
    }

    public partial class ProductSize
    {
        string IProductSize.KitchenName => default;
        int IProductSize.MenuIndex => default;
    }

    public partial class Product
    {
        System.Drawing.Color? IProduct.BackgroundColor => default;
        IReadOnlyList<IBarcodeContainer> IProduct.BarcodeContainers => BarcodeList;
        bool IProduct.CanSetOpenPrice => CanSetOpenPrice;
        IProductCategory IProduct.Category => default;
        ICookingPlaceType IProduct.CookingPlaceType => default;
        OrderItemCourse IProduct.DefaultCourse => default;
        string IProduct.Description => Description;
        string IProduct.DescriptionForeign => default;
        TimeSpan? IProduct.ExpirationTime => default;
        string IProduct.FastCode => default;
        System.Drawing.Color? IProduct.FontColor => default;
        decimal IProduct.FoodValueCaloricity => default;
        decimal IProduct.FoodValueCarbohydrate => default;
        decimal IProduct.FoodValueFat => default;
        decimal IProduct.FoodValueProtein => default;
        string IProduct.ForeignName => default;
        string IProduct.FullName => default;
        IReadOnlyList<IRestaurantSection> IProduct.GetIncludedInMenuSections() => MenuSections;
        IReadOnlyList<ITemplatedModifierParams> IProduct.GetTemplatedModifiersParams() => throw new NotSupportedException("stand-in host: GetTemplatedModifiersParams");
        bool IProduct.HasMenuImage => default;
        bool IProduct.ImmediateCookingStart => default;
        bool IProduct.IsActive => IsActive;
        string IProduct.KitchenName => default;
        IMeasuringUnit IProduct.MeasuringUnit => MeasuringUnitInfo;
        string IProduct.MeasuringUnitName => Unit;
        int IProduct.MenuIndex => default;
        IOuterEconomicActivityNomenclatureCode IProduct.OuterEconomicActivityNomenclatureCode => Marking;
        RateSchedule IProduct.RateSchedule => default;
        ITaxCategory IProduct.TaxCategory => TaxCategoryInfo;
        ICompoundItemTemplate IProduct.Template => default;
        IReadOnlyList<IProductSize> IProduct.TryGetDisabledSizes() => NoDisabledSizes;
        IReadOnlyList<IRestaurantSection> IProduct.TryGetIncludedInMenuSections() => MenuSections;
        IProductGroup IProduct.TryGetParent() => Group;
        ProductType IProduct.Type => default;
        bool IProduct.UseBalanceForSell => UseBalanceForSell;
    }

    public partial class OrderModifierItem
    {
        IProductGroup IOrderModifierItem.ProductGroup => GroupInfo;
        decimal IOrderModifierItem.ResultSum => Cost;
        decimal? IOrderModifierItem.TaxPercent => ProductInfo?.TaxPercent;
    }

    public partial class OrderProductItem
    {
        IOrderItemComment IOrderCookingItem.Comment => OrderItemComment.Of(CommentText);
        decimal? IOrderProductItem.TaxPercent => ProductInfo?.TaxPercent;
        OrderItemStatus IOrderRootItem.Status => KitchenStatus switch
        {
            null => PrintTime.HasValue ? OrderItemStatus.CookingAllowed : WaitsCooking ? OrderItemStatus.NotCooking : OrderItemStatus.Added,
            KitchenOrderItemProcessingStatus.Idle => OrderItemStatus.CookingAllowed,
            KitchenOrderItemProcessingStatus.Processed => OrderItemStatus.Ready,
            KitchenOrderItemProcessingStatus.Served => OrderItemStatus.Served,
            _ => OrderItemStatus.Cooking
        };
        IUser IOrderRootItem.Waiter => default;
    }

    public partial class Order
    {
        IReadOnlyList<IAppliedDiscountItem> IOrder.AppliedDiscounts => CurrentDiscounts;
        IUser IOrder.Cashier => CashierUser;
        IReadOnlyList<IOrderCombo> IOrder.Combos => ComboList;
        IReadOnlyList<Guid> IOrder.CustomerIds => ClientList.Select(c => c.Id).ToList();
        IReadOnlyList<IDiscountItem> IOrder.Discounts => CurrentDiscounts;
        IReadOnlyList<IOrderDonationItem> IOrder.Donations => new IOrderDonationItem[0];
        int IOrder.EstimatedGuestsCount => default;
        string IOrder.ExternalNumber => ExternalNumberValue;
        IOrderType IOrder.OrderType => OrderTypeInfo ?? DefaultOrderType;
        string IOrder.OriginName => OriginNameValue;
        IReadOnlyList<ITable> IOrder.Tables => OrderTables;
        string IOrder.TryGetOrderExternalDataByKey(string key) => TryGetExternalData(key, PluginDomain.Current?.PluginName);
        IUser IOrder.Waiter => WaiterUser;
    }
}
