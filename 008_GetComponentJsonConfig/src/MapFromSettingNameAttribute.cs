/*
 * Gives a settings property the legacy setting name that migration reads instead of the property's
 * own name.
 */
namespace Get.Component.JsonConfig;

[AttributeUsage(AttributeTargets.Property)]
public class MapFromSettingNameAttribute : Attribute
{
    public string SourceName { get; }

    public MapFromSettingNameAttribute(string sourceName)
    {
        SourceName = sourceName;
    }
}
