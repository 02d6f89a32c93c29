/*
 * Converts objects to and from XML strings with XmlSerializer, using in-memory string readers and
 * writers instead of files.
 */
using System.IO;
using System.Xml.Serialization;


namespace CommonUtilsCore
{
    public class XMLUtils
    {
        public T Deserialize<T>(string input) where T : class
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));

            using (StringReader sr = new StringReader(input))
            {
                return (T)ser.Deserialize(sr);
            }
        }

        public string Serialize<T>(T ObjectToSerialize)
        {
            // Uses the runtime type rather than T, so a derived instance serializes with its own
            // members; a null argument throws here.
            XmlSerializer xmlSerializer = new XmlSerializer(ObjectToSerialize.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, ObjectToSerialize);
                return textWriter.ToString();
            }
        }

    }
}
