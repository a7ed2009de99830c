/*
 * Forwards events and screen names to the analytics service, which is resolved from the IoC
 * container on every call. The extended object is only the call target and is never passed on.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.ViewModels
{
    /// <summary>
    /// Lets any object send analytics through the registered IFirebaseAnalyticsService. A missing
    /// or failing service is ignored, so analytics never stops the caller.
    /// </summary>
    public static class ObjectLogExtensions
    {
        /// <summary>
        /// source only makes this callable on any object; every overload ignores it.
        /// </summary>
        public static void LogEvent(this object source, string eventId)
        {
            Send(analytics => analytics.SendEvent(eventId));
        }

        public static void LogEvent(this object source, string eventId, string paramName, string value)
        {
            Send(analytics => analytics.SendEvent(eventId, paramName, value));
        }

        public static void LogEvent(this object source, string eventId, IDictionary<string, string> parameters)
        {
            Send(analytics => analytics.SendEvent(eventId, parameters));
        }

        public static void LogSetCurrentScreen(this object source, string screenId)
        {
            Send(analytics => analytics.SetCurrentScreen(screenId));
        }

        private static void Send(Action<IFirebaseAnalyticsService> send)
        {
            try
            {
                // Resolving inside the try covers both a missing registration and a throwing call.
                // Resolving on each call, instead of caching the service, also picks up a
                // registration made after startup.
                send(Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>());
            }
            catch (Exception)
            {
            }
        }
    }
}
