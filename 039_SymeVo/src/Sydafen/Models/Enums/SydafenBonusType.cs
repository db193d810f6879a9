namespace SymeVo.Sydafen.Models.Enums
{
	/// <summary>
	/// String constants matching the pay-type values used to choose API routes.
	/// </summary>
	public class SydafenBonusType
	{
		public const string Bonus = "BONUS";
		public const string BonusDiscount = "BONUS_DISCOUNT";
		public const string Discount = "DISCOUNT";
		/// <summary>
		/// No route is mapped for Chop in SydafenApiClient.
		/// </summary>
		public const string Chop = "CHOP";
	}
}
