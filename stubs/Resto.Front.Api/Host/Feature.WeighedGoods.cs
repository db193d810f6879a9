// Stand-in host (see README, stubs): a product sold by weight from the scales (HostData's "UseBalanceForSell").
namespace Resto.Front.Api.Host
{
    public partial class Product
    {
        public bool UseBalanceForSell { get; set; }
    }
}
