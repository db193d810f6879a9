/*
 * Describes one dish inside a combo group: its current and default size, the sizes it can come in
 * with their prices, its display order and its forbidden modifiers. Sizes pairs one size with its
 * price modification.
 */
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Get.KioskData.TRNs;
using Newtonsoft.Json.Converters;
using ObriRel.Front.Kiosk.Converters;
using Resto.Front.Api.Data.Common;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
	public class DishPackageProduct
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }
		/// <summary>
		/// Current size id
		/// </summary>
		[JsonProperty("sizeId")]
		public Guid? SizeId { get; set; }
		/// <summary>
		/// Both DishPackageGroup constructors set this to the same size as SizeId when the entry is
		/// first created.
		/// </summary>
		[JsonProperty("defaultSizeId")]
		public Guid? DefaultSizeId { get; set; }
		/// <summary>
		/// Null for an unsized product; otherwise one entry per size row merged into this dish.
		/// </summary>
		[JsonProperty("sizes")]
		public List<Sizes> Sizes { get; set; }
		/// <summary>
		/// Chosen dish price
		/// </summary>
		[JsonProperty("priceModificationAmount")]
		public decimal PriceModificationAmount { get; set; }
		[JsonProperty("order")]
		public int OrderId { get; set; }
		[JsonProperty("forbiddenModifiers")]
		public string[] ForbiddenModifiers { get; set; }

        /// <summary>
        /// Only Id, SizeId and ForbiddenModifiers take part, so entries that differ only in sizes,
        /// price or order count as equal. Any exception gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
			try
			{
				if (obj == null)
				{
					return false;
				}
				if (!(obj is DishPackageProduct p))
				{
					return false;
				}
				// The forbidden modifiers are compared by content, so two separately
				// created empty arrays are equal.
				return (Id == p.Id) && (SizeId == p.SizeId) && (ForbiddenModifiers == p.ForbiddenModifiers
					|| (ForbiddenModifiers != null && p.ForbiddenModifiers != null && ForbiddenModifiers.SequenceEqual(p.ForbiddenModifiers)));
			}
			catch (Exception)
			{
				return false;
			}
        }
    }

	/// <summary>
	/// One size of a dish and its price modification, which may be null.
	/// </summary>
	public class Sizes
	{
		[JsonProperty("sizeId")]
		public Guid? SizeId { get; set; }
		[JsonProperty("priceModificationAmount")]
		public decimal? PriceModificationAmount { get; set; }
	}
}
