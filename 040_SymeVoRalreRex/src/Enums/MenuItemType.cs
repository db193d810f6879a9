namespace SymeVo.RalreRex.Enums
{
		/// <summary>
		/// Тип параметра меню ("Товар", "Группа товаров")
		/// </summary>
		internal enum MenuItemType
		{
				/// <summary>
				/// Товар
				/// </summary>
				Product,
				/// <summary>
				/// Группа товаров
				/// </summary>
				ProductGroup
		}
}
