using System;

namespace ObriRel.WebArrivals.Core;

/// <summary>
/// Исключение при выполнении API запроса
/// </summary>
public class ApiRequestException : Exception
{
    /// <summary>
    /// Инициализирует экземпляр исключения
    /// </summary>
    /// <param name="message">Сообщение об ошибке</param>
    /// <param name="innerException">Внутреннее исключение</param>
    public ApiRequestException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
