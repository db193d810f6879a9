namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using Newtonsoft.Json;

	/// <summary>
    /// External menu item restrictions model
    /// </summary>
	public class Restrictions
	{
		/// <summary>
		/// Minimum allowed quantity.
		/// </summary>
		[JsonProperty("minQuantity")]
		public int? MinQuantity;

		/// <summary>
		/// Maximum allowed quantity.
		/// </summary>
		[JsonProperty("maxQuantity")]
		public int? MaxQuantity;

		/// <summary>
		/// Free quantity.
		/// </summary>
		[JsonProperty("freeQuantity")]
		public int? FreeQuantity;

		/// <summary>
		/// Default quantity.
		/// </summary>
		[JsonProperty("byDefault")]
		public int? ByDefault;

		/// <summary>
		/// Do not display if quantity equals default value.
		/// </summary>
		[JsonProperty("hideIfDefaultQuantity", NullValueHandling = NullValueHandling.Ignore)]
		public bool? HideIfDefaultQuantity;
	}
}
