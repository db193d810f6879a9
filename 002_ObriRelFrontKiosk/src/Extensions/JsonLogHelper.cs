using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriRel.Front.Kiosk.Extensions
{
    public static class JsonLogHelper
    {
        /// <summary>
        /// Сериализует объект в JSON, обрезая строковые поля, заданные YAML-подобным списком (через запятую).
        /// </summary>
        /// <param name="obj">Объект для сериализации</param>
        /// <param name="maxLength">Максимальная длина строкового поля</param>
        /// <param name="propertyPathsOrNames">YAML-подобный список свойств или путей: "ExternalProductId,Detail.UrlImages"</param>
        /// <returns>Укороченная JSON-строка</returns>
        public static string SerializeWithTruncatedFields(object obj, int maxLength = 50, params string[] propertyPathsOrNames)
        {
            // Returns the literal text "null" rather than an empty string, so a log line still
            // shows that nothing was passed.
            if (obj == null)
                return "null";

            JToken jObj;

            // Проверяем, строка ли это или уже объект
            if (obj is string jsonStr && jsonStr.TrimStart().StartsWith("{"))
            {
                // Уже JSON-строка, сразу парсим
                jObj = JObject.Parse(jsonStr);
            }
            else
            {
                // Сериализуем объект в JSON и парсим
                var json = JsonConvert.SerializeObject(obj);
                jObj = JToken.Parse(json);
            }

            // Each entry is first tried as a JSON path; only when that path matches nothing is it
            // treated as a property name searched at every depth, case-insensitively.
            foreach (var path in propertyPathsOrNames.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                // Сначала пробуем точный путь
                var token = jObj.SelectToken(path);
                if (token == null)
                {
                    // Если не нашли, ищем по имени во всём JSON
                    var descendants = ((jObj as JContainer)?.Descendants() ?? Enumerable.Empty<JToken>())
                        .OfType<JProperty>()
                        .Where(p => string.Equals(p.Name, path, StringComparison.OrdinalIgnoreCase))
                        .Select(p => p.Value)
                        .ToList();

                    // The matches are collected into a list before editing, so changing values
                    // does not disturb the Descendants enumeration.
                    foreach (var t in descendants)
                        TruncateStringValue(t, maxLength);
                }
                else
                {
                    TruncateStringValue(token, maxLength);
                }
            }

            return jObj.ToString(Formatting.None);
        }

        /// <summary>
        /// Only string values are shortened; numbers, objects and arrays under a matched path are
        /// left as they are.
        /// </summary>
        private static void TruncateStringValue(JToken token, int maxLength)
        {
            if (token is JValue value && value.Type == JTokenType.String)
            {
                var str = value.ToString();
                // With maxLength 50, a 60-character string keeps its first 50 characters plus the
                // "...(truncated)" marker, so the result is longer than maxLength.
                if (str.Length > maxLength)
                    value.Value = str.Substring(0, maxLength) + "...(truncated)";
            }
        }
    }
}
