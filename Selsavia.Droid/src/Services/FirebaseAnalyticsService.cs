/*
 * Passes screen names and analytics events, with no parameter, one name and value pair, or a
 * dictionary of parameters, straight on to the static helpers in FirebaseAnalyticsServiceStatic,
 * so shared code can reach them through IFirebaseAnalyticsService.
 */
using System.Collections.Generic;
using Selsavia.Core.Interfaces;
using Selsavia.Droid.ExtensionMethods;

namespace Selsavia.Droid.Services
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        public void SetCurrentScreen(string screenId) => FirebaseAnalyticsServiceStatic.LogSetCurrentScreen(screenId);

        public void SendEvent(string eventId) => FirebaseAnalyticsServiceStatic.LogEvent(eventId);

        public void SendEvent(string eventId, string paramName, string value) => FirebaseAnalyticsServiceStatic.LogEvent(eventId, paramName, value);

        public void SendEvent(string eventId, IDictionary<string, string> parameters) => FirebaseAnalyticsServiceStatic.LogEvent(eventId, parameters);
    }
}
