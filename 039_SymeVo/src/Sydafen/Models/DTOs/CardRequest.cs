using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
	/// <summary>Запрос к Sydafen-у, где есть поля только с номером карты</summary>
	public class CardRequest
	{
		/// <summary>
		/// The JSON name is card_number, while the C# property is named CardNum.
		/// </summary>
		[JsonProperty("card_number")]
		public string CardNum { get; set; }

		public CardRequest(string cardNum)
		{
			CardNum = cardNum;
		}
	}
}
