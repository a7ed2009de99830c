using Firebase.Messaging;
using MvvmCross;
using Selsavia.Core.Interfaces;

namespace Selsavia.Droid.Services
{
    /// <summary>
    /// Receives the push token; it is stored at once when the app's services are up, or else by
    /// MainActivity on its next start.
    /// </summary>
    public class FirebaseService : FirebaseMessagingService
    {
        public static bool HasToken { get; private set; }

        public static string NewToken { get; private set; }

        public override void OnNewToken(string token)
        {
            NewToken = token;
            HasToken = true;
            if (Mvx.IoCProvider.CanResolve<ILocalPropertiesService>())
            {
                Mvx.IoCProvider.Resolve<ILocalPropertiesService>().SetNotificationToken(token);
            }
        }
    }
}
