/*
 * The client profile returned by the service, built on the base result and error fields. It adds
 * the points balance, contact details, birth date and gender, with the product list left untyped
 * as plain objects.
 */
using System;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos
{
    public class ClientInfoResponse : BasePurchaseResponse
    {
        public int Points { get; set; }
        public int TypeProductList { get; set; }
        public List<object> Products { get; set; }
        public int Type { get; set; }
        public string ClientGUID { get; set; }
        public string Name { get; set; }
        public DateTime DateOfBirth { get; set; }
        public long Phone { get; set; }
        public string EMail { get; set; }
        public int Gender { get; set; }
        public bool GreenMode { get; set; }
    }
}
