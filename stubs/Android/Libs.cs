// Stand-in for the Android halves of outside libraries (not the real libraries): Firebase, Azure Notification Hubs,
// the Serilog Android sink, Plugin.CurrentActivity, Xamarin.Essentials' and Xamarin.Auth's Android setup, the
// FFImageLoading and CarouselView renderers' Init, and the Android-only members of the Xamarin.Auth, Plugin.Permissions
// and Azure Mobile client stand-ins, as C# 14 extension members on their types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidStandIn;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Xamarin.Auth;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        private static FirebaseApp _instance;

        // On first start the messaging client gets a token and hands it to the app's messaging service.
        public static FirebaseApp InitializeApp(Context context)
        {
            if (_instance == null)
            {
                _instance = new FirebaseApp();
                var tokenFile = Path.Combine(Phone.FilesDir, "fcm_token");
                var serviceType = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                    .FirstOrDefault(t => typeof(Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
                if (!File.Exists(tokenFile) && serviceType != null)
                {
                    var token = Guid.NewGuid().ToString("N");
                    File.WriteAllText(tokenFile, token);
                    Phone.Looper.Post(() => ((Messaging.FirebaseMessagingService)Activator.CreateInstance(serviceType)).OnNewToken(token));
                }
            }

            return _instance;
        }
    }
}

namespace Firebase.Messaging
{
    public abstract class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase.Analytics
{
    // Analytics events go to the device log, as Firebase's debug logging shows them.
    public class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics _instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => _instance;

        public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride) => Phone.WriteLog('I', "FA", "Screen: " + screenName);

        public void LogEvent(string name, Bundle parameters) =>
            Phone.WriteLog('I', "FA", "Event: " + name + (parameters == null ? string.Empty : " " + string.Join(", ", parameters.KeySet().Select(k => k + "=" + parameters.GetString(k)))));

        public void SetUserProperty(string name, string value) => Phone.WriteLog('I', "FA", "User property: " + name + "=" + value);
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration : Java.Lang.Object
    {
        public string PNSHandle { get; internal set; }
        public string[] Tags { get; internal set; }
        public string TemplateName { get; internal set; }
    }

    // Registrations with the hub, kept on the device and written to its log.
    public class NotificationHub : Java.Lang.Object
    {
        private static readonly List<Registration> _registrations = new List<Registration>();
        private readonly string _name;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            _name = notificationHubPath;
        }

        public static IReadOnlyList<Registration> Registrations => _registrations;

        public Registration Register(string pnsHandle, params string[] tags) => Add(new Registration { PNSHandle = pnsHandle, Tags = tags });

        public Registration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags) =>
            Add(new Registration { PNSHandle = pnsHandle, Tags = tags, TemplateName = templateName });

        public void UnregisterAll(string pnsHandle)
        {
            lock (_registrations)
            {
                _registrations.RemoveAll(r => r.PNSHandle == pnsHandle);
            }
        }

        private Registration Add(Registration registration)
        {
            lock (_registrations)
            {
                _registrations.Add(registration);
            }

            Phone.WriteLog('I', "NotificationHub", $"{_name}: registered {registration.TemplateName ?? "native"} for tags {string.Join(",", registration.Tags ?? new string[0])}");
            return registration;
        }
    }
}

namespace Serilog
{
    public static class AndroidLogConfigurationExtensions
    {
        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration, LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose) =>
            sinkConfiguration.Sink(new Sinks.Droid.AndroidLogSink(), restrictedToMinimumLevel);
    }
}

namespace Serilog.Sinks.Droid
{
    internal sealed class AndroidLogSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var tag = logEvent.Properties.TryGetValue("SourceContext", out var context) ? context.ToString().Trim('"') : "Serilog";
            Phone.WriteLog("VDIWEF"[(int)logEvent.Level], tag, logEvent.RenderMessage() + (logEvent.Exception == null ? string.Empty : "\n" + logEvent.Exception));
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        Context AppContext { get; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity => Phone.TopActivity;
            public Context AppContext => Phone.AppContext;

            public void Init(Activity activity, Bundle bundle)
            {
            }
        }
    }
}

// In the namespace of Permission, which MainActivity imports (it names the plugin only fully qualified).
namespace Android.Content.PM
{
    public static class PermissionsImplementationAndroid
    {
        extension(PermissionsImplementation permissions)
        {
            // The stand-in answers each request at once, so no request waits for this result.
            public void OnRequestPermissionsResult(int requestCode, string[] names, Permission[] grantResults)
            {
            }
        }
    }
}

namespace Xamarin.Auth
{
    public static class AccountStoreAndroid
    {
        extension(AccountStore)
        {
            public static AccountStore Create(Context context) => AccountStore.Create();
        }
    }
}

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    // The sign-in pages open in the phone's browser; nothing to set up on the activity.
    public static class AuthenticationConfiguration
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity => Phone.TopActivity;

        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class MobileServiceClientAndroid
    {
        extension(MobileServiceClient client)
        {
            // The provider's sign-in page in the phone's browser signs in the phone's own account for that provider,
            // whose token the app service then exchanges.
            public Task<MobileServiceUser> LoginAsync(Context context, MobileServiceAuthenticationProvider provider, string uriScheme)
            {
                Console.WriteLine($"Browser opened: {client.MobileAppUri}.auth/login/{provider.ToString().ToLowerInvariant()}");
                return client.LoginAsync(provider, new JObject { ["access_token"] = "android-" + provider.ToString().ToLowerInvariant() + "-account" });
            }
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
