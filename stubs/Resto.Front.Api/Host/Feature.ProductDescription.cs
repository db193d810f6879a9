// Stand-in host (see README, stubs): a product's description, as the back office gives it (read from
// HostData's "Description"; plugins keep their own data in it, e.g. an article code as JSON).
namespace Resto.Front.Api.Host
{
    public partial class Product
    {
        public string Description { get; set; }
    }
}
