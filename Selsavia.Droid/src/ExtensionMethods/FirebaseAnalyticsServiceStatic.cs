/*
 * Wraps Firebase Analytics for the Android app. Each call fetches the FirebaseAnalytics instance
 * for the current application context through CrossCurrentActivity, so that plugin must already
 * hold a context. All the event overloads end in the dictionary overload, which copies every pair
 * into a Bundle of string values. The extension overloads on object ignore their sender and
 * forward to the static ones, so any class can write this.LogEvent(...).
 */
using Android.OS;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;

namespace Selsavia.Droid.ExtensionMethods
{
    public static class FirebaseAnalyticsServiceStatic
    {
        public static void LogSetCurrentScreen(string screenId)
        {
            var firebaseService = Firebase.Analytics.FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
            // This needs a current activity. The null third argument leaves the screen class
            // override unset.
            firebaseService.SetCurrentScreen(CrossCurrentActivity.Current.Activity, screenId, null);
        }

        public static void LogEvent(string eventId)
        {
            LogEvent(eventId, null);
        }
        public static void LogEvent(string eventId, string paramName, string value)
        {
            // A null paramName makes the dictionary initializer throw ArgumentNullException before
            // anything is logged.
            LogEvent(eventId, new Dictionary<string, string> { { paramName, value } });
        }
        public static void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            var firebaseService = Firebase.Analytics.FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
            // With no parameters, the event is logged with a null bundle rather than an empty one.
            if (parameters == null)
            {
                firebaseService.LogEvent(eventId, null);
                return;
            }
            var bundle = new Bundle();
            foreach (var param in parameters)
                bundle.PutString(param.Key, param.Value);
            firebaseService.LogEvent(eventId, bundle);
        }

        public static void LogSetUserProperty(string value, string propertyId)
        {
            var firebaseService = Firebase.Analytics.FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
            // Watch the argument order: this method takes the value first, but the SDK call takes
            // the property name first.
            firebaseService.SetUserProperty(propertyId, value);
        }

        public static void LogSetCurrentScreen(this object sender, string screenId)
        {
            LogSetCurrentScreen(screenId);
        }

        public static void LogEvent(this object sender, string eventId)
        {
            LogEvent(eventId);
        }
        public static void LogEvent(this object sender, string eventId, string paramName, string value)
        {
            LogEvent(eventId, paramName, value);
        }
        public static void LogEvent(this object sender, string eventId, IDictionary<string, string> parameters)
        {
            LogEvent(eventId, parameters);
        }

        public static void LogSetUserProperty(this object sender, string value, string propertyId)
        {
            LogSetUserProperty(value, propertyId);
        }
    }
}
