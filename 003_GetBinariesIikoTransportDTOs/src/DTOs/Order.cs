/*
 * Models an order both as received inside OrderInfo and as sent for creation. The OrderInfo
 * constructor turns a read-back order into a creation request. It copies the customer id, phone
 * and order type, clones the combos, rebuilds combo items so each combo's price sits on its first
 * live item, and appends the remaining live non-combo items. The long constructor assembles a new
 * single-table order from caller-supplied items, payments and tips. Null members are omitted on
 * serialization, so both constructors null the fields that should not be sent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Order
    {
        [JsonProperty("id")]
        public Guid? Id { get; set; }
        [JsonProperty("externalNumber")]
        public string? ExternalNumber { get; set; }
        [JsonProperty("tableIds")]
        public List<Guid>? TableIds { get; set; }
        [JsonProperty("customer")]
        public CustomerInfo? Customer { get; set; }
        [JsonProperty("phone")]
        public string? Phone { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
        [JsonProperty("whenCreated")]
        public DateTime? WhenCreated { get; set; }
        [JsonProperty("whenBillPrinted")]
        public DateTime? WhenBillPrinted { get; set; }
        [JsonProperty("whenClosed")]
        public DateTime? WhenClosed { get; set; }
        [JsonProperty("waiter")]
        public CustomerInfo? Waiter { get; set; }
        [JsonProperty("guests")]
        public Guests? Guests { get; set; }
        [JsonProperty("tabName")]
        public string? TabName { get; set; }
        [JsonProperty("items")]
        public List<OrderItem>? Items { get; set; }
        [JsonProperty("combos")]
        public List<Combo>? Combos { get; set; }
        [JsonProperty("conception")]
        public object? Conception { get; set; }
        [JsonProperty("payments")]
        public List<Payment>? Payments { get; set; }
        [JsonProperty("tips")]
        public List<Payment>? Tips { get; set; }
        [JsonProperty("sourceKey")]
        public string? SourceKey { get; set; }
        [JsonProperty("discountsInfo")]
        public DiscountsInfo? DiscountsInfo { get; set; }
        [JsonProperty("discounts")]
        public object? Discounts { get; set; }
        [JsonProperty("iikoCard5Info")]
        public IikoCard5Info? IikoCard5Info { get; set; }
        [JsonProperty("orderTypeId")]
        public Guid? OrderTypeId { get; set; }
        [JsonProperty("orderType")]
        public OrderType? OrderType { get; set; }
        [JsonProperty("processedPaymentsSum")]
        public decimal? ProcessedPaymentsSum { get; set; }

        public Order()
        {

        }

        /// <summary>
        /// Requires orderInfo.Order and its Customer, OrderType and Items to be non-null. A null in
        /// any of them throws a NullReferenceException.
        /// </summary>
        public Order(OrderInfo orderInfo)
        {
            Customer = new CustomerInfo(orderInfo.Order.Customer.Id);
            Phone = orderInfo.Order.Phone;
            OrderTypeId = orderInfo.Order.OrderType.Id;
            // Combos stays null rather than empty when the source has none, so the key is left out
            // of the JSON.
            List<Combo>? comboList = null;
            if(orderInfo.Order.Combos != null && orderInfo.Order.Combos.Count > 0)
            {
                comboList = new List<Combo>();
                foreach (Combo combo in orderInfo.Order.Combos)
                {
                    comboList.Add(new Combo(combo));
                }
            }
            Combos = comboList;
            List<OrderItem> orderItems = new List<OrderItem>();
            if(Combos != null && Combos.Count >  0) {
                foreach(Combo combo in Combos)
                {
                    // Items are matched to a combo when their ComboInformation.ComboId equals the
                    // combo's Id. Items with a non-null Deleted are skipped.
                    List<OrderItem> comboItems = orderInfo.Order.Items.Where(i => i.Deleted == null && i.ComboInformation != null && i.ComboInformation.ComboId == combo.Id).ToList();
                    for(int i = 0; i < comboItems.Count(); i++)
                    {
                        // The combo's whole price goes on its first matching item, and the rest
                        // get a null price, which is then omitted. For example, a combo priced 500
                        // with items A and B yields A with Price 500 and B with no price. Order of
                        // matching follows the source Items list.
                        if (i == 0)
                        {
                            orderItems.Add(new OrderItem(comboItems[i], combo.Price));
                        }
                        else
                        {
                            orderItems.Add(new OrderItem(comboItems[i], null));
                        }
                    
                    }
                }
            }
            // Loose items are added after all combo items and keep their own prices. An item whose
            // ComboInformation matches no entry in Combos is added by neither pass.
            foreach (OrderItem item in orderInfo.Order.Items.Where(i => i.Deleted == null && i.ComboInformation == null))
            {
                orderItems.Add(new OrderItem(item));
            }

            Items = orderItems;
            Status = null;
            ExternalNumber = null;
            TabName = null;
            SourceKey = null;
        }

        /// <summary>
        /// Builds a new order for the single given table. guestsCount defaults to 1 and sourceKey
        /// has a fixed default. The item, payment and tip lists and the discount objects are stored
        /// by reference, not copied.
        /// </summary>
        public Order(Guid orderTypeId, Guid tableId, Guid customerId, List<OrderItem> orderItems, List<Payment> payments, List<Payment> tips, List<Combo>? combos = null, string? externalNumber = null, string? phone = null, int guestsCount = 1, string? tabName = null, DiscountsInfo? discountsInfo = null, IikoCard5Info? iikoCard5Info = null, string? sourceKey = "SST Plugin")
        {
            Id = null;
            ExternalNumber = externalNumber;
            TableIds = new List<Guid>() { tableId };
            Customer = new CustomerInfo(customerId);
            Phone = phone;
            Guests = new Guests() { Count = guestsCount };
            TabName = tabName;
            Items = orderItems;
            Combos = combos;
            Payments = payments;
            Tips = tips;
            SourceKey = sourceKey;
            DiscountsInfo = discountsInfo;
            IikoCard5Info = iikoCard5Info;
            OrderTypeId = orderTypeId;
            Status = null;
            Waiter = null;
            Conception = null;
            Discounts = null;
            OrderType = null;
        }
    }

    /// <summary>
    /// Guest count object; Count is always serialized.
    /// </summary>
    public class Guests
    {
        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
