namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using Newtonsoft.Json;

	/// <summary>
    /// External menu price server-side model
    /// </summary> 
    
	public class Price
	{
		/// <summary>
		/// Deprecated: This field will be removed soon.
		/// </summary>
		[JsonProperty("organizationId")]
		public string OrganizationId;

		/// <summary>
		/// Item price.
		/// </summary>
		[JsonProperty("price")]
		public float ItemPrice;
	}
}
