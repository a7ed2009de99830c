using System;
using System.Net.Http;

namespace Selsavia.Core
{
    /// <summary>
    /// The Bible API client; its paths (v1/...) are relative to the base address.
    /// </summary>
    public static class ClientManager
    {
        public static HttpClient Client { get; } = new HttpClient { BaseAddress = new Uri(Constants.AppServiceUrl + "/bibleapi/") };
    }
}
