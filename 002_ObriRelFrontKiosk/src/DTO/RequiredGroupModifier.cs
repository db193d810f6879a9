/*
 * Wraps a group modifier together with optional template parameters and exposes the limits a
 * caller should enforce. Product group, child items and menu index always come from the group
 * modifier, while minimum, maximum and free amounts prefer the template values when template
 * parameters are given.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTO
{
    internal class RequiredGroupModifier 
    {
        private IGroupModifier _groupModifier;
        private ITemplatedModifierParams _templatedModifierParams;

        public RequiredGroupModifier(
            IGroupModifier groupModifier, 
            ITemplatedModifierParams templatedModifierParams = null)
        {
            _groupModifier = groupModifier;
            _templatedModifierParams = templatedModifierParams;
        }

        public IProductGroup ProductGroup => 
            _groupModifier.ProductGroup;
        public IReadOnlyList<IChildModifier> Items => 
            _groupModifier.Items;
        /// <summary>
        /// A template minimum overrides only when it has a value: a group minimum of 0 with a
        /// template minimum of 1 gives 1, and with the template minimum unset it gives 0.
        /// </summary>
        public int MinimumAmount =>
            _templatedModifierParams != null && _templatedModifierParams.MinimumAmount.HasValue ?
                _templatedModifierParams.MinimumAmount.Value :
                _groupModifier.MinimumAmount;
        public int MaximumAmount =>
            _templatedModifierParams != null && _templatedModifierParams.MaximumAmount.HasValue ?
                _templatedModifierParams.MaximumAmount.Value :
                _groupModifier.MaximumAmount;
        /// <summary>
        /// Unlike the minimum and maximum, any template parameters replace the group's free amount
        /// outright, with no per-value fallback.
        /// </summary>
        public int FreeOfChargeAmount =>
            _templatedModifierParams is null ?
                _groupModifier.FreeOfChargeAmount :
                _templatedModifierParams.FreeOfChargeAmount;
        /// <summary>
        /// Returns the modifier's own menu index, not a template value.
        /// </summary>
        public int MenuIndex => 
            _groupModifier.MenuIndex;

        public IGroupModifier GetGroupModifier() 
        {
            return _groupModifier;
        }
    }
}
