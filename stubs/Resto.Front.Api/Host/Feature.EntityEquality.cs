// Stand-in host (see README, stubs): entities the program hands out are equal when their ids are
// (each call gives the plugin a fresh copy, so reference equality would never hold).
namespace Resto.Front.Api.Host
{
    public partial class PaymentType
    {
        public override bool Equals(object obj) => obj is PaymentType other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    public partial class RestaurantSection
    {
        public override bool Equals(object obj) => obj is RestaurantSection other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }
}
