/*
 * Converts translation dictionaries between locale keys in memory and language-id keys in JSON,
 * using ConfigStorage.LanguagesFromConfig for both directions. On write, each locale is mapped to
 * its language Id; unknown locales are left out and added to ConfigStorage.BadLanguages. On read,
 * each Id is mapped back to its Locale, and unknown ids are dropped silently.
 */
using ObriRel.Front.Kiosk.Services;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Converters;

public class TranslationsConverter: JsonConverter<Dictionary<string, string>>
{
    public override void WriteJson(JsonWriter writer, Dictionary<string, string>? value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        foreach(var item in value)
        {
            var language = ConfigStorage.LanguagesFromConfig.FirstOrDefault(lang => lang.Locale == item.Key);
            if(language is not null)
            {
                writer.WritePropertyName(language.Id);
                writer.WriteValue(item.Value);
            }
            else
            {
                ConfigStorage.BadLanguages.Add(item.Key);
            }
        } 
        writer.WriteEndObject();
    }

    public override Dictionary<string, string>? ReadJson(JsonReader reader, Type objectType, Dictionary<string, string>? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var translationsDict = new Dictionary<string, string>();
        // A JSON null gives an empty dictionary, never null.
        var jObject = serializer.Deserialize<Dictionary<string, string>>(reader);

        if(jObject is not null)
        {
            foreach(var item in jObject)
            {
                var language = ConfigStorage.LanguagesFromConfig.FirstOrDefault(lang => lang.Id == item.Key);
                if(language is not null)
                {
                    // If a config language has Id "2" and Locale "en-US", then {"2":"Hi"} reads as
                    // {"en-US":"Hi"}. If two ids share a locale, the later value wins.
                    translationsDict[language.Locale] = item.Value;
                }
            }
        }

        return translationsDict;
    }
}
