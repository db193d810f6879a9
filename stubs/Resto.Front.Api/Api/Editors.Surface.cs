// Stand-in for the front program's plugin API: the rest of the edit session (called members only,
// written from the plugins' calls). An entity already in an order counts as its stub, so a call takes
// either the entity read from the order or the stub made earlier in the same session.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Data.Common
{
    public partial interface IEntity : IEntityStub { }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public partial interface INewOrderStub : IOrderStub { }
    public partial interface IDeliveryOrderStub : IOrderStub { }
    public partial interface INewDeliveryOrderStub : IDeliveryOrderStub { }
    public partial interface INewOrderProductItemStub : IOrderProductItemStub, INewOrderRootItemStub { }
    public partial interface INewOrderItemStub : INewOrderProductItemStub { }
    public partial interface INewOrderCompoundItemStub : IOrderCompoundItemStub, INewOrderRootItemStub { }
    public partial interface INewOrderCompoundItemComponentStub : IOrderCompoundItemComponentStub, INewEntityStub { }
    public partial interface IOrderModifierItemStub : IEntityStub { }
    public partial interface INewOrderModifierItemStub : IOrderModifierItemStub, INewEntityStub { }
    public partial interface INewClientStub : IClientStub, INewEntityStub { }
    public partial interface IOrderComboStub : IEntityStub { }
    public partial interface INewOrderComboStub : IOrderComboStub, INewEntityStub { }
    public partial interface INewPaymentItemStub : INewEntityStub { }
}

namespace Resto.Front.Api.Data.Orders
{
    public partial interface IOrder : IOrderStub { }
    public partial interface IDeliveryOrder : IDeliveryOrderStub { }
    public partial interface IOrderGuestItem : IOrderGuestItemStub { }
    public partial interface IOrderCookingItem : IOrderCookingItemStub { }
    public partial interface IOrderProductItem : IOrderProductItemStub { }
    public partial interface IOrderCompoundItem : IOrderCompoundItemStub { }
    public partial interface IOrderCompoundItemComponent : IOrderCompoundItemComponentStub { }
    public partial interface IOrderModifierItem : IOrderModifierItemStub { }
    public partial interface IOrderCombo : IOrderComboStub { }

    /// <summary>A value of an order's external data and whether the front shows it.</summary>
    [Serializable]
    public class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic) { Value = value; IsPublic = isPublic; }
        public string Value { get; }
        public bool IsPublic { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public partial interface IClient : IClientStub { }

    [Serializable]
    public class AddressDto
    {
        public Guid StreetId { get; set; }
        public string House { get; set; }
        public string Building { get; set; }
        public string Flat { get; set; }
        public string Entrance { get; set; }
        public string Floor { get; set; }
        public string Doorphone { get; set; }
        public string AdditionalInfo { get; set; }
    }
}

namespace Resto.Front.Api.Editors
{
    public partial interface ISubmittedEntities
    {
        IOrderProductItem Get(INewOrderProductItemStub stub);
        IOrderCompoundItem Get(INewOrderCompoundItemStub stub);
        IOrderRootItem Get(INewOrderRootItemStub stub);
        IOrderGuestItem Get(INewOrderGuestItemStub stub);
    }

    public partial interface IEntitiesMap : ISubmittedEntities { }

    public partial interface IEditSession
    {
        /// <summary>Whether anything was changed in this session yet.</summary>
        bool HasChanges { get; }

        INewOrderGuestItemStub AddOrderGuest(string name, IOrderStub order);
        void RenameOrderGuest(Guid guestId, string name, IOrderStub order);
        void SetOrderType(IOrderType orderType, IOrderStub order);
        void ChangeOrderOriginName(string originName, IOrderStub order);

        INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size, OrderItemCourse course = OrderItemCourse.Unspecified);
        INewOrderCompoundItemComponentStub AddPrimaryComponent(IProduct product, IOrderStub order, IOrderCompoundItemStub compoundItem, decimal? price = null);
        INewOrderModifierItemStub AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup = null, IOrderStub orderStub = null,
            IEntityStub orderItemStub = null, IOrderModifierItemStub parentModifier = null, decimal? price = null);
        INewOrderModifierItemStub AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup = null, IOrderStub orderStub = null,
            IOrderCompoundItemStub cookingItemCompound = null, IOrderModifierItemStub parentModifier = null, decimal? price = null);
        INewOrderModifierItemStub AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup = null, IOrderStub orderStub = null,
            IOrderCompoundItemComponentStub primaryComponent = null, IOrderModifierItemStub parentModifier = null, decimal? price = null);
        void ChangeOrderModifierItemAmount(decimal amount, IOrderStub order, IOrderCookingItemStub item, IOrderModifierItemStub modifier);
        void DeleteOrderModifierItem(IOrderStub order, IOrderCookingItemStub item, IOrderModifierItemStub modifier);
        void DeletePrintedOrderModifierItem(string comment, WriteoffOptions writeoffOptions, IOrderStub order, IOrderCookingItemStub item, IOrderModifierItemStub modifier);

        void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, IOrderStub order);
        void ChangeOrderCookingItemSize(IProductSize size, IOrderCookingItemStub item, IOrderStub order);
        void ChangeOrderItemComment(string comment, IOrderStub order, IOrderCookingItemStub item);
        void ChangeOrderItemMarkingCode(string markingCode, IOrderStub order, IOrderProductItemStub item);

        void AddOrderExternalData(string key, string value, bool scWideSession, IOrderStub orderPredicate);
        void AddOrderExternalData(string key, ExternalDataItem item, IOrderStub order);
        void DeleteOrderExternalData(string key, IOrderStub order);

        void AddDiscount(IDiscountType discountType, IOrderStub order);
        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrderStub order);
        void DeleteDiscount(IDiscountItem discountItem, IOrderStub order);
        void ChangeSelectiveDiscount(IReadOnlyList<(Guid orderItemId, decimal discountSum)> discountSums, IDiscountType discountType, IOrderStub order);

        INewOrderComboStub AddOrderCombo(Guid id, string name, int amount, decimal price, Guid sourceActionId, Guid programId,
            IReadOnlyDictionary<Guid, IOrderCookingItemStub> itemsByGroups, IOrderStub order, IOrderGuestItemStub guest);
        void ChangeComboAmount(int amount, IOrderCombo combo, IOrderStub order);
        void DeleteOrderCombo(IOrderCombo combo, IOrderStub order);

        INewClientStub CreateClient(Guid id, string name, IReadOnlyList<PhoneDto> phones, string cardNumber, DateTime? dateCreated);
        void AddClientToOrder(IClientStub client, IOrderStub order);
        INewDeliveryOrderStub CreateDeliveryOrder(int? number, DateTime createTime, string phone, AddressDto address, DateTime? expectedDeliverTime,
            IOrderType orderType, IClientStub client, IUser user = null, string comment = null, bool isSelfService = false);
        void ChangeDeliveryConfirmTime(DateTime? confirmTime, IDeliveryOrderStub deliveryOrder);
        void ChangeDeliveryExpectedDeliverTime(DateTime? expectedDeliverTime, IDeliveryOrderStub deliveryOrder);
        void ChangeDeliveryMarketingSource(IDeliveryOrderStub deliveryOrder, IMarketingSource marketingSource);
    }
}
