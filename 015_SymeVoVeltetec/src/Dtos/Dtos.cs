/*
 * Plain data shapes for orders, delivery orders and their lines, customers, and guest wallet
 * lookups. They have no logic or serialization attributes, so their serialized form follows
 * property names and types alone. DeliveryOrderDto nests Item, CompoundItem, ServiceItem,
 * DeliveryPoint and CourierInfo. Both order kinds carry a Customer whose WalletBalances use the
 * loyalty API's WalletBalance type, the same type GuestInfoResponceDto returns.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.Customers;

namespace SymeVo.Veltetec.Dtos
{
    /// <summary>A closed table order or banquet, as sent to Veltetec.</summary>
    public class OrderDto
    {
        /// <summary>
        /// OrderDto is keyed by a Guid and allows a null Number, whereas DeliveryOrderDto uses an
        /// int Id and a non-nullable Number.
        /// </summary>
        public Guid Id { get; set; }
        public Guid OrganizationId { get; set; }
        public Guid TerminalGroupId { get; set; }
        public int? Number { get; set; }
        /// <summary>
        /// Sum and BonusSum are doubles here and in DeliveryOrderDto, so amounts carry
        /// floating-point rounding.
        /// </summary>
        public double Sum { get; set; }
        public double BonusSum { get; set; }
        public Customer Customer { get; set; }
    }

    /// <summary>A delivery order with its current status, as sent to Veltetec.</summary>
    public class DeliveryOrderDto
    {
        public string Comment { get; set; }
        public int Id { get; set; }
        public int Number { get; set; }
        public Guid OrganizationId { get; set; }
        public Guid TerminalGroupId { get; set; }
        public List<Item> ProductItems { get; set; }
        public List<CompoundItem> CompoundItems { get; set; }
        public List<ServiceItem> ServiceItems { get; set; }
        public double Sum { get; set; }
        public double BonusSum { get; set; }
        public Customer Customer { get; set; }
        public string OrderServiceType { get; set; }
        /// <summary>
        /// Both times are held as strings, so their format is set entirely by the code that fills
        /// them.
        /// </summary>
        public string WhenCreatedUtc { get; set; }
        public string CompleteBeforeUtc { get; set; }
        public DeliveryPoint DeliveryPoint { get; set; }
        public VeltetecDeliveryStatus DeliveryStatus { get; set; }
        public CourierInfo CourierInfo { get; set; }
    }

    public class Customer
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Surname { get; set; }
        public bool IsCustomerUseWallet { get; set; }
        public List<WalletBalance> WalletBalances { get; set; }
    }

    public class Item
    {
        public double Cost { get; set; }
        public string Comment { get; set; }
        public double Amount { get; set; }
        public string ProductName { get; set; }
        public string SizeName { get; set; }
        public List<Modifier> Modifiers { get; set; }
    }

    public class CompoundItem
    {
        public double Amount { get; set; }
        public string Comment { get; set; }
        public string SizeName { get; set; }
        public List<Modifier> Modifiers { get; set; }
        /// <summary>
        /// A compound line splits into two Items, each with its own cost and modifiers, while the
        /// compound itself carries the amount, size, comment and its own modifiers.
        /// </summary>
        public Item PrimaryComponent { get; set; }
        public Item SecondaryComponent { get; set; }
    }

    public class ServiceItem
    {
        public double Cost { get; set; }
        public string ServiceName { get; set; }
        public double Amount { get; set; }
    }

    public class Modifier
    {
        public double Amount { get; set; }
        public double Sum { get; set; }
        public string ProductGroupName { get; set; }
        public string ProductName { get; set; }
    }

    public class DeliveryPoint
    {
        public string CityName { get; set; }
        public string StreetName { get; set; }
        public string House { get; set; }
        public string Line1 { get; set; }
    }

    public class CourierInfo
    {
        public string Name { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>The guest's wallets in the loyalty system.</summary>
    public class GuestInfoResponceDto
    {
        public List<WalletBalance> WalletBalances { get; set; }
    }

    /// <summary>
    /// IikoTrnApiClient sends "phone" only for Phone; CardNumber is sent as "cardNumber".
    /// </summary>
    public enum GuestRequestSearchType { Phone, CardNumber }

    /// <summary>
    /// The members take their numbers from their position, Unconfirmed 0 through Cancelled 9, so
    /// inserting or reordering members changes the numbers sent whenever the enum is serialized as
    /// a number.
    /// </summary>
    public enum VeltetecDeliveryStatus { Unconfirmed, WaitCooking, ReadyForCooking, CookingStarted, CookingCompleted, Waiting, OnWay, Delivered, Closed, Cancelled }
}
