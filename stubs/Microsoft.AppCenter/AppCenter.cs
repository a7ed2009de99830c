// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (not the real library): the analytics service
// writes what it is given to the app's Serilog log. As with the real SDK, nothing is recorded for a service
// that AppCenter.Start has not started.
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly HashSet<Type> _started = new HashSet<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (_started)
            {
                _started.UnionWith(services);
            }
            Log.Information("AppCenter started {Services} ({SecretLength} chars of secrets)", services.Select(s => s.Name), appSecret?.Length ?? 0);
        }

        internal static bool IsStarted(Type service, string call)
        {
            lock (_started)
            {
                if (_started.Contains(service))
                {
                    return true;
                }
            }
            Log.Warning("AppCenter {Service} not started; {Call} dropped", service.Name, call);
            return false;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (AppCenter.IsStarted(typeof(Analytics), "TrackEvent " + name))
            {
                Log.Information("AppCenter event {Name} {@Properties}", name, properties);
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (AppCenter.IsStarted(typeof(Crashes), "TrackError " + exception?.GetType().Name))
            {
                Log.Error(exception, "AppCenter error {Message} {@Properties}", exception?.Message, properties);
            }
        }
    }
}
