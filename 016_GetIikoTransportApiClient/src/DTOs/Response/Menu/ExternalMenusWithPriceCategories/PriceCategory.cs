namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenusWithPriceCategories
{
	using System;
	using Newtonsoft.Json;

	/// <summary>
    /// External menu price category server-side model
    /// </summary>

    
	public class PriceCategory
	{
		/// <summary>
		/// Price category id, parsed as a Guid.
		/// </summary>
		[JsonProperty("id")]
		public Guid Id;

		/// <summary>
		/// Display name of the price category.
		/// </summary>
		[JsonProperty("name")]
		public string Name;
	}
}
