namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
    ///  External menu item server-side model
    /// </summary> 
    
	public class Item
	{
		/// <summary>
		/// List of item sizes.
		/// </summary>
		[JsonProperty("itemSizes")]
		public List<ItemSize> ItemSizes;

		/// <summary>
		/// Item SKU.
		/// </summary>
		[JsonProperty("sku")]
		public string Sku;

		/// <summary>
		/// Item name.
		/// </summary>
		[JsonProperty("name")]
		public string Name;

		/// <summary>
		/// Description.
		/// </summary>
		[JsonProperty("description")]
		public string Description;

		/// <summary>
		/// List of item allergen groups.
		/// </summary>
		[JsonProperty("allergenGroups")]
		public List<AllergenGroup> AllergenGroups;

		/// <summary>
		/// Item id.
		/// </summary>
		[JsonProperty("itemId")]
		public System.Guid? ItemId;

		/// <summary>
		/// (Optional) Modifier schema id.
		/// </summary>
		[JsonProperty("modifierSchemaId", NullValueHandling = NullValueHandling.Ignore)]
		public System.Guid? ModifierSchemaId;

		/// <summary>
		/// (Optional) Tax category. Can be null.
		/// </summary>
		[JsonProperty("taxCategory", NullValueHandling = NullValueHandling.Ignore)]
		public TaxCategory TaxCategory;

		/// <summary>
		/// (Optional) Modifier schema name.
		/// </summary>
		[JsonProperty("modifierSchemaName", NullValueHandling = NullValueHandling.Ignore)]
		public string ModifierSchemaName;

		/// <summary>
		/// Available for fractional distribution.
		/// </summary>
		[JsonProperty("canBeDivided")]
		public bool CanBeDivided;

		/// <summary>
		/// Allow price manual entering.
		/// </summary>
		[JsonProperty("canSetOpenPrice")]
		public bool CanSetOpenPrice;

		/// <summary>
		/// Use stop-list for sell.
		/// </summary>
		[JsonProperty("useBalanceForSell")]
		public bool UseBalanceForSell;

		/// <summary>
		/// Unit of measure.
		/// </summary>
		[JsonProperty("measureUnit")]
		public string MeasureUnit;

		/// <summary>
		/// (Optional) Product category internal id. Can be null.
		/// </summary>
		[JsonProperty("productCategoryId", NullValueHandling = NullValueHandling.Ignore)]
		public System.Guid? ProductCategoryId;

		/// <summary>
		/// Lower-case public field name as it stands. Nulls are ignored, so the list stays null
		/// when the service sends null.
		/// </summary>
		[JsonProperty("customerTagGroups", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> customerTagGroups;

		/// <summary>
		/// (Optional) Payment subject settings: Commodity, Work, Service, Excise. Can be null
		/// </summary>
		[JsonProperty("paymentSubject", NullValueHandling = NullValueHandling.Ignore)]
		public string PaymentSubject;

		/// <summary>
		/// Outer EAN-13 code set in catalog settings. Can be empty.
		/// </summary>
		[JsonProperty("outerEanCode", NullValueHandling = NullValueHandling.Ignore)]
		public string OuterEanCode;

		/// <summary>
		/// Possible values: Compositional, Conceptual, Deleted, Discount, Marker, Service
		/// </summary>
		[JsonProperty("orderItemType")]
		public string OrderItemType;
	}

}
