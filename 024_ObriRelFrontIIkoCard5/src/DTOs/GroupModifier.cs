/*
 * Wraps a group modifier together with optional template parameters so that callers read one set
 * of limits. Minimum and maximum each take the template value only when that value is present, and
 * otherwise fall back to the group's own value. Product group, items and menu index always come
 * from the wrapped group.
 */
using Resto.Front.Api.Data.Assortment;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    class GroupModifier
    {
        private IGroupModifier _groupModifier;
        private ITemplatedModifierParams _templatedModifierParams;

        public GroupModifier(IGroupModifier groupModifier, ITemplatedModifierParams templatedModifierParams = null)
        {
            _groupModifier = groupModifier;
            _templatedModifierParams = templatedModifierParams;
        }

        public IProductGroup ProductGroup => _groupModifier.ProductGroup;

        public IReadOnlyList<IChildModifier> Items => _groupModifier.Items;

        /// <summary>
        /// With template params whose MinimumAmount is null, the group's MinimumAmount is used, so
        /// each limit falls back on its own.
        /// </summary>
        public int MinimumAmount => _templatedModifierParams?.MinimumAmount != null ? 
            _templatedModifierParams.MinimumAmount.Value : _groupModifier.MinimumAmount;

        public int MaximumAmount => _templatedModifierParams?.MaximumAmount != null ?
            _templatedModifierParams.MaximumAmount.Value : _groupModifier.MaximumAmount;

        /// <summary>
        /// This checks only whether template params exist, not a nullable value, so any template
        /// replaces the group's free-of-charge amount.
        /// </summary>
        public int FreeOfChargeAmount => _templatedModifierParams != null ?
             _templatedModifierParams.FreeOfChargeAmount : _groupModifier.FreeOfChargeAmount;

        /// <summary>
        /// This returns the group's MenuIndex, not a template value.
        /// </summary>
        public int MenuIndex => _groupModifier.MenuIndex;

        /// <summary>
        /// Exposes the wrapped group for callers that need the original API object.
        /// </summary>
        public IGroupModifier GetGroupModifier()
        {
            return _groupModifier;
        }
    }
}
