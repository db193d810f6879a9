namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
    /// External menu nutrition per hundred grams server-side model
    /// </summary>
	public class NutritionPerHundredGrams
	{
		/// <summary>
		/// Fats ratio set for specific organization.
		/// Deprecated: This field will be removed soon.
		/// </summary>
		[JsonProperty("fats", NullValueHandling = NullValueHandling.Ignore)]
		public decimal? Fats;

		/// <summary>
		/// Proteins ratio set for specific organization.
		/// Deprecated: This field will be removed soon.
		/// </summary>
		[JsonProperty("proteins", NullValueHandling = NullValueHandling.Ignore)]
		public decimal? Proteins;

		/// <summary>
		/// Carbohydrates ratio set for specific organization.
		/// Deprecated: This field will be removed soon.
		/// </summary>
		[JsonProperty("carbs", NullValueHandling = NullValueHandling.Ignore)]
		public decimal? Carbs;

		/// <summary>
		/// Internal energy amount set for specific organization.
		/// Deprecated: This field will be removed soon.
		/// </summary>
		[JsonProperty("energy", NullValueHandling = NullValueHandling.Ignore)]
		public decimal? Energy;

		/// <summary>
		/// List of id organizations to whom nutrition is set.
		/// </summary>
		[JsonProperty("organizations", NullValueHandling = NullValueHandling.Ignore)]
		public List<System.Guid> Organizations;
	}

}
