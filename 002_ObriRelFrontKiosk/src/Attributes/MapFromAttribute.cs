/*
 * Attaches a source name to a property; AttributeUsage restricts it to properties.
 */
namespace ObriRel.Front.Kiosk.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MapFromAttribute: Attribute
    {
        public string SourceName { get; }
    
        public MapFromAttribute(string sourceName)
        {
            SourceName = sourceName;
        }
    }
}
