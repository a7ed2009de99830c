/*
 * Routes app launches on Android: notification taps and web links come in, are logged or passed
 * on, and land in the main screen or in the splash screen. The main activity sets up layouts,
 * plugins and services before its base class starts Forms. It logs notification opens on both the
 * first launch and later intents, hands any push token to a local properties service, and keeps a
 * static flag of whether it is in the foreground. A history-less link activity picks the splash
 * screen or the main activity, depending on whether MvvmCross setup exists and an activity is on
 * top. It copies the VIEW action and data onto that intent with the extension methods below, then
 * closes itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

using Selsavia.Core.Interfaces;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Droid.ExtensionMethods;
using Selsavia.Droid.Services;

using CarouselView.FormsPlugin.Android;

using FFImageLoading.Forms.Platform;

using Firebase;

using Java.Interop;

using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.Forms.Platforms.Android.Views;

using Plugin.CurrentActivity;

using Xamarin.Auth.Presenters.XamarinAndroid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppLinks;

using Application = Android.App.Application;

namespace Selsavia.Droid
{
    /// <summary>
    /// Extension methods that test for, or pass on, a VIEW intent's data, so a link reaches
    /// whichever activity is started next.
    /// </summary>
    public static class IntentExtensionClass
    {
        /// <summary>
        /// Copies the action and the data Uri from the source intent only when the source is a VIEW
        /// intent with a non-blank data string. Otherwise the target intent is left as it was, so a
        /// launcher intent with no data adds nothing.
        /// </summary>
        public static void IncludeXamarinFormsAppLinksIntentData(this Intent intent, Intent sourceIntent)
        {
            var action = sourceIntent.Action;
            var appIntentUri = sourceIntent.DataString;

            // Both checks must hold: a VIEW intent whose data string is null or only spaces is not
            // passed on.
            if (Intent.ActionView == action && !string.IsNullOrWhiteSpace(appIntentUri))
            {
                intent.SetAction(Intent.ActionView);
                intent.SetData(sourceIntent.Data);
            }
        }

        public static bool HasXamarinFormsAppLinksIntentData(this Intent intent)
        {
            var action = intent.Action;
            var appIntentUri = intent.DataString;

            if (Intent.ActionView == action && !string.IsNullOrWhiteSpace(appIntentUri))
            {
                return true;
            }

            return false;
        }
    }

    [SuppressMessage("Major Code Smell", "S110:Classes should not be too deep in their inheritance tree", Justification = "Android requirment")]
    [SuppressMessage("Major Code Smell", "S3881:\"IDisposable\" should be implemented correctly", Justification = "Android requirment")]
    [Activity(Label = "Bible 2020", Icon = "@drawable/icon", Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : MvxFormsAppCompatActivity
    {
        /// <summary>
        /// Static, so it is shared by every instance. OnResume sets it true and OnPause sets it
        /// false, which lets other code ask whether the activity is in the foreground.
        /// </summary>
        public static bool IS_RUNNING = false;

        /// <summary>
        /// Every plugin and service is set up before base.OnCreate, which goes on to start Forms
        /// and MvvmCross. The tab and toolbar layout ids must be set first so the base class has
        /// them when it builds its layout.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Authentication
            AuthenticationConfiguration.Init(this, bundle);

            // CarouselView plugin
            CarouselViewRenderer.Init();

            // Video Renderer.
            FormsVideoPlayer.Init();

            // Cached Image Rendering
            CachedImageRenderer.Init(true);

            // Recommend that you initalize required plugins first
            Xamarin.Essentials.Platform.Init(this, bundle);
            // Lets plugins look up the current activity; it needs this activity and its bundle.
            CrossCurrentActivity.Current.Init(this, bundle);
            // Firebase is started here, before the token check below reads FirebaseService.
            FirebaseApp.InitializeApp(this);

            // Add the below line to initialize App Linking
            AndroidAppLinks.Init(this);
            // The "notificationSource" extra tells which kind of notification opened the app.
            // "local" and "firebase" each log their own event; a missing extra or any other value
            // logs nothing.
            var notificationSource = this.Intent.GetStringExtra("notificationSource");
            if (!string.IsNullOrEmpty(notificationSource) && notificationSource == "local")
            {
                // Unlike the other three notification events, this one is logged with no
                // codesource parameter.
                this.LogEvent("notification_local_open");
            }
            else if (!string.IsNullOrEmpty(notificationSource) && notificationSource == "firebase")
            {
                this.LogEvent("notification_remote_open", "codesource", "MainActivity.OnCreate");
            }

            // The token is pushed only when MvvmCross setup exists, the service is registered and
            // a token is present. CanResolve runs before Resolve, so Resolve is never called for
            // an unregistered type. On a cold start with no setup yet, this step is skipped.
            if (MvxSingleton<MvxSetupSingleton>.Instance != null && Mvx.IoCProvider.CanResolve<ILocalPropertiesService>() && FirebaseService.HasToken)
            {
                ILocalPropertiesService localPropertiesService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
                localPropertiesService.SetNotificationToken(FirebaseService.NewToken);
            }

            // Called last, so everything above is ready before the base class starts Forms.
            base.OnCreate(bundle);
        }

        /// <summary>
        /// With LaunchMode.SingleTask, a running instance gets later intents here instead of in
        /// OnCreate. So notification opens are logged again, tagged with this method as the code
        /// source.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            var notificationSource = intent.GetStringExtra("notificationSource");
            if (!string.IsNullOrEmpty(notificationSource) && notificationSource == "local")
            {
                this.LogEvent("notification_local_open", "codesource", "MainActivity.OnNewIntent");
            }
            else if (!string.IsNullOrEmpty(notificationSource) && notificationSource == "firebase")
            {
                this.LogEvent("notification_remote_open", "codesource", "MainActivity.OnNewIntent");
            }

            base.OnNewIntent(intent);
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from Android 8.0 (API level O); on older versions
            // the method returns without doing anything.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            string channelName = "dailyLocalNotification";
            string channelDescription = "Channel for daily reminder";
            // Notifications posted with this channel id use this name, description and default
            // importance.
            var channel = new NotificationChannel("dln", channelName, NotificationImportance.Default)
            {
                Description = channelDescription,
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Passes permission results to Plugin.Permissions so its pending requests finish, then to
        /// the base class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        [SuppressMessage("Minor Bug", "S1699:Constructors should only call non-overridable methods", Justification = "Fast-Provider base class")]
        public override void InitializeForms(Bundle bundle)
        {
            // this is how we can make the Collection Views Work, enable has to happen before InitializeForms gets called.
            if (!Forms.IsInitialized)
            {
                // Forms flags can only be set before Forms is started. The IsInitialized check
                // keeps a recreated activity from setting them after Forms is already up.
                Forms.SetFlags("CollectionView_Experimental");
            }

            base.InitializeForms(bundle);
        }

        /// <summary>
        /// [Export] makes this method callable from Java under the given name, so UI tests can
        /// reach it from outside the app. It switches the repository and the home tab singleton
        /// into UI-test mode.
        /// </summary>
        [Export("EnableUiTestMode")]
        public void EnableUiTestMode(string ticks, string id)
        {
            // The ticks string is passed on unchanged; the repository decides what it means.
            Mvx.IoCProvider.Resolve<IBibleRepo>().EnableUiTest(ticks);
            HomeTabViewModel.Instance.IsInUiTest = true;
            HomeTabViewModel.Instance.UiTestBibleId = id;
        }

        [Export("IncreaseUiTestDate")]
        public void IncreaseUiTestDate()
        {
            // Moves the repository's UI-test date forward; this needs EnableUiTestMode to have
            // been called first.
            Mvx.IoCProvider.Resolve<IBibleRepo>().IncreaseUiTestDate();
        }

        [Export("RefreshHomeTab")]
        public void RefreshHomeTab()
        {
            // Runs the home tab's Init again so it reloads its state.
            HomeTabViewModel.Instance.Init();
        }

        protected override void OnResume()
        {
            IS_RUNNING = true;
            base.OnResume();
        }

        protected override void OnPause()
        {
            IS_RUNNING = false;
            base.OnPause();
        }
    }

    // Handles links under /app/ and /app/communityinvite, over http and https, on open.scripture-app.example
    // and its subdomains, and sends each one on to the right screen.
    [SuppressMessage("Critical Code Smell", "S110:Inheritance tree of classes should not be too deep", Justification = "Android Inheretance tree")]
    [Activity(NoHistory = true)]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataScheme = "https",
        DataHost = "*.open.scripture-app.example",
        DataPath = "/app/",
        AutoVerify = true
    )]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataScheme = "http",
        DataHost = "*.open.scripture-app.example",
        DataPath = "/app/",
        AutoVerify = true
    )]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataScheme = "https",
        DataHost = "*.open.scripture-app.example",
        DataPath = "/app/communityinvite",
        AutoVerify = true
    )]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataScheme = "http",
        DataHost = "*.open.scripture-app.example",
        DataPath = "/app/communityinvite",
        AutoVerify = true
    )]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataScheme = "https",
        DataHost = "open.scripture-app.example",
        DataPath = "/app/",
        AutoVerify = true
    )]
    [IntentFilter(
       new[] { Android.Content.Intent.ActionView },
       Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
       DataScheme = "http",
       DataHost = "open.scripture-app.example",
       DataPath = "/app/",
        AutoVerify = true
       )]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataScheme = "https",
        DataHost = "open.scripture-app.example",
        DataPath = "/app/communityinvite",
        AutoVerify = true
    )]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataScheme = "http",
        DataHost = "open.scripture-app.example",
        DataPath = "/app/communityinvite",
        AutoVerify = true
    )]
    public class DeepLinkIntentInterceptor : Activity
    {
        // Log tag used in every debug and error line of this activity.
        [SuppressMessage("Maintainability Code Smell", "S1192:String literals should not be duplicated", Justification = "Debug Log Tag")]
        private const string DEBUGLOGTAG = "DeepLinkIntentInterceptor";

        // Only routes and never shows a screen: it starts the right activity with the link data
        // and then finishes at the end, whatever path it took.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Console.WriteLine("OnHandleIntent perform some long running work");
            var action = this.Intent.Action;
            var appIntentUri = this.Intent.DataString;

            // A null setup singleton means MvvmCross has not been set up, as on a cold start, so
            // the link goes through the splash screen.
            if (MvxSingleton<MvxSetupSingleton>.Instance == null)
            {
                Android.Util.Log.Debug(DEBUGLOGTAG, "NO MVX so Start Splash Screen");

                var intent = new Intent(this, typeof(SplashScreen));
                // Carries the link on only if this intent is a VIEW intent with data; otherwise
                // the splash screen starts with no link.
                intent.IncludeXamarinFormsAppLinksIntentData(this.Intent);

                base.StartActivity(intent);
            }
            else
            {
                try
                {
                    // With setup done, a top activity still decides the route. If none is tracked,
                    // the splash screen starts; otherwise MainActivity starts, and because it is
                    // SingleTask, a running instance gets the intent in OnNewIntent.
                    var topActivity = Mvx.IoCProvider.Resolve<MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity>();
                    Android.Util.Log.Debug(DEBUGLOGTAG, "Mvx Resolved IMvxAndroidCurrentTopActivity");

                    var intent = topActivity?.Activity == null
                                           ? new Intent(this, typeof(SplashScreen))
                                           : new Intent(this, typeof(MainActivity));
                    intent.IncludeXamarinFormsAppLinksIntentData(this.Intent);

                    base.StartActivity(intent);
                }
                catch (Exception ex)
                {
                    // Any failure is logged and reported to App Center, and no activity is
                    // started; the finish below still runs.
                    Android.Util.Log.Error(DEBUGLOGTAG, ex.Message);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }

            Console.WriteLine("OnHandleIntent work complete");
            // Closes this activity whether or not routing worked; NoHistory also keeps it off the
            // back stack.
            this.Finish();
        }
    }
}
