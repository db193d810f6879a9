/*
 * Converts any object to UTF-8 JSON bytes and back with Newtonsoft.Json, so the two methods
 * round-trip a value when both use the same type.
 */
using Newtonsoft.Json;
using System.Text;

namespace Get.Component.ExternalOperations.Helpers
{
    public static class ByteConvertHelper
    {
        public static byte[] ConvertToByteArray<T>(this T objectToConvert)
        {
            var paramsJson = JsonConvert.SerializeObject(objectToConvert);
            return Encoding.UTF8.GetBytes(paramsJson);
        }

        public static T ConvertByteArrayToType<T>(this byte[] bytesResponse)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytesResponse));
        }

    }
}
