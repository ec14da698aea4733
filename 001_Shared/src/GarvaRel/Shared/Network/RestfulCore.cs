/*
 * Wraps a REST client that is resolved from the DI container. Every request carries four fixed
 * headers and a serializer set through Serializer. Each request is also routed to a base URL
 * picked at call time by GetRegionalPss. GetAsync checks responses for application-expiry status
 * codes and posts a VersionExpieryEvent on the message bus with the date parsed from the status
 * message.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ErrorManagement;
using System;
using System.Threading.Tasks;
using System.Globalization;
using System.Threading;
using System.IO;
using GarvaRel.Shared.Model;
using DSoft.Messaging;
using GarvaRel.Shared.Interface;
using System.Collections.Specialized;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Network
{
    public class PssServer
    {
		protected IRestClientFactory client { get; set; }

        /// <summary>
        /// A copy of the serializer passed with every request, so requests use it even after
        /// CreateRestClient replaces client.
        /// </summary>
        private IRestSerializer Serializer_Temp { get; set; }

		string garvarelServerUrl = "";

        public IRestSerializer Serializer
        {
            get { return client.Serializer; }

            set
            {
                Serializer_Temp = value;
                client.Serializer = value;
            }
        }

        /// <summary>
        /// An empty URL falls back to Settings.PssUrlOrDefault, and a given URL is trimmed.
        /// </summary>
        public PssServer(string pssUrl = "", NameValueCollection headers = null)
        {
			if (!string.IsNullOrEmpty(pssUrl))
			{
				garvarelServerUrl = pssUrl.Trim();
			} 
			else
			{
				garvarelServerUrl = Settings.Instance.PssUrlOrDefault;
            }

			headers = CreateHttpHeaders(headers);
            
			client = DiContainer.Default.Resolve<IRestClientFactory>();
			client.CreateRestClient(garvarelServerUrl, headers);

        }

		/// <summary>
		/// Adds the headers into the caller's collection itself, not into a copy.
		/// NameValueCollection.Add appends to a key that already exists, so passing in a collection
		/// that already has these keys yields combined values.
		/// </summary>
		private NameValueCollection CreateHttpHeaders(NameValueCollection headers)
		{
			if (headers == null)
			{
				headers = new NameValueCollection();
			}
			headers.Add("appCode", Settings.Instance.ApplicationCode);
			headers.Add("udid", Settings.Instance.Udid);
			headers.Add("pssClientApiVersion", "1.3");
			headers.Add("DeviceInfo", Settings.Instance.DeviceInfo);
			return headers;
		}

		/// <summary>
		/// Rebuilds the client the same way the constructor does. The new client is not given
		/// Serializer, so the getter may return something other than Serializer_Temp.
		/// </summary>
		public void CreateRestClient(string pssUrl = "", NameValueCollection headers = null)
		{
			if (!string.IsNullOrEmpty(pssUrl))
			{
				garvarelServerUrl = pssUrl.Trim();
			}
			else
			{
				garvarelServerUrl = Settings.Instance.PssUrlOrDefault;
			}

			headers = CreateHttpHeaders(headers);
			client = DiContainer.Default.Resolve<IRestClientFactory>();
			client.CreateRestClient(garvarelServerUrl, headers);
		}

        /// <summary>
        /// Switches to the organization's RemotePssUrl only when a connection exists, that URL is
        /// non-empty, and the configured URL differs from IwsBaseUrl ignoring case. For example, a
        /// configured URL equal to IwsBaseUrl keeps the configured URL.
        /// </summary>
        string GetRegionalPss()
        {
            string pssURL = garvarelServerUrl;
            if (OrganizationConnection.Instance != null &&
                !string.Equals(pssURL.ToLower(), OrganizationConnection.Instance.Configuration.IwsBaseUrl.ToLower())
                && !string.IsNullOrEmpty(OrganizationConnection.Instance.Configuration.RemotePssUrl))
            {
                pssURL = OrganizationConnection.Instance.Configuration.RemotePssUrl;
                
            }
            return pssURL;
        }

        public async Task<RemoteResponse<TResult>> GetAsync<TResult>(string path, Dictionary<string, object> urlParams = null, CancellationToken token = default(CancellationToken))
        {
            var serializedResponse = await client.GetAsync<RemoteResponse<TResult>>(path, urlParams, token, Serializer_Temp, GetRegionalPss());

            if (serializedResponse != null)
            {
                // An expiry status returns the response without an event when the message is
                // empty. Otherwise the first ten characters must be a yyyy-MM-dd date, for example
                // a message that begins with a date and then has any text. A message shorter than
                // ten characters, or one with a different first ten, makes Substring or ParseExact
                // throw.
                if (serializedResponse.StatusCode == Error.ApplicationWillExpire ||
                   serializedResponse.StatusCode == Error.ApplicationExpired)
                {
                    DateTime ExpiryDate = DateTime.Now;
                    if (serializedResponse.StatusCode == Error.ApplicationWillExpire)
                    {
                        if (string.IsNullOrEmpty(serializedResponse.StatusMessage))
                        {
                            Logger.Error("Status Code is ApplicationWillExpire but no expiration date given");
                            return serializedResponse;
                        }
                    }
                    else if (serializedResponse.StatusCode == Error.ApplicationExpired)
                    {
                        if (string.IsNullOrEmpty(serializedResponse.StatusMessage))
                        {
                            Logger.Error("Status Code is ApplicationExpired but no expiration date given");
                            return serializedResponse;
                        }
                    }
                    ExpiryDate = DateTime.ParseExact(serializedResponse.StatusMessage.Substring(0, 10), @"yyyy-MM-dd", CultureInfo.InvariantCulture);
                    Logger.Info("Version Expiry Message: Code = " + serializedResponse.StatusCode.ToString() + " Version Expire At " + ExpiryDate.ToString());
                    var msg = new VersionExpieryEvent(ExpiryDate);
                    // The event is posted before the response is returned, so listeners are told
                    // even if the caller ignores the status.
                    MessageBus.Default.Post(msg);
                }
            }
            return serializedResponse;
        }

        public async Task<RemoteResponse<TResult>> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, object body, CancellationToken token = default(CancellationToken))
        {
	        return await client.PostAsync<RemoteResponse<TResult>>(path, urlParams, body, token, Serializer_Temp, GetRegionalPss());
        }

		public async Task<RemoteResponse<TResult>> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, Report report, ReportMediaInfo mediaInfo, CancellationToken token = default(CancellationToken))
		{
			return await client.PostAsync<RemoteResponse<TResult>>(path, urlParams, report, mediaInfo, token, Serializer_Temp, GetRegionalPss());
		}

        /// <summary>
        /// The DownloadFileAsync result is passed back without any status check or expiry handling.
        /// </summary>
        public async Task<FileInfo> DownloadFileAsync(string path, Dictionary<string, object> urlParams, CancellationToken token = default(CancellationToken))
        {
			return await client.DownloadFileAsync(path, urlParams, token, Serializer_Temp, GetRegionalPss());
        }
    }
}
