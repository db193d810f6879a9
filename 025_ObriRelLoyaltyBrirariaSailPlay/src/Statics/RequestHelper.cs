using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.Statics
{
    /// <summary>
    /// Flattens request objects into form fields.
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// Преобразует все Property в объекте в KeyValuePair, чтобы использовать в запросе
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> GetProperties(object obj)
        {
            var result = new List<KeyValuePair<string, string>>();

            // This only works when every serialized property is a scalar. A nested object or array
            // fails to deserialize into Dictionary<string, string>.
            foreach (var kvp in JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(obj)))
            {
                result.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
            }

            return result ?? new List<KeyValuePair<string, string>>();
        }
    }
}
