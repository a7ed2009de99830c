/*
 * Declares analytics calls that set the current screen and send an event with no, one or many
 * string parameters.
 */
using System.Collections.Generic;

namespace Selsavia.Core.Interfaces
{
    public interface IFirebaseAnalyticsService
    {
        void SetCurrentScreen(string screenId);

        void SendEvent(string eventId);

        void SendEvent(string eventId, string paramName, string value);

        void SendEvent(string eventId, IDictionary<string, string> parameters);
    }
}
