// Stand-in for the Logic App's media publishing (not the real service): opens a blob container of the development
// storage (Azurite) to anonymous reads, so the addresses written into VideoDetail rows can be played and downloaded.
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    public static class Blobs
    {
        private const string Account = "devstoreaccount1";
        // The development storage account's published key (the same for every Azurite).
        private const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static async Task<bool> AllowPublicRead(string blobBase, string container)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, $"{blobBase}/{container}?restype=container&comp=acl") { Content = new ByteArrayContent(Array.Empty<byte>()) };
            request.Headers.Add("x-ms-blob-public-access", "blob");
            request.Headers.Add("x-ms-date", DateTimeOffset.UtcNow.ToString("R"));
            request.Headers.Add("x-ms-version", "2019-12-12");
            var headers = string.Concat(request.Headers.Where(h => h.Key.StartsWith("x-ms-")).OrderBy(h => h.Key, StringComparer.Ordinal)
                .Select(h => h.Key + ":" + h.Value.First() + "\n"));
            var toSign = "PUT\n\n\n\n\n\n\n\n\n\n\n\n" + headers + $"/{Account}{request.RequestUri.AbsolutePath}\ncomp:acl\nrestype:container";
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Convert.FromBase64String(Key), Encoding.UTF8.GetBytes(toSign)));
            request.Headers.TryAddWithoutValidation("Authorization", $"SharedKey {Account}:{signature}");
            try
            {
                using var response = await Http.SendAsync(request);
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
