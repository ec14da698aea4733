/*
 * Wraps HttpClient for JSON REST calls against a base URL with fixed default headers. The public
 * Get, Delete, Post and Put methods build a relative request with {placeholders} filled in, and
 * SendAsync sends it and deserializes the reply with Serializer. A 301 reply is followed once: the
 * HttpClient is rebuilt for the redirect's scheme and host and the request is resent. When the 301
 * body marks a migration and the resend succeeds, the new base URL is stored and live alerts are
 * ended. Failures are mapped to GarvaRel exception types and logged along with the elapsed time.
 * The client, baseUrl and StatusCode fields are shared by every call on an instance.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Interface;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using GarvaRel.Shared.Location;
using System.Reflection;

namespace GarvaRel.Shared.Network
{
    public partial class RestClient : IRestClientFactory
    {
        /// <summary>
        /// Replaced by CreateHttpClient at construction and again on every 301, so later calls on
        /// this instance go to the redirect host.
        /// </summary>
        private HttpClient client;
        private string baseUrl;
        /// <summary>
        /// Kept so that a client rebuilt after a redirect carries the same default headers,
        /// including any auth headers, as the first one.
        /// </summary>
        private NameValueCollection headers;
        /// <summary>
        /// Status of the most recent reply; the catch blocks read it to decide how to translate a
        /// failed request.
        /// </summary>
        private HttpStatusCode StatusCode;

        /// <summary>
        /// The concrete client comes from the RestClientFactory delegate registered in the DI
        /// container, not necessarily this class.
        /// </summary>
        public static RestClient CreateRestClient(string baseUrl, NameValueCollection headers = null)
        {
            return DiContainer.Default.Resolve<RestClientFactory>()(baseUrl,
                headers);
        }

        /// <summary>
        /// Serializer defaults to JSON, but it can be replaced through the property; every method
        /// serializes and deserializes through it.
        /// </summary>
        public RestClient(string baseUrl, NameValueCollection headers = null)
        {
            this.baseUrl = baseUrl;
            this.headers = headers;
            CreateHttpClient(baseUrl, headers );
            Serializer = new RestJsonSerializer();
        }

        private void CreateHttpClient(string url, NameValueCollection lstHeaders)
        {
            // The message handler is resolved from DI, so the transport used by HttpClient depends
            // on the registered factory.
            var httpMessageHandler = DiContainer.Default.Resolve<IHttpMessageHandlerFactory>().Create();

            client = new HttpClient(httpMessageHandler);
            // The trailing slash matters for relative URI resolution: base "h/api" plus "x"
            // resolves to "h/x", while "h/api/" plus "x" resolves to "h/api/x".
            client.BaseAddress = new Uri(EnsureEndsWithSlash(url));
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", Settings.Instance.UserAgent);
            if (lstHeaders != null)
            {
                Array.ForEach(lstHeaders.AllKeys, name =>
                {
                    client.DefaultRequestHeaders.Add(name, lstHeaders[name]);
                });
            }
        }

        private String EnsureEndsWithSlash(String baseUrl)
        {
            if (!baseUrl.EndsWith("/", StringComparison.Ordinal))
            {
                return baseUrl + "/";
            }
            return baseUrl;
        }

        /// <summary>
        /// Called before every send; when the connectivity plugin reports no connection, the
        /// request is never attempted and GarvaRelException(CannotConnect) is thrown.
        /// </summary>
        private static void VerifyConnectivity()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                Logger.Verbose("Device is not connected, skipping web request");
                throw new GarvaRelException(Error.CannotConnect);
            }   
        }

        public IRestSerializer Serializer { get; set; }

        public Task<TResult> GetAsync<TResult>(string path, Dictionary<string, object> urlParams = null, CancellationToken token = default(CancellationToken))
        {
            var request = CreateRequest(path, urlParams, HttpMethod.Get);
            return SendAsync<TResult>(request, path, token);
        }

        public Task<TResult> DeleteAsync<TResult>(string path, Dictionary<string, object> urlParams = null, CancellationToken token = default(CancellationToken))
        {
            var request = CreateRequest(path, urlParams, HttpMethod.Delete);
            return SendAsync<TResult>(request, path, token);
        }

        /// <summary>
        /// Reads the 301 body as RemoteResponse&lt;string&gt; and returns true only when its
        /// StatusCodeString equals "PssUrlPermanentRedirect", ignoring case. A body that fails to
        /// parse, or a null status string, is logged and treated as false. The body is read
        /// synchronously with .Result.
        /// </summary>
        private bool RedirectionForMigration(HttpResponseMessage response)
        {
            var RedirectionKey = "PssUrlPermanentRedirect";
            var isMigration = false;
            try
            {
                var serverResponse = Serializer.Deserialize<RemoteResponse<string>>(response.Content.ReadAsStringAsync().Result);
                if (serverResponse != null && String.Equals(serverResponse.StatusCodeString.ToUpper(), RedirectionKey.ToUpper(), StringComparison.OrdinalIgnoreCase))
                {
                    isMigration = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Redirection for migration : " + ex.Message);
            }
            return isMigration;
        }

        /// <summary>
        /// Makes a new request to the absolute redirect URI with the same method, version and
        /// properties. Content is reused for every method except GET. Headers set on the request
        /// itself are not copied; the rebuilt client's default headers are sent instead.
        /// </summary>
        private HttpRequestMessage Clone(HttpRequestMessage req, HttpResponseMessage response, string newUri)
        {
            Logger.Info("Create clone of request message");
            var result = new HttpRequestMessage(req.Method, newUri);
            if (req.Method != HttpMethod.Get)
                result.Content = req.Content;
            result.Version = req.Version;
            foreach (var prop in req.Properties)
                result.Properties.Add(prop);
            return result;
        }

        /// <summary>
        /// Order: the database first, then the global PssUrl setting, then this instance's baseUrl,
        /// which the protected PutAsync uses to reset BaseAddress.
        /// </summary>
        private async Task SavePssUrlAsync(string newRegionalPssUrl)
        {
            Logger.Info("Save new regional pss url");
            Logger.Verbose("New Regional Pss:" + newRegionalPssUrl);
            await UpdateDB.UpdateRegionalPssInDb(newRegionalPssUrl);
            Settings.Instance.PssUrl = newRegionalPssUrl;
            this.baseUrl = newRegionalPssUrl;
        }

        private string RedirectedUrlFromResponseHeader(HttpResponseMessage response)
        {
            var absoluteUrl = response.Headers.Location.ToString();
			Logger.Verbose("Redirect Uri: " + absoluteUrl);
            var newRegionalPssUrl = "";
            try
            {
                Uri tempUri = new Uri(absoluteUrl);
                newRegionalPssUrl = tempUri.Scheme + "://" + tempUri.Host;
            }
            catch(Exception ex)
            {
                Logger.Error("Error in extracting location header : " + ex.Message);
            }
            return newRegionalPssUrl;
        }


        /// <summary>
        /// Sends the request and follows at most one 301; a second 301 from the resend is not
        /// followed. It reads the body, throws on a non-success status and deserializes the body
        /// into TResult.
        /// </summary>
        protected virtual async Task<TResult> SendAsync<TResult>(HttpRequestMessage request, string pathWithoutParams, CancellationToken token)
        {
            VerifyConnectivity();
            var watch = Stopwatch.StartNew();
            var responseContent = string.Empty;
            try
            {
                var response = await client.SendAsync(request, token);
                StatusCode = response.StatusCode;
                Logger.Info("Response Status code :" + StatusCode.ToString());
                if (this.StatusCode == HttpStatusCode.Moved)
                {
                    Logger.Info("Response Status code :" + HttpStatusCode.Moved.ToString());
                    var newRegionalPssUrl = RedirectedUrlFromResponseHeader(response);
                    // The original path is reattached to the new host. RequestUri is absolute here
                    // because HttpClient resolved it against BaseAddress during the first send.
                    // AbsolutePath excludes the query string, so any query is not carried over.
                    var newUri = newRegionalPssUrl + request.RequestUri.AbsolutePath;
					Logger.Verbose("New Uri: " + newUri);
                    Logger.Info(Convert.ToBase64String(Encoding.UTF8.GetBytes(newUri)));
                    var blnMigration = RedirectionForMigration(response);
                    var newRequest = Clone(request, response, newUri);
                    // The client is rebuilt whether or not this is a migration, but baseUrl and
                    // settings change only inside the migration branch below.
                    CreateHttpClient(EnsureEndsWithSlash(newRegionalPssUrl), headers);
                    response = await client.SendAsync(newRequest, token);
                    StatusCode = response.StatusCode;
                    // Persisting the new URL takes three things: a 200 on the resend, a migration
                    // marker in the 301 body, and a deserialized reply whose IsOkResponse returns
                    // true.
                    if (response.StatusCode == HttpStatusCode.OK& blnMigration)
                    {
                        if (PSSStatusCodeCheck<TResult>(response))
                        {
                            await SavePssUrlAsync(newRegionalPssUrl);
                            await UpdateDB.EndLiveAlerts();
                        }
                    }
                }
                // The body is read before EnsureSuccessStatusCode so that, on a 400,
                // TranslateIWSApiException can build its exception from the server's message.
                if(response.Content!=null)
                {
                    responseContent = await response.Content.ReadAsStringAsync();
                }
                response.EnsureSuccessStatusCode();
                // Bodies of requests whose URI contains "SsaObjects" are not written to the trace
                // log.
                if(!request.RequestUri.ToString().Contains("SsaObjects"))
                    Logger.Trace("SendAsync content = " + responseContent);

                return Serializer.Deserialize<TResult>(responseContent);
            }
            catch (Exception ex)
            {
                // Status mapping runs first, then timeout mapping. Example: a 404 makes
                // EnsureSuccessStatusCode throw HttpRequestException, which becomes
                // GarvaRelException(NotFound). Other exception types, such as deserialization
                // errors, pass through unchanged.
                ex = TranslateIWSApiException(ex, StatusCode, responseContent);
                ex = TranslateTimeoutException(ex, token);
                Logger.Error(new LoggerParams()
                    .WithMessage(GetLogErrorText(pathWithoutParams, ex)));
                throw ex;
            }
            finally
            {
                // Runs on both success and failure, so every call logs its method, path and
                // duration.
                watch.Stop();
                Logger.Info(GetLogEllapsedText(pathWithoutParams, request, watch));
            }
        }

        /// <summary>
        /// Same redirect handling as SendAsync, with two differences: BaseAddress is first reset
        /// from baseUrl, and the body is read only after EnsureSuccessStatusCode, so a 400 is
        /// translated with empty content. The public PutAsync overloads reach SendAsync instead of
        /// this method.
        /// </summary>
        protected virtual async Task<TResult> PutAsync<TResult>(
            HttpRequestMessage request,
            string pathWithoutParams,
            CancellationToken token)
        {
            VerifyConnectivity();

            var watch = Stopwatch.StartNew();
            try
            {
                client.BaseAddress = new Uri(EnsureEndsWithSlash(baseUrl));
                var response = await client.SendAsync(request, token);
                StatusCode = response.StatusCode;
                Logger.Info("Response Status code :" + StatusCode.ToString());
                if (this.StatusCode == HttpStatusCode.Moved)
                {
                    Logger.Info("Response Status code :" + HttpStatusCode.Moved.ToString());
                    var newRegionalPssUrl = RedirectedUrlFromResponseHeader(response);
                    var newUri = newRegionalPssUrl + request.RequestUri.AbsolutePath;
					Logger.Verbose("New Uri: " + newUri);
                    Logger.Info(Convert.ToBase64String(Encoding.UTF8.GetBytes(newUri)));
                    var blnMigration = RedirectionForMigration(response);
                    var newRequest = Clone(request, response, newUri);
                    CreateHttpClient(EnsureEndsWithSlash(newRegionalPssUrl), headers);
                    response = await client.SendAsync(newRequest, token);
                    StatusCode = response.StatusCode;
                    if (response.StatusCode == HttpStatusCode.OK& blnMigration )
                    {
                        if (PSSStatusCodeCheck<TResult>(response))
                        {
                            await SavePssUrlAsync(newRegionalPssUrl);
                            await UpdateDB.EndLiveAlerts();
                        }
                    }
                }
                response.EnsureSuccessStatusCode();
                var responseContent = await response.Content.ReadAsStringAsync();
                Logger.Trace("SendAsync content = " + responseContent);

                return Serializer.Deserialize<TResult>(responseContent);
            }
            catch (Exception ex)
            {
                ex = TranslateIWSApiException(ex, StatusCode);
                ex = TranslateTimeoutException(ex, token);
                Logger.Error(new LoggerParams()
                    .WithMessage(GetLogErrorText(pathWithoutParams, ex)));
                throw ex;
            }
            finally
            {
                watch.Stop();
                Logger.Info(GetLogEllapsedText(pathWithoutParams, request, watch));
            }
        }


        /// <summary>
        /// Deserializes the reply as TResult and calls its public parameterless IsOkResponse by
        /// reflection. It returns false when the body deserializes to null, when TResult has no
        /// such method, or when anything throws, including an ambiguous overload. The body is read
        /// synchronously with .Result.
        /// </summary>
        private bool PSSStatusCodeCheck<TResult>(HttpResponseMessage response)
        {
            bool MigrationStatusCode = false;
            try
            {
                var PSSResponse = response.Content.ReadAsStringAsync().Result;
                TResult deserializedContent = Serializer.Deserialize<TResult>(PSSResponse);
                if (deserializedContent != null)
                {
                    string methodName = "IsOkResponse";
                    MethodInfo method = deserializedContent.GetType().GetMethod(methodName);
                    if (method != null)
                    {
                        MigrationStatusCode = Convert.ToBoolean(method.Invoke(deserializedContent, null));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("PSSStatusCodeCheck Error during migration : " + ex.Message);
            }
            return MigrationStatusCode;
        }

        /// <summary>
        /// Only HttpRequestException is translated, and only for 400, 401, 403, 404, 500 and 503. A
        /// 400 carries the server body into IWSAPIException. Every other status or exception type
        /// is returned as is.
        /// </summary>
        private Exception TranslateIWSApiException(Exception originalException, HttpStatusCode StatusCode, string responseContent = "")
        {
            if (!(originalException is HttpRequestException))
            {
                return originalException;
            }
            if (StatusCode == HttpStatusCode.BadRequest)
            {
                return IWSAPIException.CreateIWSAPIException(responseContent);
            }
            if (StatusCode == HttpStatusCode.NotFound)
            {
                return new GarvaRelException(Error.NotFound);
            }
            if (StatusCode == HttpStatusCode.Unauthorized)
            {
                return new GarvaRelException(Error.IWSAPIErrorUnauthorized);
            }
            if (StatusCode == HttpStatusCode.Forbidden)
            {
                return new GarvaRelException(Error.IWSAPIErrorForbidden);
            }
            if (StatusCode == HttpStatusCode.InternalServerError)
            {
                return new GarvaRelException(Error.InternalServerError);
            }
            if (StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                return new GarvaRelException(Error.ServiceUnavailable);
            }
            return originalException;
        }

        /// <summary>
        /// HttpClient reports its own timeout as an OperationCanceledException even when the
        /// caller's token was not cancelled. That case becomes HttpRequestException("HTTP
        /// Timeout"), while a real cancellation by the caller is returned unchanged.
        /// </summary>
        private Exception TranslateTimeoutException(Exception originalException, CancellationToken token)
        {
            if (!(originalException is OperationCanceledException))
            {
                return originalException;
            }

            if ((originalException is WebException) && (((WebException) originalException).Status == WebExceptionStatus.Timeout))
            {
                return new GarvaRelException(Error.InternalServerError);
            }

            if (!token.IsCancellationRequested)
            {
                return new HttpRequestException("HTTP Timeout");
            }

            return originalException;
        }

        /// <summary>
        /// Sends body as serialized JSON; the content type is replaced with Serializer.MediaType,
        /// so no charset parameter is sent.
        /// </summary>
        public Task<TResult> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, object body, CancellationToken token = default(CancellationToken))
        {
            return PostAsync<TResult>(path, urlParams, r =>
            {
                var content = new StringContent(Serializer.Serialize(body));
                content.Headers.ContentType = new MediaTypeHeaderValue(Serializer.MediaType);
                r.Content = content;
            }, token);
        }

        /// <summary>
        /// Sends form-urlencoded fields using each value's ToString, so a null value throws
        /// NullReferenceException when the content is built.
        /// </summary>
        public Task<TResult> PostAsync<TResult>(string path, Dictionary<string, object> urlParams,
            Dictionary<string, object> bodyParams, CancellationToken token = default(CancellationToken))
        {
            return PostAsync<TResult>(path, urlParams, r =>
            {
                r.Content = new FormUrlEncodedContent(bodyParams.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString())));
            }, token);
        }

        public Task<TResult> PutAsync<TResult>(string path, Dictionary<string, object> urlParams, object body, CancellationToken token = default(CancellationToken))
        {
            return PutAsync<TResult>(path, urlParams, r =>
            {
                var content = new StringContent(Serializer.Serialize(body));
                content.Headers.ContentType = new MediaTypeHeaderValue(Serializer.MediaType);
                r.Content = content;
            }, token);
        }

        /// <summary>
        /// Same shape as the core PostAsync, with PUT; it goes through SendAsync, so redirects and
        /// error translation behave the same.
        /// </summary>
        private Task<TResult> PutAsync<TResult>(string path, Dictionary<string, object> urlParams, Action<HttpRequestMessage> prepareRequest, CancellationToken token)
        {
            var request = CreateRequest(path, urlParams, HttpMethod.Put);
            prepareRequest(request);
            return SendAsync<TResult>(request, path, token);
        }

        /// <summary>
        /// Core of every POST: the request is created first, then prepareRequest fills in its
        /// content, then it is sent.
        /// </summary>
        public Task<TResult> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, Action<HttpRequestMessage> prepareRequest, CancellationToken token = default(CancellationToken))
        {
            var request = CreateRequest(path, urlParams, HttpMethod.Post);
            prepareRequest(request);
            return SendAsync<TResult>(request, path, token);
        }

        /// <summary>
        /// Only Photo, Video and Text are mapped; any other MediaType throws
        /// InvalidOperationException while the multipart body is being built.
        /// </summary>
        public string TypeString(MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Photo:
                    return "Photo";
                case MediaType.Video:
                    return "Video";
                case MediaType.Text:
                    return "Text";
                default:
                    throw new InvalidOperationException("Unknown media type " + mediaType);
            }
        }

        /// <summary>
        /// Uploads a report's media as multipart form data. Ext is the extension with its leading
        /// dot, e.g. "clip.mp4" gives ".mp4". A null Comment is sent as an empty string. The file
        /// part is streamed differently when the MIME type contains "video" or "audio", according
        /// to the flag passed to IFileManager.
        /// </summary>
        public Task<TResult> PostAsync<TResult>(string path, Dictionary<string, object> urlParams, Report report,
            ReportMediaInfo mediaInfo, CancellationToken token = default(CancellationToken))
        {
            Action<HttpRequestMessage> prepareRequest = (HttpRequestMessage request) =>
            {
                var multipartContent = new MultipartFormDataContent();
                multipartContent.Add(new StringContent(report.RemoteId), "FeedId");
                multipartContent.Add(new StringContent(Path.GetExtension(mediaInfo.FileName)), "Ext");
                multipartContent.Add(new StringContent(TypeString(mediaInfo.Type)), "Type");
                multipartContent.Add(new StringContent(mediaInfo.Comment ?? string.Empty), "Comment");
                multipartContent.Add(new StringContent(mediaInfo.MimeType), "ContentType");
                var content = DiContainer.Default.Resolve<Interface.IFileManager>().GetStreamContent(mediaInfo.Path, mediaInfo.MimeType.Contains("video") || mediaInfo.MimeType.Contains("audio"));
                multipartContent.Add(content, "file", mediaInfo.FileName);
                request.Content = multipartContent;
            };

            return PostAsync<TResult>(path, urlParams, prepareRequest, token);
        }

        /// <summary>
        /// Greedy, so "a/{id}/b/{x}" becomes "a/": everything from the first "{" to the last "}" is
        /// removed. Only the log texts use it.
        /// </summary>
        private static readonly Regex paramPlaceholderRegex = new Regex("{.*}");

        /// <summary>
        /// Each key replaces its "{key}" literally, e.g. "alerts/{id}" with id 42 gives
        /// "alerts/42". Placeholders without a matching key stay in the path, and a null value
        /// throws.
        /// </summary>
        private string ReplaceUrlParameters(string path, Dictionary<string, object> urlParams)
        {
            foreach (var key in urlParams.Keys)
            {
                var value = urlParams[key].ToString();
                path = path.Replace("{" + key + "}", value);

            }
            return path;
        }

        /// <summary>
        /// The URI is relative, so it resolves against BaseAddress. A path starting with "/"
        /// resolves from the host root and ignores the base path.
        /// </summary>
        private Uri BuildRequestPath(string path, Dictionary<string, object> urlParams)
        {
            if (urlParams != null)
                path = ReplaceUrlParameters(path, urlParams);

            return new Uri(path, UriKind.Relative);
        }

        /// <summary>
        /// Virtual, so subclasses can change how every request, including downloads, is created.
        /// </summary>
        protected virtual HttpRequestMessage CreateRequest(string path, Dictionary<string, object> urlParams, HttpMethod httpMethod)
        {
            var requestPath = BuildRequestPath(path, urlParams);

            return new HttpRequestMessage(httpMethod, requestPath);

        }

        /// <summary>
        /// Downloads a response body into a new randomly named temp file and returns a FileInfo
        /// built from the response media type. It follows a single 301 like SendAsync, but it saves
        /// a migrated URL on a 200 without checking IsOkResponse, and it does not update
        /// StatusCode. Failures go only through timeout translation. A reply without a Content-Type
        /// header throws when the media type is read.
        /// </summary>
        public virtual async Task<FileInfo> DownloadFileAsync(string path, Dictionary<string, object> urlParams, CancellationToken token = default(CancellationToken))
        {
            VerifyConnectivity();

            var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var request = CreateRequest(path, urlParams, HttpMethod.Get);

            var watch = Stopwatch.StartNew();
            try
            {
                var response = await client.SendAsync(request, token);
                if (response.StatusCode == HttpStatusCode.Moved)
                {
                    Logger.Info("Response Status code :" + HttpStatusCode.Moved.ToString());
                    var newRegionalPssUrl = RedirectedUrlFromResponseHeader(response);
                    var newUri = newRegionalPssUrl + request.RequestUri.AbsolutePath;
					Logger.Verbose("New Uri: " + newUri);
                    Logger.Info(Convert.ToBase64String(Encoding.UTF8.GetBytes(newUri)));
                    var blnMigration = RedirectionForMigration(response);
                    var newRequest = Clone(request, response, newUri);
                    CreateHttpClient(EnsureEndsWithSlash(newRegionalPssUrl), headers);
                    response = await client.SendAsync(newRequest, token);
                    if (response.StatusCode == HttpStatusCode.OK && blnMigration)
                    {
                        await SavePssUrlAsync(newRegionalPssUrl);
                        await UpdateDB.EndLiveAlerts();
                    }
                }
                response.EnsureSuccessStatusCode();

                var fileManager = DiContainer.Default.Resolve<IFileManager>();
                await fileManager.CopyHttpResponseToFileAsync(response, tempFile, response.Content.Headers.ContentType.MediaType.Contains("video") || response.Content.Headers.ContentType.MediaType.Contains("audio"));
                // The file is handed to the file manager after the copy completes and before the
                // FileInfo is returned.
                fileManager.HandleNewFile(tempFile);
                return new FileInfo(tempFile, response.Content.Headers.ContentType.MediaType);
            }
            catch (Exception ex)
            {
                ex = TranslateTimeoutException(ex, token);
                Logger.Error(new LoggerParams()
                    .WithMessage(GetLogErrorText("multimedia request", ex)));
                throw ex;
            }
            finally
            {
                watch.Stop();
                Logger.Info(GetLogEllapsedText("multimedia request", request, watch));
            }
        }

        private static string StripUrlParamsPlaceHolders(string path)
        {
            return paramPlaceholderRegex.Replace(path, "");
        }

        /// <summary>
        /// Placeholders are stripped so the logged path is the route pattern rather than a concrete
        /// value.
        /// </summary>
        private string GetLogErrorText(string pathWithoutParams, Exception e)
        {
            return string.Format("Error making call to '{0}': {1}", StripUrlParamsPlaceHolders(pathWithoutParams), e.Message);
        }

        /// <summary>
        /// Example output: "GET 'api/alerts/response' request took 120 ms".
        /// </summary>
        private string GetLogEllapsedText(string pathWithoutParams, HttpRequestMessage request, Stopwatch watch)
        {
            return string.Format("{0} '{1}' request took {2} ms", request.Method, StripUrlParamsPlaceHolders(pathWithoutParams),
                watch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Builds one verbose log entry with the class name, device Udid, HTTP status and request
        /// URI; the response entry is added only when isFileRequested is false. The parameters are
        /// cleared after logging.
        /// </summary>
        private void LogHttp(HttpRequestMessage request, HttpResponseMessage response, bool isFileRequested = false)
        {
            var loggerParams = new LoggerParams();
            loggerParams
                .WithMessage("Performing HTTP Request")
                .WithParam("c", GetType().Name)
                .WithParam("udid", Settings.Instance.Udid)
                .WithParam("httpStatus", response.StatusCode.ToString())
                .WithParam("request", request.RequestUri.ToString());
                
            if (!isFileRequested)
            {
                loggerParams.WithParam("response", response.Content.ToString());
            }
            
            Logger.Verbose(loggerParams);
            loggerParams.Clear();
        }
    }
}
