/*
 * Basket of order dishes and packages, serialized as dishes and packages.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class BasketContent
    {
        [JsonProperty("dishes")]
        public List<NewOrderRequestDish> Dishes = new List<NewOrderRequestDish>();

        [JsonProperty("packages")]
        public List<NewOrderRequestPackage> DishPackages = new List<NewOrderRequestPackage>();
        
        /// <summary>
        /// The copy gets new lists that hold the same dish and package objects. Adding to or
        /// removing from the copy leaves the original alone, but editing a shared item shows in
        /// both.
        /// </summary>
        public BasketContent GetCopy()
        {
            return new BasketContent
            {
                Dishes = new List<NewOrderRequestDish>(Dishes),
                DishPackages = new List<NewOrderRequestPackage>(DishPackages)
            };
        }
    }
}
