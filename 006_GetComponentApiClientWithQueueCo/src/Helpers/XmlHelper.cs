/*
 * Converts between objects and XML strings through extension methods used by the client's XML
 * format. Deserialization reads through an XmlReader with DTD processing prohibited and no
 * resolver, so input containing a DOCTYPE throws and no external resources are loaded.
 * Serialization writes through XmlSerializer into a StringWriter.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Get.Component.ApiClientWithQueueComponent.Helpers
{
    internal static class XmlHelper
    {
        #region Covnverters
        internal static T DeserializeObject<T>(this string toDeserialize)
        {
            using var textReader = new System.IO.StringReader(toDeserialize);
            using var xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            var xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(xmlReader);
        }

        internal static string SerializeObject<T>(this T toSerialize)
        {
            // Uses the runtime type, so a derived object is written with its own members; a null
            // argument throws at GetType.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            using (var textWriter = new System.IO.StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }
        #endregion
    }
}
