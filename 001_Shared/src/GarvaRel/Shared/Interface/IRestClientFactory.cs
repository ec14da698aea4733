/*
 * Defines REST access: a settable serializer, a call that builds the client for a base URL with
 * optional headers, and typed async GET, POST, PUT, DELETE and file-download requests. Every
 * request takes an optional cancellation token, per-call serializer and base URL, which default to
 * no token, null and an empty string. The three PostAsync overloads differ only in how the body is
 * given: any object, a name-value dictionary, or a report with its media info.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using FileInfo = GarvaRel.Shared.Network.FileInfo;

namespace GarvaRel.Shared.Interface
{
    public interface IRestClientFactory
    {
        IRestSerializer Serializer { get; set; }
        void CreateRestClient(string pssUrl = "", NameValueCollection headers = null);
        Task<TResult> GetAsync<TResult>(string path, Dictionary<string, object> urlParams = null, CancellationToken token = default(CancellationToken), IRestSerializer serializer = null, string baseUrl = "");
        Task<TResult> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, object body, CancellationToken token = default(CancellationToken), IRestSerializer serializer = null, string baseUrl = "");
        /// <summary>
        /// Dictionary&lt;string, object&gt; is more specific than object, so a dictionary passed as
        /// the third argument binds here rather than to the object-body overload.
        /// </summary>
        Task<TResult> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, Dictionary<string, object> bodyParams, CancellationToken token = default(CancellationToken), IRestSerializer serializer = null, string baseUrl = "");
        /// <summary>
        /// FileInfo is the alias from the using list, so this returns
        /// GarvaRel.Shared.Network.FileInfo, not System.IO.FileInfo.
        /// </summary>
        Task<FileInfo> DownloadFileAsync(string path, Dictionary<string, object> urlParams, CancellationToken token = default(CancellationToken), IRestSerializer serializer = null, string baseUrl = "");
        Task<TResult> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, Report report, ReportMediaInfo mediaInfo, CancellationToken token = default(CancellationToken), IRestSerializer serializer = null, string baseUrl = "");
        Task<TResult> PutAsync<TResult>(string path, object body, CancellationToken token = default(CancellationToken), IRestSerializer serializer = null, string baseUrl = "");
        Task<TResult> DeleteAsync<TResult>(string path, Dictionary<string, object> urlParams = null, CancellationToken token = default(CancellationToken), IRestSerializer serializer = null, string baseUrl = "");
    }
}
