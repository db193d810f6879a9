// Stand-in host (see README, stubs): products on the menu. A product is active unless the host data
// says "IsActive": false; it is on the menu of every restaurant section; no size of it is disabled.
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization.Sections;

namespace Resto.Front.Api.Host
{
    public partial class Product
    {
        public bool IsActive { get; set; } = true;
        private static List<IRestaurantSection> _menuSections;
        private static IReadOnlyList<IRestaurantSection> MenuSections
            => _menuSections ?? (_menuSections = PluginDomain.Current?.State.Data.Sections.Cast<IRestaurantSection>().ToList() ?? new List<IRestaurantSection>());
        private static IReadOnlyList<IProductSize> NoDisabledSizes => new List<IProductSize>();
        public override bool Equals(object obj) => obj is Product other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }
}
