namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using Newtonsoft.Json;

	/// <summary>
	/// External Menu Product Category server-side model
	/// </summary>
	public class ProductCategory
	{
		/// <summary>
		/// Category name.
		/// </summary>
		[JsonProperty("name")]
		public string Name;

		/// <summary>
		/// Product category guid. Deprecated: This field will be removed soon. 
		/// </summary>
		[JsonProperty("id")]
		public string Id;
		
		/// <summary>
		/// Is category marked for deletion.
		/// </summary>
		[JsonProperty("isDeleted")]
		public bool IsDeleted;
	}
}
