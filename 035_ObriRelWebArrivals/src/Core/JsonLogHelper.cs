/*
 * Produces a compact JSON string for logging in which chosen string values are cut to a maximum
 * length. The input is turned into a JToken tree, and each requested path or property name is
 * looked up. Matching string values are shortened in place, and the tree is then written out on
 * one line.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriRel.WebArrivals.Core;

public static class JsonLogHelper
{
    /// <summary>
    /// Each entry is first tried as a JSON path. If that finds nothing, it is used as a property
    /// name matched case-insensitively anywhere in the tree. Non-string values are left as they
    /// are.
    /// </summary>
    public static string SerializeWithTruncatedFields(object obj, int maxLength = 50, params string[] propertyPathsOrNames)
    {
        if (obj == null)
        {
            return "null";
        }

        JToken jObject;
        // A string whose text starts with '{' after leading whitespace is parsed as ready JSON;
        // any other string is serialized, so it becomes a quoted JSON string value.
        if (obj is string readyJson && readyJson.TrimStart().StartsWith("{"))
        {
            jObject = JToken.Parse(readyJson);
        }
        else
        {
            jObject = JToken.Parse(JsonConvert.SerializeObject(obj));
        }

        foreach (var path in propertyPathsOrNames.Where(p => !string.IsNullOrWhiteSpace(p)))
        {
            var token = jObject.SelectToken(path);

            if (token == null)
            {
                // A root that is a plain value rather than a container has no descendants, so the
                // name lookup finds nothing and the value stays untouched.
                foreach (var targetToken in ((jObject as JContainer)?.Descendants() ?? Enumerable.Empty<JToken>())
                             .OfType<JProperty>()
                             .Where(p => string.Equals(p.Name, path, StringComparison.OrdinalIgnoreCase))
                             .Select(p => p.Value)
                             .ToList())
                {
                    TruncateStringValue(targetToken, maxLength);
                }

                continue;
            }

            TruncateStringValue(token, maxLength);
        }

        return jObject.ToString(Formatting.None);
    }

    private static void TruncateStringValue(JToken token, int maxLength)
    {
        if (token is JValue { Type: JTokenType.String } jValue)
        {
            var original = jValue.ToString();
            if (original.Length > maxLength)
            {
                // Example: with maxLength 5, "abcdefgh" becomes "abcde...(truncated)", while a
                // value of exactly 5 characters is kept as is.
                jValue.Value = original.Substring(0, maxLength) + "...(truncated)";
            }
        }
    }
}
