/*
 * Implements the IRestClientFactory calls explicitly. Each one first points the shared client at
 * the caller's serializer and base URL, then delegates to the class method of the same name. The
 * switch persists, so a later call that passes no serializer and no URL keeps whatever the
 * previous call chose.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Network
{
    // RestClient as the IRestClientFactory the servers resolve: each call may name its own serializer and base URL.
    public partial class RestClient
    {
        /// <summary>
        /// Defaults to RestJsonSerializer; a call that passes its own serializer replaces it for
        /// later calls too.
        /// </summary>
        public RestClient()
        {
            Serializer = new RestJsonSerializer();
        }

        /// <summary>
        /// Stores the URL and headers before building the client, so later URL switches in
        /// UseServer rebuild the client with the same headers.
        /// </summary>
        void IRestClientFactory.CreateRestClient(string pssUrl, NameValueCollection headers)
        {
            this.baseUrl = pssUrl;
            this.headers = headers;
            CreateHttpClient(pssUrl, headers);
        }

        /// <summary>
        /// A null serializer keeps the current one. An empty URL, or the current one, keeps the
        /// existing HTTP client; only a different URL rebuilds it with the stored headers. Example:
        /// with baseUrl "a", a call with "b" rebuilds the client, and a following call with "b" or
        /// null does not.
        /// </summary>
        private void UseServer(IRestSerializer serializer, string baseUrl)
        {
            if (serializer != null)
            {
                Serializer = serializer;
            }
            if (!string.IsNullOrEmpty(baseUrl) && baseUrl != this.baseUrl)
            {
                this.baseUrl = baseUrl;
                CreateHttpClient(baseUrl, headers);
            }
        }

        /// <summary>
        /// Each factory method below follows this pattern: switch the server first, then delegate,
        /// passing the path, parameters and token unchanged.
        /// </summary>
        Task<TResult> IRestClientFactory.GetAsync<TResult>(string path, Dictionary<string, object> urlParams, CancellationToken token, IRestSerializer serializer, string baseUrl)
        {
            UseServer(serializer, baseUrl);
            return GetAsync<TResult>(path, urlParams, token);
        }

        Task<TResult> IRestClientFactory.PostAsync<TResult>(string path, Dictionary<string, object> urlParams, object body, CancellationToken token, IRestSerializer serializer, string baseUrl)
        {
            UseServer(serializer, baseUrl);
            return PostAsync<TResult>(path, urlParams, body, token);
        }

        Task<TResult> IRestClientFactory.PostAsync<TResult>(string path, Dictionary<string, object> urlParams, Dictionary<string, object> bodyParams, CancellationToken token, IRestSerializer serializer, string baseUrl)
        {
            UseServer(serializer, baseUrl);
            return PostAsync<TResult>(path, urlParams, bodyParams, token);
        }

        Task<FileInfo> IRestClientFactory.DownloadFileAsync(string path, Dictionary<string, object> urlParams, CancellationToken token, IRestSerializer serializer, string baseUrl)
        {
            UseServer(serializer, baseUrl);
            return DownloadFileAsync(path, urlParams, token);
        }

        Task<TResult> IRestClientFactory.PostAsync<TResult>(string path, Dictionary<string, object> urlParams, Report report, ReportMediaInfo mediaInfo, CancellationToken token, IRestSerializer serializer, string baseUrl)
        {
            UseServer(serializer, baseUrl);
            return PostAsync<TResult>(path, urlParams, report, mediaInfo, token);
        }

        /// <summary>
        /// The factory's put takes no URL parameters, so null is passed for them.
        /// </summary>
        Task<TResult> IRestClientFactory.PutAsync<TResult>(string path, object body, CancellationToken token, IRestSerializer serializer, string baseUrl)
        {
            UseServer(serializer, baseUrl);
            return PutAsync<TResult>(path, null, body, token);
        }

        Task<TResult> IRestClientFactory.DeleteAsync<TResult>(string path, Dictionary<string, object> urlParams, CancellationToken token, IRestSerializer serializer, string baseUrl)
        {
            UseServer(serializer, baseUrl);
            return DeleteAsync<TResult>(path, urlParams, token);
        }
    }
}
