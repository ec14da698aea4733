// The server's wire classes for the IWS product discovery, shaped after the client's IWSProducts and Product.
using System;
using System.Collections.Generic;

namespace GarvaRel.Stubs.Server
{
    public class IwsProducts
    {
        public string SystemId { get; set; }
        public DateTime ServerTime { get; set; }
        public List<IwsProduct> Products { get; set; } = new List<IwsProduct>();
    }

    public class IwsProduct
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string UrlAPI { get; set; }
        public string UrlAuthentication { get; set; }
        public string UrlToken { get; set; }
    }
}
