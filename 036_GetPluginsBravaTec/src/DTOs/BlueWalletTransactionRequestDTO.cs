/*
 * Request body for a wallet redemption. The constructor sets the PIN and builds the invoice
 * number; the key and amounts are set afterwards through properties.
 */
using System;
using Get.Plugins.BravaTec.Properties;

namespace Get.Plugins.BravaTec.DTOs
{
    public class BlueWalletTransactionRequestDTO
    {
        public BlueWalletTransactionRequestDTO(string pin, int orderNumber)
        {
            WalletPin = pin;
            InvoiceNumber = GetTransactionNumber(orderNumber.ToString("D4"));
        }
        
        [Newtonsoft.Json.JsonProperty("transactionKey")]
        public string TransactionKey { get; set; }

        [Newtonsoft.Json.JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("invoiceAmount")]
        public decimal InvoiceAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("walletPin")]
        public string WalletPin { get; set; }

        [Newtonsoft.Json.JsonProperty("redeemAmount")]
        public decimal RedeemAmount { get; set; }

        /// <summary>
        /// The invoice number is POS id, today's yyMMdd date, sale id and the last four characters
        /// of the D4-padded order number, so order 7 gives 0007 and order 123456 gives 3456.
        /// </summary>
        private string GetTransactionNumber(string orderNumber)
        {
            var result = orderNumber.Length > 4 ? orderNumber.Remove(0, orderNumber.Length - 4) : orderNumber;

            return $"{Settings.Default.POS_Id}{DateTime.Now:yyMMdd}{BravaTecPlugin.SaleId}{result}";
        }
    }
}
