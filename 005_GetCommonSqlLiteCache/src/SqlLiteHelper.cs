using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Get.Common.SqlLiteCache;


/// <summary>
/// Keys are stored as invariant-culture text so they read back the same under any locale.
/// </summary>
internal static class SqlLiteHelper
{
    /// <summary>Convert any key (assumed to be IConvertible) to an invariant culture string.</summary>
    public static string? KeyToString<K>(K key)
        => key is null
           ? null
           : Convert.ToString(key, CultureInfo.InvariantCulture); // handles bool,int,Guid,etc.


    /// <summary>
    /// Returns null or default(T) when the JSON text is "null".
    /// </summary>
    internal static T? Deserialize<T>(string json, JsonSerializerSettings settings)
        => JsonConvert.DeserializeObject<T>(json, settings);

    internal static string Serialize(object? value, JsonSerializerSettings settings)
        => JsonConvert.SerializeObject(value, settings);
}
