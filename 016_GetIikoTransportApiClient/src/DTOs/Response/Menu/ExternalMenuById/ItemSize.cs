namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
    ///  External menu item size server-side model
    /// </summary>
    
	public class ItemSize
	{
		/// <summary>
		/// Item SKU.
		/// </summary>
		[JsonProperty("sku")]
		public string Sku;

		/// <summary>
		/// Size code set in cafe settings. Can be empty.
		/// </summary>
		[JsonProperty("sizeCode")]
		public string SizeCode;

		/// <summary>
		/// Size name set in cafe settings. Can be empty.
		/// </summary>
		[JsonProperty("sizeName")]
		public string SizeName;

		/// <summary>
		/// Is it default size?
		/// </summary>
		[JsonProperty("isDefault")]
		public bool IsDefault;

		/// <summary>
		/// Portion weight set in cafe settings. Can be null.
		/// </summary>
		[JsonProperty("portionWeightGrams", NullValueHandling = NullValueHandling.Ignore)]
		public float PortionWeightGrams;

		/// <summary>
		/// (Optional) Item modifier groups.
		/// </summary>
		[JsonProperty("itemModifierGroups", NullValueHandling = NullValueHandling.Ignore)]
		public List<ItemModifierGroup> ItemModifierGroups;

		/// <summary>
		/// (Optional) Size id. Can be null.
		/// </summary>
		[JsonProperty("sizeId", NullValueHandling = NullValueHandling.Ignore)]
		public System.Guid? SizeId;

		/// <summary>
		/// Nutrition settings set for 100g portion.
		/// </summary>
		[JsonProperty("nutritionPerHundredGrams")]
		public NutritionPerHundredGrams NutritionPerHundredGrams;

		/// <summary>
		/// List of item prices set in cafe settings.
		/// </summary>
		[JsonProperty("prices")]
		public List<Price> Prices;

		/// <summary>
		/// List of item nutritions set in cafe settings.
		/// </summary>
		[JsonProperty("nutritions")]
		public List<NutritionPerHundredGrams> Nutritions;

		/// <summary>
		/// (Optional) Measure unit type. Can be null.
		/// </summary>
		[JsonProperty("measureUnitType", NullValueHandling = NullValueHandling.Ignore)]
		public string measureUnitType;

		/// <summary>
		/// (Optional) Button image url set in product settings. Can be empty.
		/// </summary>
		[JsonProperty("buttonImageUrl", NullValueHandling = NullValueHandling.Ignore)]
		public string ButtonImageUrl;

		/// <summary>
		/// Button cropped image url set in product settings. Can be empty.
		/// </summary>
		[JsonProperty("buttonImageCroppedUrl", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> ButtonImageCroppedUrl;
	}

}
