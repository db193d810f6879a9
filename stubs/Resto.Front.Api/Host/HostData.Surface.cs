// Stand-in host (see README, stubs): the rest of the host data read from HostData.json — restaurant,
// terminal group with its sections and tables, terminals, points of sale, payment, order and discount
// types, price categories — and the operation service's reads of them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Host
{
    public partial class HostData
    {
        public Restaurant Restaurant = new Restaurant();
        public List<TerminalsGroup> TerminalGroups = new List<TerminalsGroup>();
        /// <summary>The first one is the terminal this host runs as.</summary>
        public List<Terminal> Terminals = new List<Terminal>();
        public List<PointOfSale> PointsOfSale = new List<PointOfSale>();
        public List<PaymentType> PaymentTypes = new List<PaymentType>();
        public List<OrderType> OrderTypes = new List<OrderType>();
        public List<DiscountType> DiscountTypes = new List<DiscountType>();
        public List<PriceCategory> PriceCategories = new List<PriceCategory>();

        public Terminal HostTerminal => Terminals.FirstOrDefault();
        public TerminalsGroup HostGroup => TerminalGroups.FirstOrDefault(g => g.Id == HostTerminal?.GroupId) ?? TerminalGroups.FirstOrDefault();
        public IEnumerable<RestaurantSection> Sections => TerminalGroups.SelectMany(g => g.SectionList);
        public IEnumerable<Table> AllTables => Sections.SelectMany(s => s.TableList);

        /// <summary>The one OnDeserialized callback of HostData (JSON load and copies to plugin domains): links the entities.</summary>
        [OnDeserialized]
        internal void LinkHostData(StreamingContext context)
        {
            foreach (var group in TerminalGroups)
            {
                group.PriceCategoryInfo = PriceCategories.FirstOrDefault(c => c.Id == group.PriceCategoryId);
                foreach (var section in group.SectionList)
                    foreach (var table in section.TableList)
                        table.SectionInfo = section;
            }
            LinkModifiers();
            LinkTaxCategories();
            LinkTerminals(context);
        }
    }

    [Serializable]
    public partial class Restaurant : IRestaurant
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CompanyName { get; set; }
        public Guid DepartmentId { get; set; }
        public string CurrencyIsoName { get; set; } = "RUB";
        public string CurrencySymbol { get; set; } = "₽";
    }

    [Serializable]
    public partial class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? PriceCategoryId { get; set; }
        public List<RestaurantSection> SectionList { get; set; } = new List<RestaurantSection>();
        [NonSerialized] internal PriceCategory PriceCategoryInfo;
        public IPriceCategory PriceCategory => PriceCategoryInfo;
        public ITable DefaultTable => SectionList.SelectMany(s => s.TableList).FirstOrDefault();
    }

    [Serializable]
    public partial class RestaurantSection : IRestaurantSection
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Table> TableList { get; set; } = new List<Table>();
        public IReadOnlyList<ITable> Tables => TableList;
    }

    [Serializable]
    public partial class Table : ITable
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        [NonSerialized] internal RestaurantSection SectionInfo;
        public IRestaurantSection Section => SectionInfo;
    }

    [Serializable]
    public partial class Terminal : ITerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid GroupId { get; set; }
        public bool IsMain { get; set; }
    }

    [Serializable]
    public partial class TerminalSettings : ITerminalSettings
    {
        public bool IsMainCashDesk { get; set; }
        public bool IsMainTerminal => IsMainCashDesk;
        public string Culture { get; set; } = CultureInfo.CurrentCulture.Name;
        CultureInfo ITerminalSettings.Culture => new CultureInfo(Culture);
    }

    [Serializable]
    public partial class PointOfSale : IPointOfSale
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public partial class PaymentType : IPaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
        /// <summary>The key of the payment system (a plugin's IPaymentProcessor) that processes this type; none for cash and card.</summary>
        public string PaymentSystemKey { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsHidden { get; set; }
        public bool IsCombinable { get; set; } = true;
        public bool PrintCheque { get; set; } = true;
        public bool ProcessAsDiscount { get; set; }
        public bool FiscalizeAsDiscount { get; set; }
        public bool CanBeExternalProcessed => PaymentSystemKey != null;
    }

    [Serializable]
    public partial class OrderType : IOrderType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
        public bool IsDefaultForServiceType { get; set; }
    }

    [Serializable]
    public partial class DiscountType : IDiscountType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Percent { get; set; }
        public bool IsActive { get; set; } = true;
    }

    [Serializable]
    public partial class PriceCategory : IPriceCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    internal partial class OperationService
    {
        private HostData Data => State.Data;
        private static T Found<T>(T entity, string what, Guid id) where T : class => entity ?? throw new Exceptions.EntityNotFoundException($"{what} {id} not found.");

        IRestaurant IOperationService.GetHostRestaurant() => Data.Restaurant;
        ITerminal IOperationService.GetHostTerminal() => Data.HostTerminal;
        ITerminalsGroup IOperationService.GetHostTerminalsGroup() => Data.HostGroup;
        ITerminalSettings IOperationService.GetHostTerminalSettings() => new TerminalSettings { IsMainCashDesk = Data.HostTerminal?.IsMain ?? true };
        IReadOnlyList<IPointOfSale> IOperationService.GetHostTerminalPointsOfSale() => Data.PointsOfSale;
        IReadOnlyList<IRestaurantSection> IOperationService.GetRestaurantSections() => Data.Sections.ToList();
        IReadOnlyList<IRestaurantSection> IOperationService.GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup)
            => Data.TerminalGroups.FirstOrDefault(g => g.Id == terminalsGroup.Id)?.SectionList ?? new List<RestaurantSection>();
        IReadOnlyList<ITable> IOperationService.GetTables() => Data.AllTables.ToList();

        IReadOnlyList<IPaymentType> IOperationService.GetPaymentTypes() => Data.PaymentTypes;
        IPaymentType IOperationService.GetPaymentTypeById(Guid id) => Found(Data.PaymentTypes.FirstOrDefault(t => t.Id == id), "Payment type", id);
        IPaymentType IOperationService.TryGetPaymentTypeById(Guid id) => Data.PaymentTypes.FirstOrDefault(t => t.Id == id);
        IReadOnlyList<IPaymentType> IOperationService.GetActivePaymentTypes(string paymentSystemKey)
            => Data.PaymentTypes.Where(t => t.IsEnabled && t.PaymentSystemKey == paymentSystemKey).ToList();
        IReadOnlyList<IPaymentType> IOperationService.GetActivePaymentTypes(IPaymentProcessor paymentProcessor)
            => ((IOperationService)this).GetActivePaymentTypes(paymentProcessor.PaymentSystemKey);
        IReadOnlyList<IOrderType> IOperationService.GetOrderTypes() => Data.OrderTypes;
        IOrderType IOperationService.TryGetOrderTypeById(Guid id) => Data.OrderTypes.FirstOrDefault(t => t.Id == id);
        IReadOnlyList<IDiscountType> IOperationService.GetDiscountTypes() => Data.DiscountTypes;
        IDiscountType IOperationService.GetDiscountTypeById(Guid id) => Found(Data.DiscountTypes.FirstOrDefault(t => t.Id == id), "Discount type", id);
        IDiscountType IOperationService.TryGetDiscountTypeById(Guid id) => Data.DiscountTypes.FirstOrDefault(t => t.Id == id);
        // one price list: a product costs its menu price whatever the size, price category and time
        decimal IOperationService.GetPrice(Data.Assortment.IProduct product, Data.Assortment.IProductSize size, IPriceCategory priceCategory, DateTime time)
            => Data.Products.FirstOrDefault(p => p.Id == product.Id)?.Price ?? 0m;
        /// <summary>
        /// The useFiscalRegister flag is ignored here and a new printer comes back on every call.
        /// The program uses the flag to choose which printer is asked for.
        /// </summary>
        IReceiptPrinter IOperationService.TryGetReceiptChequePrinter(bool useFiscalRegister) => new ReceiptPrinter();
    }
}
