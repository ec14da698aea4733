/*
 * Product describes one product: its version, build data and a set of URLs. IWSProducts wraps a
 * list of them with a system id and the server time.
 */
using System;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.AO
{
    public class Product
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string BuildNumber { get; set; }
        /// <summary>
        /// BuildYear is a string, while BuildDate is a DateTime.
        /// </summary>
        public string BuildYear { get; set; }
        public DateTime BuildDate { get; set; }
        public string UrlManagementSystem { get; set; }
        public string UrlSelfService { get; set; }
        public string UrlSDK { get; set; }
        public string UrlAPIDocs { get; set; }
        public string UrlAPI { get; set; }
        public string UrlAuthentication { get; set; }
        public string UrlToken { get; set; }
    }

    /// <summary>
    /// Holds the list together with the server's time.
    /// </summary>
    public class IWSProducts
    {
        public string SystemId { get; set; }
        public DateTime ServerTime { get; set; }
        public List<Product> Products { get; set; }
    }
}
