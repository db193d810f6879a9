/*
 * Treats a loyalty API response as successful when its status equals "ok" in any letter case;
 * otherwise it hands back the response message as the error text.
 */
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;

namespace ObriRel.Loyalty.Briraria.SailPlay.Helpers
{
    public class ExternalProcessorHelper : IExternalProcessorHelper
    {
        private const string SuccessfulOperationCode = "ok";

        public bool IsSuccessfulResponse(Response response, out string errorMessage)
        {
            if (response is not null && response.Status.ToLower().Equals(SuccessfulOperationCode)) 
            {
                errorMessage = string.Empty;
                return true;
            }

            // A null response yields a null error message, not an empty one.
            errorMessage = response?.Message;
            return false;
        }
    }
}
