using System;
using System.Linq;
using Get.KioskData.Menu;
using Resto.Front.Api.Data.Assortment;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class TemplatedChildModifier
    {
        /// <summary>
        /// Id продукта из связанной группы (опции)
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Значавя модификатора по-умолчанию
        /// </summary>
        public int DefaultAmount { get; set; }

        /// <summary>
        /// Флаг скрытия модификатора на кассе
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Минимальное значение для выбора
        /// </summary>
        public int MinimumAmount { get; set; }

        /// <summary>
        /// Максимальное значение для выбора
        /// </summary>
        public int MaximumAmount { get; set; }

        /// <summary>
        /// Количество бесплатных модификаторов
        /// </summary>
        public int FreeOfChargeAmount { get; set; }

        /// <summary>
        /// Порядковый номер
        /// </summary>
        public int Order { get; set; }

        public TemplatedChildModifier()
        {
        }

        /// <summary>
        /// Конструктор для сопоставления модификаторов группы
        /// </summary>
        /// <param name="childModifier">Дочерний модификатор из группы модификаторов блюда</param>
        /// <param name="itsTemplate">Блюдо использует шаблоны групп модификаторов (опций)</param>
        /// <param name="order">Порядок модификатора</param>
        /// <param name="templatedModifier">Параметры модификатора из шаблона группы модификаторов, если itsTemplate = true</param>
        /// <param name="modifierProduct">Параметры продукта-модификатора из LanviLor</param>
        /// <param name="presetMax">Обновленный максимум продукта-модификатора</param>
        public TemplatedChildModifier(IChildModifier childModifier, int order, bool itsTemplate = false, ITemplatedModifierParams? templatedModifier = null,
            ModifierProduct? modifierProduct = null, int presetMax = 0)
        {
            // Template values win only when the dish uses templates and a template entry exists;
            // otherwise the child modifier's own values are used.
            ProductId = childModifier.Product.Id;
            DefaultAmount = itsTemplate && templatedModifier != null
                            ? templatedModifier.DefaultAmount
                            : childModifier.DefaultAmount;
            Order = order;

            // A null template minimum or maximum falls back to the child modifier's value rather
            // than to zero.
            MinimumAmount = itsTemplate && templatedModifier != null
                            ? (templatedModifier.MinimumAmount == null
                               ? childModifier.MinimumAmount
                               : (int)templatedModifier.MinimumAmount)
                            : childModifier.MinimumAmount;
            
            MaximumAmount = itsTemplate && templatedModifier != null
                            ? (templatedModifier.MaximumAmount == null
                               ? childModifier.MaximumAmount
                               : (int)templatedModifier.MaximumAmount)
                            : childModifier.MaximumAmount;

            if (modifierProduct != null)
            {
	            IsHidden = modifierProduct.IsHidden;

                // The product minimum is taken only if it raises the minimum without passing the
                // maximum. Example: range 0..3 with Min 1 gives 1..3; Min 5 is ignored.
                MinimumAmount = MinimumAmount < modifierProduct.Min && modifierProduct.Min <= MaximumAmount
                                ? modifierProduct.Min
                                : MinimumAmount;

                // Compared against the already adjusted minimum, so the maximum only shrinks and
                // never drops below the minimum. Example: range 1..3 with Max 2 gives 1..2; Max 0
                // is ignored.
                MaximumAmount = MinimumAmount <= modifierProduct.Max && MaximumAmount > modifierProduct.Max
                                ? modifierProduct.Max
                                : MaximumAmount;

                // The default from the product is used only when it lies inside the final range;
                // otherwise the earlier default stays.
                DefaultAmount = MinimumAmount <= modifierProduct.DefaultAmount && modifierProduct.DefaultAmount <= MaximumAmount
                                ? modifierProduct.DefaultAmount
                                : DefaultAmount;
            }

            // A positive presetMax overrides every earlier maximum without checking it against the
            // minimum, so it can end up below MinimumAmount. Zero or a negative value leaves the
            // maximum as it is.
            MaximumAmount = presetMax > 0
                ? presetMax
                : MaximumAmount;

            // Taken from the template under the same condition as DefaultAmount, regardless of
            // modifierProduct or presetMax.
            FreeOfChargeAmount = itsTemplate && templatedModifier != null ? templatedModifier.FreeOfChargeAmount : childModifier.FreeOfChargeAmount;
        }
    }
}
