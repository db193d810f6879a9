using Resto.Front.Api;

namespace ObriRel.Front.IIkoCard5.Helpers
{
    /// <summary>
    /// Хэлпер для хранения методов класса <see cref="IIkoCard5Plugin"/>.
    /// Нужен для проведения рефакторинга.
    /// </summary>
    public class Helper
    {
        public static bool IsSecondBlockReady { get; set; }

        /// <summary>
        /// Проврека возможности использования оплаты бонусами 
        /// </summary>
        public static bool IsBonusPaymentAvailable()
        {
            // Получаем типы оплат на кассе и в киоске.
            var kioskPaymentType = ExternalOperations.PaymentTypeKiosk;
            // Bonus payment needs both the kiosk and the cash-desk payment types; the check below
            // reads properties of both.
            var nonKioskPaymentType = IIkoCard5Plugin.PayPaymentType;
            // Without a kiosk payment type there is nothing to combine with, so bonus payment is
            // reported unavailable.
            if (kioskPaymentType == null)
            {
                PluginContext.Log.Error("Kiosk payment type not found.");
                return false;
            }

            // Проверяем, можем ли мы применять их с тем, как сконфигурированы типы
            if (nonKioskPaymentType.IsCombinable && kioskPaymentType.IsCombinable &&
                ((nonKioskPaymentType.PrintCheque == kioskPaymentType.PrintCheque) ||
                 nonKioskPaymentType.FiscalizeAsDiscount || nonKioskPaymentType.ProcessAsDiscount
                 || kioskPaymentType.FiscalizeAsDiscount || kioskPaymentType.ProcessAsDiscount))
            {
                return true;
            }

            // This log text appears at every check, so a misconfigured pair shows up on each
            // attempt until the front is restarted.
            PluginContext.Log.Error("Payment with bonuses is unavailable at the kiosk. " +
                                    $"Non-combinable payment types are configured. Please configure the payment types correctly and restart iikoFront.");
            return false;
        }
    }
}
