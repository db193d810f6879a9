using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.DTOs
{
    /// <summary>
    /// Объект для описания бумажника, доступного в текущем заказе.
    /// </summary>
    public class WalletToReturn
    {
        /// <summary>
        /// Идентификатор бумажника.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Имя бумажника.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Тип бумажника (скидочный, бонусный или денежный).
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Баланс бумажника.
        /// </summary>
        [JsonProperty("balance")]
        public int Balance { get; set; }

        /// <summary>
        /// Возвращает объект бумажника, доступного в текущем заказе (в налоговом заказе). 
        /// По умолчанию устанавливается тип скидочного бумажника.
        /// </summary>
        public WalletToReturn() 
        {
            // A wallet built without a source defaults to the discount type.
            Type = "DISCOUNT";
        }

        /// <summary>
        /// Возвращает объект бумажника, доступного в текущем заказе (в налоговом заказе). 
        /// Тип бумажника определяется типом программы, который приходит из результата лояльности 
        /// (денежный, если тип программы равен "Money", бонусный в ином случае).
        /// </summary>
		/// <param name="walletBalance">Баланс бумажника из результата лояльности.</param>
        public WalletToReturn(WalletBalance walletBalance)
        {
            // Throws if walletBalance is null.
            Id = walletBalance.Id;
            Name = walletBalance.Name;
            // Only the exact, case-sensitive value "Money" maps to DEPOSIT. Any other value,
            // including null, maps to BONUS.
            Type = walletBalance.ProgramType == "Money" ? "DEPOSIT" : "BONUS";
            // The cast truncates toward zero, so 12.9 becomes 12 and -3.7 becomes -3. A balance
            // outside the int range does not convert reliably in an unchecked context.
            Balance = (int)walletBalance.Balance;
        }
    }
}
