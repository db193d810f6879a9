/*
 * Shapes the XML of the incoming-inventory import. Document is serialized with XmlSerializer as
 * the request body, and its Items wrapper holds one item element per product with the counted
 * amount. DocumentValidationResult is read back from the server's reply.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Get.Plugins.StoreCheck.Dto
{
    /// <summary>The incoming-inventory document (resto/api/documents/import/incomingInventory).</summary>
    [XmlRoot("document")]
    public class Document
    {
        [XmlElement("dateIncoming")]
        public string DateIncoming { get; set; }

        [XmlElement("status")]
        public string Status { get; set; }

        [XmlElement("storeId")]
        public string StoreId { get; set; }

        [XmlElement("items")]
        public Items Items { get; set; }
    }

    public class Items
    {
        /// <summary>
        /// Each list entry becomes a repeated item element directly inside items; a null or empty
        /// list writes no item element.
        /// </summary>
        [XmlElement("item")]
        public List<Item> Item { get; set; }
    }

    public class Item
    {
        [XmlElement("productId")]
        public string ProductId { get; set; }

        [XmlElement("amountContainer")]
        public double AmountContainer { get; set; }
    }

    /// <summary>The server's answer to an imported document.</summary>
    [XmlRoot("documentValidationResult")]
    public class DocumentValidationResult
    {
        [XmlElement("valid")]
        public bool Valid { get; set; }

        [XmlElement("documentNumber")]
        public string DocumentNumber { get; set; }

        [XmlElement("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
