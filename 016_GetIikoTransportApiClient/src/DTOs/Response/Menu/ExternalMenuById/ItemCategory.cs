namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
    /// External menu item category server-side model
    /// </summary> 
    
	public class ItemCategory
	{
		/// <summary>
		/// List of category items.
		/// </summary>
		[JsonProperty("items")]
		public List<Item> Items;

		/// <summary>
		/// Id of the category. Can be null.
		/// </summary>
		[JsonProperty("id")]
		public Guid? Id;

		/// <summary>
		/// Category name.
		/// </summary>
		[JsonProperty("name")]
		public string Name;

		/// <summary>
		/// Category description.
		/// </summary>
		[JsonProperty("description")]
		public string Description;

		/// <summary>
		/// Button image url set in cafe settings. Can be empty.
		/// </summary>
		[JsonProperty("buttonImageUrl")]
		public string ButtonImageUrl;

		/// <summary>
		/// Header image url set in cafe settings. Can be empty.
		/// </summary>
		[JsonProperty("headerImageUrl")]
		public string HeaderImageUrl;
	}

}
