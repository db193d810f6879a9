/*
 * Plain data classes that Newtonsoft.Json fills from menu JSON, with groups, products and sizes
 * plus a response envelope and an enum. Each of the three record classes keeps its JSON identifier
 * as a raw string and exposes a computed Guid? built from it by ExternalMenuSettings.GetObjectId.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.KioskData.Menu
{
	public class GroupObriDex
	{
		[JsonProperty("id")]
		public string FromObriDexId { get; set; }
		/// <summary>
		/// The ID is recomputed from FromObriDexId on every read and is never serialized, since it
		/// has no JsonProperty; it can be null when GetObjectId returns null.
		/// </summary>
		public Guid? Id => ExternalMenuSettings.GetObjectId(FromObriDexId);
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("description")]
		public string Description { get; set; }
		[JsonProperty("nameTranslations")]
		public object NameTranslations { get; set; }
		[JsonProperty("descriptionTranslations")]
		public object DescriptionTranslations { get; set; }
		[JsonProperty("tags")]
		public List<object> Tags { get; set; }
		[JsonProperty("externalPictureUrl")]
		public string ExternalPictureUrl { get; set; }
		[JsonProperty("metaInfo")]
		public object MetaInfo { get; set; }
		[JsonProperty("groupStructure")]
		public GroupStructure GroupStructure { get; set; }
	}
	/// <summary>
	/// Product record; untyped fields such as Measure and ComboStructure stay as whatever Json.NET
	/// builds for an object target.
	/// </summary>
	public class ProductObriDex
	{
		[JsonProperty("id")]
		public string FromObriDexId { get; set; }
		/// <summary>
		/// Read-only and recomputed from FromObriDexId on each access, so setting FromObriDexId is
		/// the only way to change it.
		/// </summary>
		public Guid? Id => ExternalMenuSettings.GetObjectId(FromObriDexId);
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("description")]
		public string Description { get; set; }
		[JsonProperty("nameTranslations")]
		public object NameTranslations { get; set; }
		[JsonProperty("descriptionTranslations")]
		public object DescriptionTranslations { get; set; }
		[JsonProperty("tags")]
		public List<object> Tags { get; set; }
		[JsonProperty("weight")]
		public decimal Weight { get; set; }
		[JsonProperty("measure")]
		public object Measure { get; set; }
		[JsonProperty("sku")]
		public string Sku { get; set; }
		[JsonProperty("isAlcohol")]
		public bool IsAlcohol { get; set; }
		/// <summary>
		/// Unlike on GroupObriDex, metaInfo is typed as a string here, so a non-string JSON value
		/// will not deserialize into it.
		/// </summary>
		[JsonProperty("metaInfo")]
		public string MetaInfo { get; set; }
		[JsonProperty("externalPictureUrl")]
		public string ExternalPictureUrl { get; set; }
		[JsonProperty("productStructure")]
		public ProductStructure ProductStructure { get; set; }
		[JsonProperty("comboStructure")]
		public object ComboStructure { get; set; }
	}
	public class SizeObriDex
	{
		/// <summary>
		/// Size identifiers come from the "sizeId" key, not "id" as on groups and products.
		/// </summary>
		[JsonProperty("sizeId")]
		public string FromObriDexId { get; set; }
		public Guid? SizeId => ExternalMenuSettings.GetObjectId(FromObriDexId);
		[JsonProperty("isHidden")]
		public bool IsHidden { get; set; }
		[JsonProperty("order")]
		public Int32 Order { get; set; }
		[JsonProperty("price")]
		public decimal Price { get; set; }
	}
	/// <summary>
	/// Envelope with a success flag and error list; Data is typed object, so Json.NET hands back a
	/// JObject, JArray or primitive that callers must convert themselves.
	/// </summary>
	public class ObriDexResponse
	{
		[JsonProperty("success")]
		public bool Success { get; set; }
		[JsonProperty("errors")]
		public List<object> Errors { get; set; }
		[JsonProperty("data")]
		public object Data { get; set; }
	}


	/// <summary>
	/// Members start at 1, so default(AutoAddingDishType), which is 0, matches no named value.
	/// </summary>
	public enum AutoAddingDishType
	{
		ForOrder = 1,
		ForDish = 2
	}

}
