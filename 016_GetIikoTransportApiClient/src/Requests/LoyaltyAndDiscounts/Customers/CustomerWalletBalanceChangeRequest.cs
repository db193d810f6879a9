using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers
{
	public class CustomerWalletBalanceChangeRequest
	{
		/// <summary>
		/// Sum is a decimal to keep money amounts exact, and its sign is passed through as given.
		/// Every field is always sent, including a null comment.
		/// </summary>
		public CustomerWalletBalanceChangeRequest(Guid organizationId, string customerId, string walletId, decimal sum, string comment)
		{
			CustomerId = customerId;

			WalletId = walletId;

			Sum = sum;

			Comment = comment;

			OrganizationId = organizationId;
		}

		/// <summary>
		/// Идентификатор клиента
		/// </summary>
		[JsonProperty("customerId")]
		public string CustomerId;

		/// <summary>
		/// Id счета
		/// </summary>
		[JsonProperty("walletId")]
		public string WalletId;

		/// <summary>
		/// Сумма, на которую будет меняться баланс.
		/// Должно быть задано положительное вещественное число.
		/// </summary>
		[JsonProperty("sum")]
		public decimal Sum;

		/// <summary>
		/// Комментарий
		/// </summary>
		[JsonProperty("comment")]
		public string Comment;

		/// <summary>
		/// Идентификатор места выполнения
		/// </summary>
		[JsonProperty("organizationId")]
		public Guid OrganizationId;
	}
}
