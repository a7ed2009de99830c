/*
 * Registers PlatformFeatures as the Xamarin.Forms dependency for IPlatformFeatures, logging the
 * device model and Android release on the first call.
 */
using Android.App;
using Selsavia.Video;
using Xamarin.Forms;

namespace Selsavia.Droid
{
    public static class FormsVideoPlayer
    {
        public static bool IsInitialized { get; internal set; }

        /// <summary>
        /// IsInitialized stays true after the first run, so later calls skip both the logging and
        /// the registration.
        /// </summary>
        public static void Init()
        {
            if (!IsInitialized)
            {
                Selsavia.Video.Log.Info("Initializing Xamarin Forms Video Player on " + Android.OS.Build.Model + " v" + Android.OS.Build.VERSION.Release);

                DependencyService.Register<IPlatformFeatures, PlatformFeatures>();

                IsInitialized = true;
            }
        }
    }
}
