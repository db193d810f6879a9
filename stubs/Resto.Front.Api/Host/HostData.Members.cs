// Stand-in host (see README, stubs): further members of the host data's entities, read as the host data
// gives them (links between groups, sections, tables and terminals are made when the data is loaded).
using System;
using System.Linq;
using System.Runtime.Serialization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    public partial class HostData
    {
        /// <summary>Called by LinkHostData (a class has one OnDeserialized callback).</summary>
        internal void LinkTerminals(StreamingContext context)
        {
            foreach (var group in TerminalGroups)
            {
                var terminals = Terminals.Where(t => t.GroupId == group.Id).ToList();
                group.MainTerminalInfo = terminals.FirstOrDefault(t => t.IsMain) ?? terminals.FirstOrDefault();
                foreach (var section in group.SectionList) section.GroupInfo = group;
            }
        }
    }

    [Serializable] public class CashRegister : ICashRegister { public int Number { get; set; } = 1; }
    [Serializable] public class AddressShowTypeSettings : IAddressShowTypeSettings { public bool UseNewFormat { get; set; } }

    public partial class User
    {
        public bool IsSessionOpenValue;
        public string CellPhoneValue;
        bool IUser.IsSessionOpen => IsSessionOpenValue;
        string IUser.CellPhone => CellPhoneValue;
    }

    public partial class ProductGroup { bool IProductGroup.HasMenuImage => false; }
    public partial class PointOfSale { public CashRegister CashRegisterInfo = new CashRegister(); ICashRegister IPointOfSale.CashRegister => CashRegisterInfo; }
    public partial class OrderType { bool IOrderType.IsActive => true; }

    public partial class DiscountType
    {
        public bool IsDeleted, Automatic;
        public bool Selective = true;
        bool IDiscountType.Deleted => IsDeleted;
        bool IDiscountType.IsAutomatic => Automatic;
        bool IDiscountType.CanApplySelectively => Selective;
        /// <summary>A type without a percent is given its sum when applied.</summary>
        bool IDiscountType.DiscountByFlexibleSum => Percent == 0m;
    }

    public partial class Restaurant
    {
        public bool RoundingDownOrderSum;
        public AddressShowTypeSettings AddressSettings = new AddressShowTypeSettings();
        bool IRestaurant.IsRoundingDownOrderSum => RoundingDownOrderSum;
        IAddressShowTypeSettings IRestaurant.AddressShowTypeSettings => AddressSettings;
    }

    public partial class TerminalsGroup { internal Terminal MainTerminalInfo; ITerminal ITerminalsGroup.MainTerminal => MainTerminalInfo; }
    public partial class RestaurantSection { [NonSerialized] internal TerminalsGroup GroupInfo; ITerminalsGroup IRestaurantSection.TerminalsGroup => GroupInfo; }
    public partial class Table { IRestaurantSection ITable.RestaurantSection => SectionInfo; }
}
