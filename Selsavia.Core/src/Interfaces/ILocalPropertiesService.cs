/*
 * Declares locally stored user settings such as login method, last user, language, Bible choice,
 * notification token and several on-off preferences. Reads are synchronous while writes return
 * Task, so a write is not known to be done until its Task completes. Several settings pair an
 * IsThere check with a getter of the same setting.
 */
using System.Threading.Tasks;
using Selsavia.Core.Models;

namespace Selsavia.Core.Interfaces
{
    public interface ILocalPropertiesService
    {
        bool IsLoggedUser();
        string GetLoggedWith();
        Task SetLoggedWith(string loggedWith);
        Task DeleteLoggedWith();

        bool IsThereLastUser();

        User GetLastUser();

        Task SetLastUser(User user);

        bool IsThereLangSelected();

        string GetLanguageSelected();

        Task SetLanguageSelected(string lang);

        string GetFlowDirection();

        Task SetFlowDirection(string flowDirection);

        bool IsThereBibleSelected();

        string GetBibleSelected();

        Task SetBibleSelected(string bibleId);

        bool GetLocationSharingPreference();

        Task SetLocationSharingPreference(bool preference);

        bool GetGifsDisabled();

        Task SetGifsDisabled(bool setting);

        /// <summary>
        /// Stores whether the user agreed to analytics when registering.
        /// </summary>
        Task SetHasAnalyticsEnabled(bool enabled);

        bool IsThereNotificationToken();

        string GetNotificationToken();

        Task SetNotificationToken(string token);
    }
}
