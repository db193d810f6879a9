// Stand-in for the front program's plugin API: data interfaces (called members only).
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType { Created, Updated, Removed, Insert = Created, Added = Created, Update = Updated, Deleted = Removed }

    [Serializable]
    public class EntityChangedEventArgs<T> : EventArgs
    {
        public EntityChangedEventArgs(T entity, EntityEventType eventType) { Entity = entity; EventType = eventType; }
        public T Entity { get; }
        public EntityEventType EventType { get; }
    }

    public partial interface IEntity : Editors.Stubs.IEntityStub { new Guid Id { get; } }
}

namespace Resto.Front.Api.Data.Security
{
    public partial interface ICredentials { Guid UserId { get; } }
    public partial interface IUser : Data.Common.IEntity { string Name { get; } }
}

namespace Resto.Front.Api.Data.Assortment
{
    using Resto.Front.Api.Data.Common;

    public partial interface IProductGroup : IEntity { string Name { get; } IProductGroup Parent { get; } }
    public partial interface IProductSize : IEntity { string Name { get; } bool IsDefault { get; } }
    public partial interface IProductScale : IEntity { string Name { get; } IProductSize DefaultSize { get; } IReadOnlyList<IProductSize> Sizes { get; } }
    public partial interface IProduct : IEntity
    {
        string Name { get; }
        string Number { get; }
        decimal Price { get; }
        IProductGroup Parent { get; }
        IProductScale Scale { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    using Resto.Front.Api.Data.Assortment;
    using Resto.Front.Api.Data.Common;

    public enum OrderStatus { New, Bill, Closed, Deleted, DeletedEmpty }
    public enum OrderItemCourse { Unspecified = -1, Vip = 0, First = 1, Second = 2, Third = 3, Fourth = 4, NotSet = Unspecified, NOT_SET = Unspecified, Unknown = -2, Auto = -3 }

    public partial interface IOrderGuestItem : IEntity { string Name { get; } }

    public partial interface IOrderModifierItem : IEntity
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal Cost { get; }
        bool Deleted { get; }
    }

    public partial interface IOrderRootItem : IEntity
    {
        IOrderGuestItem Guest { get; }
        decimal Amount { get; }
        bool Deleted { get; }
        DateTime? PrintTime { get; }
    }

    public partial interface IOrderCookingItem : IOrderRootItem
    {
        decimal Price { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
    }

    public partial interface IOrderProductItem : IOrderCookingItem
    {
        IProduct Product { get; }
        IProductSize Size { get; }
        OrderItemCourse Course { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public partial interface IOrderCompoundItemComponent : IEntity
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal Cost { get; }
    }

    public partial interface IOrderCompoundItem : IOrderCookingItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public partial interface IOrder : IEntity
    {
        int Number { get; }
        OrderStatus Status { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        Guid? StornedOrderId { get; }
        DateTime OpenTime { get; }
        DateTime? CloseTime { get; }
    }

    public partial interface IDeliveryOrder : IOrder { }

    public enum WriteoffType { None, Cafe, Waiter, User, WithoutWriteoff = None }

    public partial interface IRemovalType : IEntity { string Name { get; } WriteoffType WriteoffType { get; } }

    [Serializable]
    public class WriteoffOptions
    {
        private WriteoffOptions(IRemovalType removalType, bool writeoff) { RemovalType = removalType; Writeoff = writeoff; }
        public IRemovalType RemovalType { get; }
        public bool Writeoff { get; }
        public static WriteoffOptions WithoutWriteoff(IRemovalType removalType) => new WriteoffOptions(removalType, false);
        public static WriteoffOptions WithWriteoff(IRemovalType removalType) => new WriteoffOptions(removalType, true);
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public partial interface IScreen { }
    public partial interface IOrderEditScreen : IScreen { Data.Orders.IOrder Order { get; } }
    public partial interface IPaymentScreen : IScreen { Data.Orders.IOrder Order { get; } }
}

namespace Resto.Front.Api.Exceptions
{
    [Serializable]
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message) { }
        protected ApiException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ConstraintViolationException : ApiException
    {
        public ConstraintViolationException(string message) : base(message) { }
        protected ConstraintViolationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EntityAlreadyInUseException : ApiException
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
        protected EntityAlreadyInUseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AuthenticationException : ApiException
    {
        public AuthenticationException(string message) : base(message) { }
        protected AuthenticationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InsufficientLicenseException : ApiException
    {
        public InsufficientLicenseException(string message) : base(message) { }
        protected InsufficientLicenseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}

namespace Resto.Front.Api.Exceptions
{
    [Serializable]
    public class EntityNotFoundException : ApiException
    {
        public EntityNotFoundException(string message) : base(message) { }
        protected EntityNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
