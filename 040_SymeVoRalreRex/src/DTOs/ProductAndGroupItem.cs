/*
 * Holds a product or product group for display, with an optional parent group id and a price.
 */
using SymeVo.RalreRex.Enums;
using System;

namespace SymeVo.RalreRex.DTOs
{
    internal class ProductAndGroupItem
    {
        public ProductAndGroupItem(Guid id, string name, MenuItemType type)
        {
            Id = id;
            Name = name;
            Type = type;
        }

        /// <summary>
        /// A call with only three arguments binds to the first constructor, because it needs no
        /// optional parameters; both leave the parent null and the price 0.
        /// </summary>
        public ProductAndGroupItem(Guid id, string name, MenuItemType itemType, Guid? parentGroupId = null, decimal price = 0)
        {
            Id = id;
            Name = name;
            Type = itemType;
            ParentProductGroupId = parentGroupId;
            Price = price;
        }

        public Guid Id { get; set; }
        public Guid? ParentProductGroupId { get; set; }
        public string Name { get; set; }
        public MenuItemType Type { get; set; }
        public decimal Price { get; set; }

        public const string UnicodeFolderIcon = "🗁";

        /// <summary>
        /// Groups get the folder icon after two spaces, so "Roses" shows as "Roses  🗁"; products
        /// show the bare name.
        /// </summary>
        public override string ToString()
        {
            if (Type == MenuItemType.ProductGroup)
                return $"{Name}  {UnicodeFolderIcon}";
            return Name;
        }
    }
}
