/*
 * Issues and checks one-time codes that confirm a guest's loyalty identifier, such as a phone
 * number, within an order. RequestCodeOperation draws a random four-digit code, lets the
 * configured verification type send or replace it, and stores it in the order's external data
 * under VerifyCodesKey as a JSON dictionary keyed by identifier. VerifyCodeOperation reads that
 * dictionary back from the same order, checks the guest's code against the stored code and, for
 * PIN verification, against the PIN fetched again from the transport API, then writes the entry
 * back marked verified. Verification therefore needs an earlier request for the same order and
 * identifier. Sending failures raise ExternalOperationException 2301, and code failures raise
 * 2302.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.IikoTransportApiClient.DTOs.Exceptions;
using ObriRel.Front.IIkoCard5.DTOs;
using ObriRel.Front.IIkoCard5.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
    {
        /// <summary>
        /// The order must already exist on this terminal; an unknown OrderId throws before any code
        /// is sent.
        /// </summary>
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyRequestCodeRequest.OrderId)
                        ?? throw new Exception($"Order with id {loyaltyRequestCodeRequest.OrderId} not found.");

            var randomBytes = new byte[4];
            _random.GetBytes(randomBytes);
            // Four random bytes modulo 8999 plus 1000 give a code from 1000 to 9998; for example,
            // a drawn value of 9000 gives 9000 % 8999 = 1, so the code is "1001".
            var code = (1000 + BitConverter.ToUInt32(randomBytes, 0) % 8999).ToString();

            VerificationType verificationType;
            // The plugin keeps separate verification types for registration and for sign-in, and
            // the type chosen here is also stored with the code so VerifyCodeOperation knows how
            // to check it.
            switch (loyaltyRequestCodeRequest.TargetAction)
            {
                case TargetAction.Register:
                    ProcessVerificationType(IIkoCard5Plugin.RegisterVerifyType, loyaltyRequestCodeRequest, ref code);
                    verificationType = IIkoCard5Plugin.RegisterVerifyType;
                    break;
                case TargetAction.Auth:
                    ProcessVerificationType(IIkoCard5Plugin.AuthVerifyType, loyaltyRequestCodeRequest, ref code);
                    verificationType = IIkoCard5Plugin.AuthVerifyType;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(loyaltyRequestCodeRequest.TargetAction), loyaltyRequestCodeRequest.TargetAction, "Unknown target action.");
            }

            // A missing or empty entry starts a new dictionary, so the first request in an order
            // needs no prior data.
            var data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, VerifyCodesKey);
            var verificationCodes = !string.IsNullOrEmpty(data)
                ? JsonConvert.DeserializeObject<Dictionary<string, VerificationData>>(data)
                : new Dictionary<string, VerificationData>();

            // Dictionary.Add throws on a duplicate key, so a repeated request first drops the
            // older code; only the newest code per identifier stays valid.
            if (verificationCodes.ContainsKey(loyaltyRequestCodeRequest.Identifier))
            {
                verificationCodes.Remove(loyaltyRequestCodeRequest.Identifier);
            }

            verificationCodes.Add(loyaltyRequestCodeRequest.Identifier,
                new VerificationData(code, false, verificationType, loyaltyRequestCodeRequest.Identifier, loyaltyRequestCodeRequest.IdentifierType));
            // The whole dictionary is written back, keeping codes for the order's other
            // identifiers.
            PluginContext.Operations.AddOrderExternalData(VerifyCodesKey, JsonConvert.SerializeObject(verificationCodes), false, order, _credentials);

            return new LoyaltyRequestCodeResponse
            {
                CodeType = verificationType
            };
        }

        /// <summary>
        /// Sends or replaces the code according to the type; when it returns normally, the code
        /// (possibly changed through ref) is the one RequestCodeOperation stores.
        /// </summary>
        private void ProcessVerificationType(VerificationType verificationType, LoyaltyRequestCodeRequest request, ref string code)
        {
            switch (verificationType)
            {
                case VerificationType.Test:
                    PluginContext.Log.Warn($"Is test mode, generated code is '{code}'");
                    return;
                case VerificationType.Sms:
                    try
                    {
                        // A false result from SendSms throws 2301 here; the catch below handles
                        // only the negative SMS balance case.
                        if (!IIkoCard5Plugin.TransportApiClient.SendSms(request.Identifier, code))
                        {
                            throw new ExternalOperationException(2301, "SMS sending error.");
                        }
                    }
                    catch (NegativeSmsBalanceException)
                    {
                        // The message shown on the front depends on where verification happens and
                        // on the sign-in verification type; any combination not listed falls back
                        // to the None message.
                        string message;
                        switch (IIkoCard5Plugin.VerifyPointType)
                        {
                            case VerificationPointType.None:
                                message = Properties.Resources.SmsBalanceZero_None_Sms;
                                break;
                            case VerificationPointType.OnAuth when IIkoCard5Plugin.AuthVerifyType.Equals(VerificationType.Sms)
                                                                   || IIkoCard5Plugin.AuthVerifyType.Equals(VerificationType.Pin):
                                message = Properties.Resources.SmsBalanceZero_OnAuth_Sms;
                                break;
                            case VerificationPointType.OnPay when IIkoCard5Plugin.AuthVerifyType.Equals(VerificationType.Sms):
                                message = Properties.Resources.SmsBalanceZero_OnPay_Sms;
                                break;
                            case VerificationPointType.OnPay when IIkoCard5Plugin.AuthVerifyType.Equals(VerificationType.Pin):
                                message = Properties.Resources.SmsBalanceZero_OnAuth_Sms;
                                break;
                            default:
                                message = Properties.Resources.SmsBalanceZero_None_Sms;
                                break;
                        }

                        PluginContext.Operations.AddErrorMessage(message, "External IikoCard Plugin");
                        throw new ExternalOperationException(2301, "SMS sending error.");
                    }
                    return;
                case VerificationType.Pin:
                    // With the extra PIN check disabled, the random code is stored unchanged and
                    // is never sent; VerifyCodeOperation then accepts only the live PIN for this
                    // type.
                    if (Properties.Settings.Default.ExtraPinCodeCheckDisabled)
                    {
                        return;
                    }

                    // Otherwise the stored code becomes the customer's PIN itself, so the guest
                    // later enters their PIN.
                    TryHandlePinVerification(request.IdentifierType, request.Identifier, ref code);
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(verificationType), verificationType, "Unknown verify type.");
            }
        }

        /// <summary>
        /// Returns true whenever it returns, because an unobtainable PIN throws 2302 instead, and
        /// an identifier type other than PHONE throws from ConvertIdentifierTypeToString.
        /// </summary>
        private bool TryHandlePinVerification(IdentifierType identifierType, string identifier, ref string code)
        {
            var identifierTypeName = ConvertIdentifierTypeToString(identifierType);
            var customerInfo = IIkoCard5Plugin.TransportApiClient.GetCustomerInfo(identifierTypeName, identifier);
            if (!PinCodeHelper.TryGetPinCode(customerInfo, out code))
            {
                throw new ExternalOperationException(2302, "Failed to obtain PIN code.");
            }

            return true;
        }

        private string ConvertIdentifierTypeToString(IdentifierType identifierType)
        {
            switch (identifierType)
            {
                case IdentifierType.PHONE:
                    return "phone";
                default:
                    throw new ArgumentOutOfRangeException(nameof(identifierType), identifierType, "Unsupported identifier type!");
            }
        }

        /// <summary>
        /// Every failure throws instead of returning a negative status, so a returned response
        /// always reports "OK".
        /// </summary>
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyVerifyCodeRequest.OrderId)
                        ?? throw new Exception($"Order with id {loyaltyVerifyCodeRequest.OrderId} not found.");

            var data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, VerifyCodesKey);
            if (string.IsNullOrEmpty(data))
            {
                throw new Exception($"External data not found in order {order.Id}");
            }

            // The literal JSON "null" deserializes to null, which is why this second check is
            // needed after the empty-string check.
            var verificationCodes = JsonConvert.DeserializeObject<Dictionary<string, VerificationData>>(data)
                                    ?? throw new Exception("Data is empty. Verify code not found.");

            if (!verificationCodes.TryGetValue(loyaltyVerifyCodeRequest.Identifier, out var verificationData))
            {
                throw new Exception("Generated code not found by indentifier.");
            }

            PluginContext.Log.Info($"Checking code from request for identifier '{loyaltyVerifyCodeRequest.Identifier}'");

            var pinCode = "";
            // The && chain asks the transport API for the PIN only when the stored type is Pin,
            // and it compares the live PIN with the request code.
            var pinVerified = verificationData.Type == VerificationType.Pin
                              && TryHandlePinVerification(verificationData.IdentifierType, verificationData.Identifier, ref pinCode)
                              && pinCode.Equals(loyaltyVerifyCodeRequest.Code);
            var codeVerified = verificationData.Code.Equals(loyaltyVerifyCodeRequest.Code);

            // With the extra check disabled and type Pin, only the live PIN passes; in every other
            // case either the stored code or the live PIN passes. For example, a stored Pin entry
            // with code "4821" and an entered "4821" passes while the extra check is enabled, even
            // if the live PIN has since changed.
            if (!(Properties.Settings.Default.ExtraPinCodeCheckDisabled && verificationData.Type == VerificationType.Pin ? pinVerified : codeVerified | pinVerified))
            {
                throw new ExternalOperationException(2302, "Incorrect code.");
            }

            verificationData.Verified = true;
            // Rewrites the entry with Verified set and the entered code, keeping its type and
            // identifier type, so later steps can see that this identifier was confirmed in this
            // order.
            if (verificationCodes.ContainsKey(loyaltyVerifyCodeRequest.Identifier))
            {
                verificationCodes.Remove(loyaltyVerifyCodeRequest.Identifier);
            }

            verificationCodes.Add(loyaltyVerifyCodeRequest.Identifier,
                new VerificationData(loyaltyVerifyCodeRequest.Code, verificationData.Verified, verificationData.Type,
                    loyaltyVerifyCodeRequest.Identifier, verificationData.IdentifierType));
            PluginContext.Operations.AddOrderExternalData(VerifyCodesKey, JsonConvert.SerializeObject(verificationCodes), false, order, _credentials);

            return new LoyaltyVerifyCodeResponse { Status = "OK" };
        }
    }
}
