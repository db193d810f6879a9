namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using Newtonsoft.Json;

	/// <summary>
    /// External menu tag server-side model
    /// </summary>
	public class Tag
	{
		/// <summary>
		/// Tag id.
		/// </summary>
		[JsonProperty("id")]
		public string Id;

		/// <summary>
		/// Tag name.
		/// </summary>
		[JsonProperty("name")]
		public string Name;
	}
}
