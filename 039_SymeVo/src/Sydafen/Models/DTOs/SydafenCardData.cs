/*
 * Card data returned by the GET to the bonus path in GetCardDataByNumberOrId. Json.NET maps the
 * snake_case keys onto these properties.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
	/// <summary>Клиентская модель данных по карте</summary>
	public class SydafenCardData
	{
		[JsonProperty("current_loyalty_name")]
		public string CurrentLoyaltyName { get; set; }
		[JsonProperty("current_loyalty_level")]
		public int CurrentLoyaltyLevel { get; set; }
		[JsonProperty("type")]
		public string Type { get; set; }
		[JsonProperty("bonus_percent")]
		public int BonusPercent { get; set; }
		/// <summary>
		/// Bonuses is filled from the "bonuses_all" key.
		/// </summary>
		[JsonProperty("bonuses_all")]
		public int Bonuses { get; set; }
	}
}
