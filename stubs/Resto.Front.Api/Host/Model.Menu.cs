// Stand-in host (see README, stubs): the modifiers the menu (HostData.json) gives a product — a group of
// modifiers (choose from the group's products) and single modifiers.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public class ModifierRule
    {
        public Guid ProductId { get; set; }
        public int DefaultAmount { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; } = 1;
        public int FreeOfChargeAmount { get; set; }
        public int MenuIndex { get; set; }
        public Product ProductInfo { get; set; }
        public IProduct Product => ProductInfo;
    }

    [Serializable] public class ChildModifier : ModifierRule, IChildModifier { }
    [Serializable] public class SimpleModifier : ModifierRule, ISimpleModifier { }

    [Serializable]
    public class GroupModifier : IGroupModifier
    {
        public Guid ProductGroupId { get; set; }
        public ProductGroup GroupInfo { get; set; }
        public IProductGroup ProductGroup => GroupInfo;
        public List<ChildModifier> ItemList { get; set; } = new List<ChildModifier>();
        public IReadOnlyList<IChildModifier> Items => ItemList;
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; } = 1;
        public int FreeOfChargeAmount { get; set; }
        public int MenuIndex { get; set; }
    }

    public partial class Product
    {
        public List<GroupModifier> GroupModifierList { get; set; } = new List<GroupModifier>();
        public List<SimpleModifier> SimpleModifierList { get; set; } = new List<SimpleModifier>();
        /// <summary>
        /// The price category is ignored here, so both calls give every modifier; the real product
        /// gives the modifiers for the category passed in.
        /// </summary>
        IReadOnlyList<IGroupModifier> IProduct.GetGroupModifiers(IPriceCategory priceCategory) => GroupModifierList;
        IReadOnlyList<ISimpleModifier> IProduct.GetSimpleModifiers(IPriceCategory priceCategory) => SimpleModifierList;
    }

    public partial class HostData
    {
        private void LinkModifiers()
        {
            foreach (var product in Products)
            {
                foreach (var group in product.GroupModifierList)
                {
                    group.GroupInfo = Groups.FirstOrDefault(g => g.Id == group.ProductGroupId);
                    foreach (var item in group.ItemList) item.ProductInfo = Products.FirstOrDefault(p => p.Id == item.ProductId);
                }
                foreach (var item in product.SimpleModifierList) item.ProductInfo = Products.FirstOrDefault(p => p.Id == item.ProductId);
            }
        }
    }
}
