using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.Utility
{
    /// <summary>
    /// Sits in the mobile client's HTTP pipeline; a 401 on a signed request means the credentials
    /// expired, so the user is signed out.
    /// </summary>
    public class AuthenticationDelegatingHandler : DelegatingHandler
    {
        public static AuthenticationDelegatingHandler Instance { get; private set; }

        private readonly ICloudService _cloudService;

        public AuthenticationDelegatingHandler(ICloudService cloudService)
        {
            _cloudService = cloudService;
            Instance = this;
        }

        public void Logout()
        {
            _ = _cloudService.Logout();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (response.StatusCode == HttpStatusCode.Unauthorized && request.Headers.Contains("X-ZUMO-AUTH"))
            {
                Logout();
            }
            return response;
        }
    }
}
