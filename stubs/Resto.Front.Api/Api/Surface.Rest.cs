// Stand-in for the front program's plugin API: further types and members the plugins name (called
// members only, written from the plugins' calls).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Exceptions
{
    /// <summary>Thrown by a payment processor when the cashier cancelled the payment action.</summary>
    [Serializable]
    public class PaymentActionCancelledException : ApiException
    {
        public PaymentActionCancelledException() : base("The payment action was cancelled.") { }
        public PaymentActionCancelledException(string message) : base(message) { }
        protected PaymentActionCancelledException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}

namespace Resto.Front.Api
{
    [Serializable] public class DecimalInputDialogResult : UI.IInputDialogResult { public decimal Decimal { get; set; } }
    [Serializable] public class StringInputDialogResult : UI.IInputDialogResult { public string Result { get; set; } }

    public partial interface IOperationService
    {
        void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials);
        void ChangeSelectiveDiscount(IReadOnlyList<(Guid orderItemId, decimal discountSum)> discountSums, IOrder order, IDiscountType discountType, ICredentials credentials);
        void ChangeOrderItemMarkingCode(string markingCode, IOrder order, IOrderProductItem item, ICredentials credentials);
        void ChangeOrderModifierItemMarkingCode(string markingCode, IOrder order, IOrderModifierItem item, ICredentials credentials);
        void SkipScanningOrderItemMarkingCode(IOrder order, IOrderProductItem item, ICredentials credentials);
        bool Print(Data.Print.IPrinterQueueRef printer, Data.Print.Document document, bool throwOnError);
    }
}

namespace Resto.Front.Api.UI
{
    public enum ButtonWidth { Standard, Single, Medium, Long, LongWide, Third, SmallDouble, ExtraWide, Full }

    public partial interface IViewManager
    {
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, ButtonWidth buttonWidth, string description = null);
    }

    public partial class ExtendedInputDialogSettings
    {
        public Data.View.NumericInputMode NumericInputMode { get; set; }
        public decimal? MaxDecimalValue { get; set; }
        public decimal? DefaultDecimalValue { get; set; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public enum NumericInputMode { Default, Numeric, Decimal, DecimalAndText, AllPositiveNumbers }
}

namespace Resto.Front.Api.Data.Payments
{
    /// <summary>What an external payment carries: the plugin's own data.</summary>
    [Serializable]
    public class ExternalPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    /// <summary>The organisation a payment is made to.</summary>
    [Serializable]
    public class OrganizationDetailsInfo : IPaymentItemAdditionalData { }
}

namespace Resto.Front.Api.Data.Discounts
{
    public interface IDiscount : Common.IEntity { }
}

namespace Resto.Front.Api.Data.DataTransferObjects
{
    /// <summary>The menu's groups and products as the front shows them.</summary>
    [Serializable]
    public class HierarchicalMenu : IHierarchicalMenu
    {
        public HierarchicalMenu(IReadOnlyList<IProductGroup> productGroups, IReadOnlyList<IProduct> products) { ProductGroups = productGroups; Products = products; }
        public IReadOnlyList<IProductGroup> ProductGroups { get; }
        public IReadOnlyList<IProduct> Products { get; }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static partial class ServiceProviderExtensions
    {
        public static T GetService<T>(IServiceProvider serviceProvider) => (T)serviceProvider.GetService(typeof(T));
    }
}

// Namespaces the plugins import without using a type from them.
namespace Resto.Front.Api.Data.Olap { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Data.Operations { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Data.DynamicSchema { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Data.Patterns { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Data.Views { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Json { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Serialization { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Events { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Disposables { internal static class NamespacePlaceholder { } }
namespace Resto.Front.Api.Helpers { public static class Throw { } }
