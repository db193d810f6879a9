namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using Newtonsoft.Json;

	/// <summary>
    /// External menu item tax category server-side model
    /// </summary> 
    
	public class TaxCategory
	{
		/// <summary>
		/// Tax category id.
		/// </summary>
		[JsonProperty("id")]
		public string Id;

		/// <summary>
		/// Tax category name.
		/// </summary>
		[JsonProperty("name")]
		public string Name;

		/// <summary>
		/// Tax percent.
		/// </summary>
		[JsonProperty("percentage")]
		public float Percentage;
	}
}
