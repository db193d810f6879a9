// Stand-in host (see README, stubs): a product of the host data may be sold at an open price
// ("CanSetOpenPrice": true); a plugin then sets its price on order items (SetOpenPrice).
namespace Resto.Front.Api.Host
{
    public partial class Product
    {
        public bool CanSetOpenPrice { get; set; }
    }
}
