/*
 * A JSON-RPC error that also carries an additionalInfo list; the constructor fills it with one
 * plain-text entry marked for display, whose header is Error and whose footer is the given error
 * message.
 */
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTO
{
    internal class JsonRpcExceptionWithAdditionalInfo : JsonRpcException
    {
        public JsonRpcExceptionWithAdditionalInfo(int code, string message, object data, string errorMessage) : base(code, message, data)
        {
            AdditionalInfo = new List<AdditionalInfoResult> 
            { new AdditionalInfoResult { Data = string.Empty, Operation = "Display", Type = AdditionalInfoType.Received, Header = "Error", Footer = errorMessage, DataType = AdditionalInfoDataType.PlainText } 
            };
        }

        [JsonProperty("additionalInfo")]
        public List<AdditionalInfoResult> AdditionalInfo { get; set; }
    }
}
