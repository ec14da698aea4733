/*
 * A serializer that turns objects into strings and back and reports the media type it uses.
 */
namespace GarvaRel.Shared.Network
{
    public interface IRestSerializer
    {
        string Serialize(object value);
        T Deserialize<T>(string value);
        string MediaType { get; }
    }
}
