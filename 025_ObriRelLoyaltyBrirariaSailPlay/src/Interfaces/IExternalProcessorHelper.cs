/*
 * Reports whether a Response counts as successful and hands back an error message through an out
 * parameter.
 */
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;

namespace ObriRel.Loyalty.Briraria.SailPlay.Interfaces
{
    public interface IExternalProcessorHelper
    {
        /// <summary>
        /// Возвращает успешный ли ответ
        /// </summary>
        bool IsSuccessfulResponse(Response response, out string errorMessage);
    }
}
