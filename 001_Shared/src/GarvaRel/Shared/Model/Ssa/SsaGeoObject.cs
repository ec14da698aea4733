/*
 * Geometry base class plus the style records used by map objects. Every geometry exposes a
 * read-only Type that subclasses override, point styles carry an anchor, icon resource and
 * rotation, and polygon styles add a fill color on top of the line style's outline settings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarvaRel.Shared.Model.Ssa
{
    public abstract class SsaGeoObject
    {
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public virtual SsaGeoObjectType Type { get; }
    }

    public class AnchorPoint
    {
        public List<double> Relative { get; set; }
    }

    public class SsaPointStyle
    {
        public AnchorPoint AnchorPoint { get; set; }

        public int Transparancy { get; set; }
        public string IconResource { get; set; }
        public int Rotation { get; set; }
    }

    public class SsaLineStyle
    {
        public int Transparancy { get; set; }
        public int OutlineWidth { get; set; }
        public string OutlineColor { get; set; }
    }

    
    public class SsaPolygonStyle : SsaLineStyle
    {
        public string FillColor { get; set; }
    }
}
