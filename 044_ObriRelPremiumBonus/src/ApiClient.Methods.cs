/*
 * Wraps each loyalty-service call the plugin makes. A method builds or receives a request DTO,
 * posts it through Request under an endpoint name, and then inspects the returned status and body.
 * On HTTP 200 the body is deserialized into a typed response, and its Success flag mostly decides
 * between returning and throwing. Any other status has its body parsed as an ErrorResponse and
 * turned into an exception carrying its Logger and ErrorDescription text. The methods share only
 * the settings-backed fields of the other half of this partial class, and the client itself
 * enforces no call order.
 */
namespace ObriRel.PremiumBonus 
{
    using System;
    using System.Net;
    using DTOs;
    using Newtonsoft.Json;

    internal partial class ApiClient
    {
        /// <summary>
        /// Sends phone, name and optional card number to buyer-register and reads the reply with
        /// the same shape as a buyer lookup. The result is the is_registered flag, so a successful
        /// call can still return false, while a false Success throws.
        /// </summary>
        internal bool RegisterGuest(string guestPhone, string guestName, string cardNumber = null)
        {
            var requestObject = new RegisterGuestRequest(guestPhone, guestName, cardNumber);

            var apiResponse = Request("buyer-register", requestObject);
            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<IdentifyResponse>(apiResponse.Value);
                if (!response.Success)
                {
                    throw new Exception("Response returned a unsuccess result");
                }
                return response.IsRegister;
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to identify.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription + " ");
            }
        }

        /// <summary>
        /// Unlike its neighbours, this method reports a false Success as a false return instead of
        /// throwing, so a rejected code does not raise; only a non-200 status does.
        /// </summary>
        internal bool VerifyConfirmationCode(string guestPhone, string confirmationCode)
        {
            var requestObject = new VerifyConfirmationCodeRequest(guestPhone, confirmationCode);

            var apiResponse = Request("verify-confirmation-code", requestObject);

            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<Response>(apiResponse.Value);
                return response.Success;
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to verify confirmation code.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription + " ");
            }
        }

        /// <summary>
        /// Returns true or throws: a 200 reply with Success false raises, and there is no path that
        /// yields false.
        /// </summary>
        internal bool SendRegisterCode(string guestPhone)
        {
            var requestObject = new RegisterCodeRequest(guestPhone);

            var apiResponse = Request("send-register-code", requestObject);
            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<Response>(apiResponse.Value);
                if (!response.Success)
                {
                    throw new Exception("Response returned a unsuccess result");
                }
                return true;
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to send register code.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription+ " ");
            }
        }

        /// <summary>
        /// Uses the same endpoint and request as Identify, but returns only the is_registered flag,
        /// and a false Success throws before that flag is read.
        /// </summary>
        internal bool IsClientRegistered(string identificator)
        {
            var requestObject = new IdentifyRequest(identificator);

            var apiResponse = Request("buyer-info", requestObject);
            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<IdentifyResponse>(apiResponse.Value);
                if (!response.Success)
                {
                    throw new Exception("Response returned a unsuccess result");
                }
                return response.IsRegister;
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to identify.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription + " ");
            }
        }
        
        /// <summary>
        /// Returns the full lookup result for a registered, unblocked buyer, and null otherwise.
        /// </summary>
        internal IdentifyResponse Identify(string identificator)
        {
            var requestObject = new IdentifyRequest(identificator);

            var apiResponse = Request("buyer-info", requestObject);
            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<IdentifyResponse>(apiResponse.Value);
                // These checks run before Success is looked at, so a reply that is unsuccessful
                // but also unregistered or blocked yields null instead of an exception. A missing
                // blocked value counts as not blocked, e.g. is_registered true with blocked absent
                // passes through.
                if (!response.IsRegister || (response.Blocked.HasValue && response.Blocked.Value))
                {
                    return null;
                }
                // Here the exception text holds the raw response body rather than the parsed error
                // fields.
                return response.Success ? response : throw new Exception("An error occurred while trying to identify.\n" + apiResponse.Value);
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to identify.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription + " ");
            }
        }

        /// <summary>
        /// Posts the caller's WriteOffRequest unchanged to write-off-request and returns the parsed
        /// reply only when Success is true.
        /// </summary>
        internal WriteOffResponse Calculate(WriteOffRequest writeOffRequest)
        {
            var apiResponse = Request("write-off-request", writeOffRequest);
            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<WriteOffResponse>(apiResponse.Value);
                return response.Success ? response : throw new Exception("An error occurred while trying to calculate.\n" + apiResponse.Value);
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to calculate.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription + " ");
            }
        }

        /// <summary>
        /// PurchaseRequest extends WriteOffRequest, so the same order data plus the purchase fields
        /// goes to the purchase endpoint; a false Success throws with the raw body.
        /// </summary>
        internal PurchaseResponse AddPurchase(PurchaseRequest purchaseRequest)
        {
            var apiResponse = Request("purchase", purchaseRequest);
            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<PurchaseResponse>(apiResponse.Value);
                return response.Success ? response : throw new Exception("An error occurred while trying to add purchase.\n" + apiResponse.Value);
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to add purchase.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription + " ");
            }
        }

        /// <summary>
        /// Posts to cancel-purchase; the reply type adds nothing to Response, so only the base
        /// fields reach the caller.
        /// </summary>
        internal CancelPurchaseResponse CancelPurchase(CancelPurchaseRequest purchaseRequest)
        {
            var apiResponse = Request("cancel-purchase", purchaseRequest);
            if (apiResponse.Key == HttpStatusCode.OK)
            {
                var response = JsonConvert.DeserializeObject<CancelPurchaseResponse>(apiResponse.Value);
                return response.Success ? response : throw new Exception("An error occurred while trying to cancel purchase.\n" + apiResponse.Value);
            }
            else
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(apiResponse.Value);
                throw new Exception("An error occurred while trying to cancel purchase.[" + errorResponse.Logger + "] \n" + errorResponse.ErrorDescription + " ");
            }
        }
    }
}
