namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenusWithPriceCategories
{
	using Newtonsoft.Json;

	/// <summary>
    /// External menu server-side model
    /// </summary>

    
	public class ExternalMenu
	{
		/// <summary>
		/// Menu id is kept as a string, not a Guid, so callers compare it textually.
		/// </summary>
		[JsonProperty("id")]
		public string Id;

		/// <summary>
		/// Display name of the external menu.
		/// </summary>
		[JsonProperty("name")]
		public string Name;
	}
}
