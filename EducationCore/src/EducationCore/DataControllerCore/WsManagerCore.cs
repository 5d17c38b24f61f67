/*
 * Talks to the web services for version checks, tokens and user lookup. The overridable UseEcs
 * picks, per server generation, the API path, the token URL and the client credentials. Every call
 * goes through SendAsync, which turns transport failures into the app's exceptions, then checks
 * known status codes, then EnsureSuccess, then ReadJsonAsync. Login first reads compatibility
 * info, which stores the API version in memory and in the user-account cache, and only then posts
 * the password grant. WSSettingsCore.Instance must be set up before any URL is built.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Education.Core.Resources;
using Education.Exceptions;
using EducationCore.DtoModelsCore;
using Newtonsoft.Json;

namespace EducationCore.DataControllerCore
{
    /// <summary>
    /// Client of the esWebServices: tokens, the user and the server's version. Two server
    /// generations exist, "classic" (wsv2, authv2) and ECS (api, auth/connect); UseEcs chooses.
    /// </summary>
    public class WsManagerCore
    {
        /// <summary>
        /// The version is persisted under this key, so ApiVersion is known after a restart without
        /// a fresh login.
        /// </summary>
        private const string ApiVersionCacheKey = "cache_api_version";

        private HttpClient _client;

        private int? _apiVersion;

        /// <summary>
        /// True when the server is of the ECS generation.
        /// </summary>
        protected virtual bool UseEcs => false;

        protected HttpClient Client
        {
            // Created lazily with a 30-second timeout and reused for all calls until ResetClient
            // clears it. A timeout surfaces as TaskCanceledException, which SendAsync maps.
            get { return _client ?? (_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) }); }
        }

        /// <summary>
        /// The server's API version (yyyyMM), read at login and kept in the cache; 0 while unknown.
        /// </summary>
        public int ApiVersion
        {
            get
            {
                // A missing key or a cache error becomes 0 through Catch. That 0 is then kept in
                // the field until ReadKompatibilitaetInfoAsync sets a real value. Wait blocks the
                // calling thread while the cache is read.
                if (_apiVersion == null)
                    _apiVersion = BlobCache.UserAccount.GetObject<int>(ApiVersionCacheKey).Catch(Observable.Return(0)).Wait();
                return _apiVersion.Value;
            }
        }

        /// <summary>
        /// Drops the HTTP client, so the next call starts afresh against the new server address.
        /// </summary>
        public void ResetClient()
        {
            _client = null;
        }

        protected static string CombineUrl(string baseUrl, string path)
        {
            // Exactly one slash joins the parts. For example, "srv/" and "/api" give "srv/api".
            return baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// The API base of the server's generation, ending with "/".
        /// </summary>
        protected string GetApiBase(string serverUrl)
        {
            var settings = WSSettingsCore.Instance;
            // The trailing slash is normalised. A configured path "x" or "x/" both give serverUrl
            // + "/x/".
            return CombineUrl(serverUrl, UseEcs ? settings.UrlPathAPIECS : settings.UrlPathAPI).TrimEnd('/') + "/";
        }

        /// <summary>
        /// Sends a request; a network failure becomes esServerNotFoundException (when a message is
        /// given for it) or esWsCallException, a timeout esWsCallException.
        /// </summary>
        protected async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string authToken,
            HttpContent content, string callMessage, string serverNotFoundMessage = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // A new request is built for each call, since an HttpRequestMessage can be sent only
            // once. A null or empty token sends no Authorization header.
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (!string.IsNullOrEmpty(authToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            try
            {
                return await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                // Passing serverNotFoundMessage is how a caller asks for an unreachable server to
                // be reported as esServerNotFoundException rather than a generic call failure.
                if (serverNotFoundMessage != null)
                    throw new esServerNotFoundException(serverNotFoundMessage, e);
                throw new esWsCallException(callMessage, e);
            }
            catch (TaskCanceledException e) when (!cancellationToken.IsCancellationRequested)
            {
                throw new esWsCallException(callMessage, e);
            }
        }

        /// <summary>
        /// Throws esWsResponseException for an unsuccessful reply; its inner HttpRequestException
        /// reads "status (reason)".
        /// </summary>
        protected static void EnsureSuccess(HttpResponseMessage response, string message)
        {
            // For example, a 404 reply gives an inner message like "404 (Not Found)". Successful
            // replies pass through untouched.
            if (!response.IsSuccessStatusCode)
                throw new esWsResponseException(message,
                    new HttpRequestException($"{(int)response.StatusCode} ({response.ReasonPhrase})"));
        }

        protected static async Task<T> ReadJsonAsync<T>(HttpResponseMessage response)
        {
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Reads the server's compatibility info and keeps its API version.
        /// </summary>
        private async Task<DtoKompatibilitaetInfo> ReadKompatibilitaetInfoAsync(string serverUrl)
        {
            // The call is anonymous, with no token. A server-not-found message is passed, so an
            // unreachable address yields esServerNotFoundException.
            var response = await SendAsync(HttpMethod.Get, CombineUrl(GetApiBase(serverUrl), "KompatibilitaetInfo"), null, null,
                TextResources.FehlerBeiDerVersionsüberprüfung, TextResources.MeldungReadKompatibilitaetInfoServerNotFound).ConfigureAwait(false);
            EnsureSuccess(response, TextResources.FehlerBeiDerVersionsüberprüfung);
            var info = await ReadJsonAsync<DtoKompatibilitaetInfo>(response).ConfigureAwait(false);
            // Updates both the field and the persistent cache. The cache insert is awaited, so its
            // failure propagates to the caller.
            _apiVersion = info.AktuelleApiVersion;
            await BlobCache.UserAccount.InsertObject(ApiVersionCacheKey, info.AktuelleApiVersion);
            return info;
        }

        /// <summary>
        /// Checks a server address by reading its compatibility info. Any exception from that read
        /// reaches the caller, and success also stores the API version.
        /// </summary>
        public async Task CheckServerUrlAsync(string user, string serverUrl)
        {
            await ReadKompatibilitaetInfoAsync(serverUrl).ConfigureAwait(false);
        }

        /// <summary>
        /// The form carries grant_type, then the caller's pairs, then client credentials. ECS also
        /// sends the client secret and scope offline_access, which asks for a refresh token.
        /// Classic sends only its client id.
        /// </summary>
        private FormUrlEncodedContent TokenRequest(string grantType, params KeyValuePair<string, string>[] values)
        {
            var settings = WSSettingsCore.Instance;
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", grantType)
            };
            form.AddRange(values);
            if (UseEcs)
            {
                form.Add(new KeyValuePair<string, string>("client_id", settings.AuthWSClientIdECS));
                form.Add(new KeyValuePair<string, string>("client_secret", settings.AuthWSClientSecret));
                form.Add(new KeyValuePair<string, string>("scope", "offline_access"));
            }
            else
            {
                form.Add(new KeyValuePair<string, string>("client_id", settings.AuthWSClientId));
            }
            return new FormUrlEncodedContent(form);
        }

        private string GetTokenUrl(string serverUrl)
        {
            return CombineUrl(serverUrl, UseEcs ? WSSettingsCore.Instance.UrlTokenECS : WSSettingsCore.Instance.UrlToken);
        }

        /// <summary>
        /// Checks the server's version, then asks for a token with the entered credentials.
        /// Refused credentials give esNotValidLoginDataException.
        /// </summary>
        public async Task<DtoAuthToken> GetAuthTokenAsync(AuthSettings authSettings)
        {
            // Checking the version first makes a wrong or unreachable server fail before the
            // credentials are sent.
            await ReadKompatibilitaetInfoAsync(authSettings.ServerUrl).ConfigureAwait(false);

            var content = TokenRequest("password",
                new KeyValuePair<string, string>("username", authSettings.Username),
                new KeyValuePair<string, string>("password", authSettings.Password));
            var response = await SendAsync(HttpMethod.Post, GetTokenUrl(authSettings.ServerUrl), null, content,
                TextResources.MeldungGetAuthTokenAsyncEsWsCallException,
                TextResources.MeldungGetAuthTokenAsyncEsServerNotFoundException).ConfigureAwait(false);

            // 400 and 401 are read as refused credentials and must be checked before
            // EnsureSuccess. Every other failing status becomes esWsResponseException.
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                throw new esNotValidLoginDataException(TextResources.MeldungGetAuthTokenAsyncEsWsRespponseException);
            EnsureSuccess(response, TextResources.MeldungGetAuthTokenAsyncEsWsRespponseException);

            return await ReadJsonAsync<DtoAuthToken>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Renews the tokens; null when the server no longer accepts the refresh token.
        /// </summary>
        public async Task<DtoAuthToken> RefreshAuthTokenAsync(string refreshToken)
        {
            // Takes the server address from DataManagerCore rather than from a parameter. An empty
            // or null address stops with esConfigException before any request is made.
            var serverUrl = await DataManagerCore.Instance.GetServerUrlAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(serverUrl))
                throw new esConfigException(TextResources.HinweisEsConfigException);

            var content = TokenRequest("refresh_token",
                new KeyValuePair<string, string>("refresh_token", refreshToken));
            // No server-not-found message is given, so a network failure here is always
            // esWsCallException.
            var response = await SendAsync(HttpMethod.Post, GetTokenUrl(serverUrl), null, content,
                TextResources.MeldungRefreshAuthTokenAsyncEsWsCallException).ConfigureAwait(false);

            // 400 or 401 returns null instead of throwing, so callers must treat null as a refresh
            // token the server no longer accepts.
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                return null;
            EnsureSuccess(response, TextResources.MeldungRefreshAuthTokenAsyncEsWsRespponseException);

            return await ReadJsonAsync<DtoAuthToken>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// The user of that name; null when the server knows none.
        /// </summary>
        public async Task<DtoUser> GetUserAsync(string serverUrl, string authToken, string userName)
        {
            // ECS puts the name in a query string under the API base. Classic inserts it into the
            // UrlUser format string at {0}. In both, the name is escaped, so "a b" becomes
            // "a%20b".
            var url = UseEcs
                ? CombineUrl(GetApiBase(serverUrl), "users/GetUserByName?username=" + Uri.EscapeDataString(userName))
                : CombineUrl(serverUrl, string.Format(WSSettingsCore.Instance.UrlUser, Uri.EscapeDataString(userName)));
            var response = await SendAsync(HttpMethod.Get, url, authToken, null,
                TextResources.MeldungGetUserAsyncEsWsCallException,
                TextResources.MeldungGetUserAsyncEsServerNotFoundException).ConfigureAwait(false);

            // 401 and 404 are mapped before EnsureSuccess, so an unknown user gives null rather
            // than an exception.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new esUnauthorizedAccessException(TextResources.MeldungGetUserAsyncEsWsUnauthorizedException);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            EnsureSuccess(response, TextResources.MeldungGetUserAsyncEsWsResponseException);

            return await ReadJsonAsync<DtoUser>(response).ConfigureAwait(false);
        }
    }
}
