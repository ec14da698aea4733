/*
 * Implements IRestSerializer for reading JSON only: Deserialize hands the text to the parser
 * instance each serializer holds, and Serialize always throws NotSupportedException.
 */
using System;
using System.Reactive.Linq;
using GarvaRel.Shared.Network.DataTransfer;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Network
{
    public class PssSerializer : IRestSerializer
    {
        public string Serialize(object value)
        {
            throw new NotSupportedException();
        }

        public T Deserialize<T>(string value)
        {
            return parser.Deserialize<T>(value);
        }

        public string MediaType { get { return @"application/json"; } }

        readonly SsaObjectsParser parser = new SsaObjectsParser();

    }
}
