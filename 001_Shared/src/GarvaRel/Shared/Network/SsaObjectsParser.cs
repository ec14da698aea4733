/*
 * Reads SSA JSON with Newtonsoft.Json through two read-only converters, each choosing a concrete
 * subclass and then populating it. SsaObjectConverter chooses by the Type field, given as a number
 * or a name. Before populating, it rewrites an integer When through SecToDateTime.
 * SsaGeoObjectConverter chooses by which of the Point, Polyline or Polygon keys is present.
 * Unknown kinds return null instead of throwing.
 */
using System;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarvaRel.Shared.Network
{
    public class SsaObjectsParser
    {
        /// <summary>
        /// One settings object per parser; the converters hold no fields, so every Deserialize call
        /// reuses them.
        /// </summary>
        private readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            Converters = { new SsaObjectConverter(), new SsaGeoObjectConverter() }
        };

        /// <summary>
        /// The converters apply wherever a member is declared exactly as SsaObject or SsaGeoObject,
        /// at any depth in T. CanConvert tests for exact type equality, so a member declared as a
        /// subclass is read without them.
        /// </summary>
        public T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, settings);
        }

        /// <summary>
        /// Names match ignoring case, so "type", "Type" and "TYPE" all find the same token.
        /// </summary>
        private static JToken GetValue(JObject json, string name)
        {
            return json.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Turns one JSON object into the SsaObject subclass that its Type names. Writing is not
        /// supported, so this path only reads.
        /// </summary>
        private class SsaObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(SsaObject);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null returns null without loading, because JObject.Load rejects a token
                // that does not start an object.
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                // Loads the whole object first, so Type is found wherever it appears among the
                // properties.
                var json = JObject.Load(reader);
                SsaObject ssaObject = CreateSsaObject(GetValue(json, "Type"));
                // A missing or unknown Type gives null; RemoteSsaObjects drops such null entries
                // from its list.
                if (ssaObject == null)
                {
                    Logger.Verbose("SsaObjectsParser - skipping SSA object of unknown type " + GetValue(json, "Type"));
                    return null;
                }
                var when = GetValue(json, "When");
                // Only an integer When is converted, and a string or date value is left for the
                // serializer. Example: When 60 is replaced by the DateTime that SecToDateTime
                // returns for 60.
                if (when != null && when.Type == JTokenType.Integer)
                {
                    // Replace edits the loaded JObject in place, so the populate step below reads
                    // the converted value.
                    when.Replace(new JValue(when.Value<long>().SecToDateTime()));
                }
                using (var objectReader = json.CreateReader())
                {
                    // Fills the already chosen instance from the edited JSON with the same
                    // serializer, so nested SsaGeoObject members go through the geo converter.
                    serializer.Populate(objectReader, ssaObject);
                }
                return ssaObject;
            }

            /// <summary>
            /// Maps a Type token to a new, empty instance, or to null when no class fits.
            /// </summary>
            private static SsaObject CreateSsaObject(JToken type)
            {
                // A Type that is absent or JSON null means there is no instance.
                if (type == null || type.Type == JTokenType.Null)
                {
                    return null;
                }
                SsaObjectType ssaObjectType;
                if (type.Type == JTokenType.Integer)
                {
                    // The integer is cast without a range check. An undefined value such as 99
                    // matches no case below, falls to default and gives null.
                    ssaObjectType = (SsaObjectType)type.Value<int>();
                }
                else if (!Enum.TryParse(type.Value<string>(), true, out ssaObjectType))
                {
                    // Names are parsed ignoring case, so "person" selects Person; Enum.TryParse
                    // also accepts digit strings, and any name that fails to parse gives null.
                    return null;
                }
                // Only four kinds have a class here; any other enum value is handled like an
                // unknown type.
                switch (ssaObjectType)
                {
                    case SsaObjectType.Person:
                        return new PersonSsaObject();
                    case SsaObjectType.Event:
                        return new EventSsaObject();
                    case SsaObjectType.Shape:
                        return new ShapeSsaObject();
                    case SsaObjectType.AlertAttachment:
                        return new AlertAttachmentSsaObject();
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Never reached through the serializer while CanWrite is false; the throw only answers
            /// direct calls.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Chooses the geometry subclass by which key is present, since there is no type field.
        /// </summary>
        private class SsaGeoObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(SsaGeoObject);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var json = JObject.Load(reader);
                SsaGeoObject geoObject;
                // The checks run in the order Point, Polyline, Polygon, so an object holding both
                // Point and Polygon becomes a PointSsaGeoObject. A key whose value is JSON null
                // still counts, because GetValue returns a null-typed token rather than C# null.
                if (GetValue(json, "Point") != null)
                {
                    geoObject = new PointSsaGeoObject();
                }
                else if (GetValue(json, "Polyline") != null)
                {
                    geoObject = new PolylineSsaGeoObject();
                }
                else if (GetValue(json, "Polygon") != null)
                {
                    geoObject = new PolygonSsaGeoObject();
                }
                else
                {
                    // An object with no known geometry key gives null instead of an error.
                    return null;
                }
                using (var objectReader = json.CreateReader())
                {
                    serializer.Populate(objectReader, geoObject);
                }
                return geoObject;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
