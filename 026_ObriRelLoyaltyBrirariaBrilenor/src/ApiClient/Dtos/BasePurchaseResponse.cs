/*
 * Result code and error text returned by the service; client info responses extend it.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ObriRel.Loyalty.Briraria.Brilenor.Properties;

namespace ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos
{
    public class BasePurchaseResponse
    {
        public int Result { get; set; }
        public string ErrorMessage { get; set; }
    }
}
