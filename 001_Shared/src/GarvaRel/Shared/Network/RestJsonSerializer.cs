/*
 * Turns objects into JSON and back with Json.NET's default settings; RestClient uses MediaType as
 * the content type of JSON bodies.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Network
{
    public class RestJsonSerializer : IRestSerializer
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }

        public string MediaType
        {
            get { return "application/json"; }
        }
    }
}
