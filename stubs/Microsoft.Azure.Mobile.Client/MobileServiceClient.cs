// Stand-in for the Azure Mobile Apps client (not the real library): MobileServiceClient doing real HTTP
// against the backend (tables at /tables/{Table}, custom APIs at /api/{name}, sign-in at /.auth/login/{provider}).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public enum MobileServiceAuthenticationProvider
    {
        MicrosoftAccount,
        Google,
        Twitter,
        Facebook,
        WindowsAzureActiveDirectory
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }
        public string MobileServiceAuthenticationToken { get; set; }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request, HttpResponseMessage response)
            : base(message)
        {
            Request = request;
            Response = response;
        }

        public HttpRequestMessage Request { get; }
        public HttpResponseMessage Response { get; }
    }

    public class MobileServiceClient
    {
        private readonly HttpClient _http;
        private readonly MobileServiceSyncContext _syncContext;

        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            MobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/");
            _http = new HttpClient(Chain(handlers));
            _syncContext = new MobileServiceSyncContext(this);
        }

        public Uri MobileAppUri { get; }
        public MobileServiceUser CurrentUser { get; set; }
        public IMobileServiceSyncContext SyncContext => _syncContext;

        public IMobileServiceTable<T> GetTable<T>()
        {
            return new MobileServiceTable<T>(this);
        }

        public IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return new MobileServiceSyncTable<T>(_syncContext);
        }

        public Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider, JObject token)
        {
            var name = provider == MobileServiceAuthenticationProvider.WindowsAzureActiveDirectory ? "aad" : provider.ToString().ToLowerInvariant();
            return LoginAsync(name, token);
        }

        public async Task<MobileServiceUser> LoginAsync(string provider, JObject token)
        {
            var answer = (JObject)await SendAsync(HttpMethod.Post, ".auth/login/" + provider.ToLowerInvariant(), token ?? new JObject(), CancellationToken.None);
            CurrentUser = new MobileServiceUser((string)answer.SelectToken("user.userId"))
            {
                MobileServiceAuthenticationToken = (string)answer["authenticationToken"]
            };
            return CurrentUser;
        }

        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        public Task<T> InvokeApiAsync<T>(string apiName)
        {
            return InvokeApiAsync<T>(apiName, HttpMethod.Post, null);
        }

        public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters)
        {
            return ToResult<T>(await SendAsync(method, ApiPath(apiName, parameters), null, CancellationToken.None, raw: typeof(T) == typeof(string)));
        }

        public Task<U> InvokeApiAsync<T, U>(string apiName, T body)
        {
            return InvokeApiAsync<T, U>(apiName, body, HttpMethod.Post, null);
        }

        public async Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters)
        {
            var json = body == null ? JValue.CreateNull() : JToken.FromObject(body, MobileServiceJson.Serializer);
            return ToResult<U>(await SendAsync(method, ApiPath(apiName, parameters), json, CancellationToken.None, raw: typeof(U) == typeof(string)));
        }

        public Task<JToken> InvokeApiAsync(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters)
        {
            return SendAsync(method, ApiPath(apiName, parameters), body, CancellationToken.None);
        }

        // Sends one request with the protocol headers; answers the parsed JSON (a string token when raw or not JSON), null when empty.
        internal async Task<JToken> SendAsync(HttpMethod method, string path, JToken body, CancellationToken cancellationToken, string version = null, bool raw = false)
        {
            // Only the API version, auth and If-Match headers are set here; the real client also
            // sends installation id and SDK version headers.
            var request = new HttpRequestMessage(method, new Uri(MobileAppUri, path));
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            var token = CurrentUser?.MobileServiceAuthenticationToken;
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add("X-ZUMO-AUTH", token);
            }
            if (!string.IsNullOrEmpty(version))
            {
                request.Headers.TryAddWithoutValidation("If-Match", "\"" + version + "\"");
            }
            if (body != null)
            {
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            }
            var response = await _http.SendAsync(request, cancellationToken);
            var text = response.Content == null ? null : await response.Content.ReadAsStringAsync();
            JToken json = null;
            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    json = raw ? new JValue(text) : MobileServiceJson.Parse(text);
                }
                catch (JsonException)
                {
                    json = new JValue(text);
                }
            }
            if (!response.IsSuccessStatusCode)
            {
                var detail = json is JObject o ? (string)(o["message"] ?? o["error"]) : null;
                var reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                throw new MobileServiceInvalidOperationException((detail ?? "The request could not be completed.") + " (" + reason + ")", request, response);
            }
            return json;
        }

        private static T ToResult<T>(JToken json)
        {
            if (json == null || json.Type == JTokenType.Null)
            {
                return default(T);
            }
            return json.ToObject<T>(MobileServiceJson.Serializer);
        }

        private static string ApiPath(string apiName, IDictionary<string, string> parameters)
        {
            var path = apiName.StartsWith("/") ? apiName.Substring(1) : "api/" + apiName;
            if (parameters != null && parameters.Count > 0)
            {
                path += "?" + string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            }
            return path;
        }

        /// <summary>
        /// Here a plain handler that is not last replaces the chain built after it without
        /// complaint; the real client rejects it with an ArgumentException, because every handler
        /// but the last must be a DelegatingHandler.
        /// </summary>
        private static HttpMessageHandler Chain(HttpMessageHandler[] handlers)
        {
            HttpMessageHandler inner = new HttpClientHandler();
            if (handlers == null)
            {
                return inner;
            }
            for (var i = handlers.Length - 1; i >= 0; i--)
            {
                if (handlers[i] is DelegatingHandler delegating)
                {
                    if (delegating.InnerHandler == null)
                    {
                        delegating.InnerHandler = inner;
                    }
                    inner = delegating;
                }
                else if (handlers[i] != null)
                {
                    inner = handlers[i];
                }
            }
            return inner;
        }
    }

    // Rows as JSON: the models' own property names, with the system properties in camelCase.
    internal static class MobileServiceJson
    {
        private static readonly string[] SystemProperties = { "id", "createdAt", "updatedAt", "version", "deleted" };

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTimeOffset });

        public static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.DateTimeOffset })
            {
                return JToken.ReadFrom(reader);
            }
        }

        public static JObject ToRow(object item)
        {
            var row = (JObject)Parse(JsonConvert.SerializeObject(item));
            foreach (var name in SystemProperties)
            {
                var property = row.Properties().FirstOrDefault(p => p.Name != name && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (property != null)
                {
                    property.Replace(new JProperty(name, property.Value));
                }
            }
            return row;
        }

        public static T ToItem<T>(JObject row)
        {
            return row.ToObject<T>(Serializer);
        }

        public static void Populate(object item, JToken row)
        {
            if (!(row is JObject))
            {
                return;
            }
            using (var reader = row.CreateReader())
            {
                Serializer.Populate(reader, item);
            }
        }

        public static string Id(JObject row)
        {
            return (string)row["id"];
        }
    }
}

namespace Microsoft.Azure.Mobile.Client
{
    // The code imports this namespace without using anything from it.
    internal static class NamespaceAnchor
    {
    }
}

namespace Microsoft.Azure.Mobile.Client.SQLiteStore
{
    internal static class NamespaceAnchor
    {
    }
}
