/*
 * Reports Android as the platform to shared code through IGetPlatformService.
 */
using Selsavia.Core.Interfaces;

namespace Selsavia.Droid.Services
{
    public class GetPlatformService : IGetPlatformService
    {
        public Platform Platform() => Core.Interfaces.Platform.Android;
    }
}
