/*
 * Extension that serializes any object to indented JSON, skipping references that would loop back.
 */
using Newtonsoft.Json;

namespace SymeVo.WelsaRix
{
    static class Helper
    {
        internal static string GetJson<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}
