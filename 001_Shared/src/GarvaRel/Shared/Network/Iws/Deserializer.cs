/*
 * Adapts XmlSerializer to IRestSerializer for reading responses only. Serialize always throws
 * NotSupportedException, and MediaType is empty.
 */
using System.IO;
using System.Xml.Serialization;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Shared.Network.Iws
{
    class Deserializer : IRestSerializer
    {
        public string Serialize(object value)
        {
            throw new System.NotSupportedException();
        }
        public T Deserialize<T>(string value)
        {
            // A null or empty body gives default(T) instead of an XML parse exception.
            if (string.IsNullOrEmpty(value))
                return default(T);

            var xmlReader = new XmlSerializer(typeof(T));
            return (T)xmlReader.Deserialize(new StringReader(value));
        }

        public string MediaType
        {
            get { return "";  }
        }
    }
}
