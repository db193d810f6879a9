/*
 * Immutable result of a refund attempt: a success flag, a QrRefundResultType and a message. Each
 * static factory pairs one result type with its flag, so only Success sets IsSucceeded to true.
 * Each factory takes an optional message with a Russian default text.
 */
using ObriRel.AlfaSBP.ApiClient.Enums;

namespace ObriRel.AlfaSBP.ApiClient.Models
{
    public class QrRefundResult
    {
        public bool IsSucceeded { get; }

        public QrRefundResultType ResultType { get; }

        public string ResultMessage { get; }

        /// <summary>
        /// The public constructor does not link IsSucceeded to ResultType; only the factories below
        /// keep the two consistent.
        /// </summary>
        public QrRefundResult(bool isSucceeded, QrRefundResultType resultType, string resultMessage)
        {
            IsSucceeded = isSucceeded;
            ResultType = resultType;
            ResultMessage = resultMessage;
        }

        /// <summary>
        /// The default text applies only when the argument is omitted; passing null explicitly
        /// stores null as the message.
        /// </summary>
        public static QrRefundResult Success(string message = "Операция выполнена успешно")
            => new QrRefundResult(true, QrRefundResultType.Success, message);

        public static QrRefundResult Rejected(string message = "Возврат отклонён")
            => new QrRefundResult(false, QrRefundResultType.Rejected, message);

        public static QrRefundResult InsufficientBalance(string message = "Недостаточно средств")
            => new QrRefundResult(false, QrRefundResultType.InsufficientBalance, message);

        public static QrRefundResult NotAllowed(string message = "Операция не разрешена")
            => new QrRefundResult(false, QrRefundResultType.NotAllowed, message);

        public static QrRefundResult Timeout(string message = "Таймаут операции")
            => new QrRefundResult(false, QrRefundResultType.Timeout, message);

        public static QrRefundResult AttemptsLimitExceeded(string message = "Превышено число попыток")
            => new QrRefundResult(false, QrRefundResultType.AttemptsLimitExceeded, message);

        /// <summary>
        /// Catch-all failure for outcomes that have no more specific result type.
        /// </summary>
        public static QrRefundResult Error(string message = "Произошла ошибка при выполнении возврата")
            => new QrRefundResult(false, QrRefundResultType.Error, message);
    }
}
