using ObriRel.AlfaSBP.ApiClient.Enums;

namespace ObriRel.AlfaSBP.ApiClient.Models
{
    /// <summary>
    /// Decides which eligibility refusals still let a reversal call go ahead.
    /// </summary>
    public static class QrReversalRules
    {
        /// <summary>
        /// Можно ли выполнять фактический возврат, если проверка доступности уже вернула Available=false.
        /// Основной сценарий — AlreadyReversed: деньги уже возвращены по ReversalId, повторный
        /// вызов reversal вернёт QR5051 «Отмена на сумму более доступной», но терминал корректно
        /// переведёт заказ в финальный Success. Все остальные причины отказа в эту категорию
        /// не входят и блокируют сам возврат.
        /// </summary>
        public static bool AllowsRedundantReversal(QrReversalFailureReason reason)
            => reason == QrReversalFailureReason.AlreadyReversed;
    }
}
