namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
    /// External menu modifier item server-side model
    /// </summary> 
    
	public class ItemModifierGroup
	{
		/// <summary>
		/// List of category items.
		/// </summary>
		[JsonProperty("items")]
		public List<Item> Items;

		/// <summary>
		/// Modifier group name.
		/// </summary>
		[JsonProperty("name")]
		public string Name;

		/// <summary>
		/// Modifier group description.
		/// </summary>
		[JsonProperty("description")]
		public string Description;

		/// <summary>
		/// (Optional) Restrictions.
		/// </summary>
		[JsonProperty("restrictions")]
		public Restrictions Restrictions;

		/// <summary>
		/// Fractional distribution.
		/// </summary>
		[JsonProperty("canBeDivided")]
		public bool CanBeDivided;

		/// <summary>
		/// (Optional) Id of product or category the modifier group is related to. Can be null.
		/// </summary>
		[JsonProperty("itemGroupId")]
		public System.Guid? ItemGroupId;

		/// <summary>
		/// Are min and max guaranteed to be satisfied?
		/// </summary>
		[JsonProperty("childModifiersHaveMinMaxRestrictions")]
		public bool ChildModifiersHaveMinMaxRestrictions;

		/// <summary>
		/// Modifier group SKU.
		/// </summary>
		[JsonProperty("sku")]
		public string Sku;
	}

}
