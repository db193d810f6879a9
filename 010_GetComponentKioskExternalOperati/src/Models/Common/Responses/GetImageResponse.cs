/*
 * Image response holding a data URI built from raw base64 and an image format.
 */
using System;
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    public class GetImageResponse
    {
        public GetImageResponse()
        {
        }

        public GetImageResponse(string base64Image, ImageFormat imageFormat)
        {
            // For example, an enum member named png and the data AAA give
            // data:image/png;base64,AAA. An undefined enum value yields an empty format segment.
            Base64Image = $"data:image/{Enum.GetName(typeof(ImageFormat), imageFormat)};base64,{base64Image}";
        }

        /// <summary>
        /// Данные base64 с информацией о картинке: data:image/png;base64,...
        /// </summary>
        [JsonProperty("base64Image")]
        public string Base64Image { get; private set; }
    }
}
