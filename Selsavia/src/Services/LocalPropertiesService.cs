/*
 * Keeps user settings in the Xamarin.Forms Application.Current.Properties dictionary under the
 * fixed keys below. Each setter writes the value and then awaits SavePropertiesAsync, so the value
 * persists beyond the in-memory dictionary. Getters read the same dictionary: most string getters
 * return "" and the bool getters return false when their key is missing. The last user is stored
 * as a JSON string. Logged-in state is defined only by the LoggedWith key, and DeleteLoggedWith
 * clears the last user along with it.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Selsavia.Services
{
    public class LocalPropertiesService : ILocalPropertiesService
    {
        /// <summary>
        /// These are the keys into the shared Properties dictionary. LastUserLogged stores under
        /// "LastLoggedUser", a different string from its constant name, so always go through the
        /// constant.
        /// </summary>
        public const string LastUserLogged = "LastLoggedUser";
        public const string LoggedWith = "LoggedWith";
        public const string Language = "language";
        public const string LanguageDirection = "languageDirection";
        public const string Bible = "bible";
        public const string LocationSharingPreference = "locationSharingPreference";
        public const string GifsDisabled = "gifsDisabled";
        public const string NotificationToken = "notificationToken";
        public const string HasAnalyticsEnabled = "hasAnalyticsEnabled";

        /// <summary>
        /// Only the key's presence is checked, so a stored empty string still counts as logged in.
        /// </summary>
        public bool IsLoggedUser()
        {
            return Application.Current.Properties.ContainsKey(LoggedWith);
        }

        public string GetLoggedWith()
        {
            string loggedWith;
            if (this.IsLoggedUser())
            {
                // If the stored value is not a string, the cast throws InvalidCastException, which
                // is turned into the same "" result as a missing key.
                try
                {
                    loggedWith = (string)Application.Current.Properties[LoggedWith];
                }
                catch (Exception)
                {
                    loggedWith = "";
                }
            }
            else
            {
                return "";
            }
            return loggedWith;
        }

        public async Task SetLoggedWith(string loggedWith)
        {
            Application.Current.Properties[LoggedWith] = loggedWith;
            // Assigning to the dictionary alone changes only memory. Saving is what makes the
            // value survive an app restart.
            await Application.Current.SavePropertiesAsync();
        }

        public async Task DeleteLoggedWith()
        {
            // This is guarded by LoggedWith alone. If that key is absent, LastUserLogged stays
            // stored and nothing is saved.
            if (Application.Current.Properties.ContainsKey(LoggedWith))
            {
                Application.Current.Properties.Remove(LoggedWith);
                // Remove returns false on a missing key instead of throwing, so a login without a
                // stored last user is cleared without error.
                Application.Current.Properties.Remove(LastUserLogged);
                await Application.Current.SavePropertiesAsync();
            }
        }

        public bool IsThereLangSelected()
        {
            return Application.Current.Properties.ContainsKey(Language);
        }

        /// <summary>
        /// There is no existence check here, so call IsThereLangSelected first. A missing key makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        public string GetLanguageSelected()
        {
            return (string)Application.Current.Properties[Language];
        }

        public async Task SetLanguageSelected(string lang)
        {
            Application.Current.Properties[Language] = lang;
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Returns "" when no direction has been stored.
        /// </summary>
        public string GetFlowDirection()
        {
            if (Application.Current.Properties.ContainsKey(LanguageDirection))
            {
                return (string)Application.Current.Properties[LanguageDirection];
            }
            return "";
        }
        public async Task SetFlowDirection(string flowDirection)
        {
            Application.Current.Properties[LanguageDirection] = flowDirection;
            await Application.Current.SavePropertiesAsync();
        }

        public bool IsThereBibleSelected()
        {
            return Application.Current.Properties.ContainsKey(Bible);
        }

        public string GetBibleSelected()
        {
            if (IsThereBibleSelected())
            {
                return (string)Application.Current.Properties[Bible];
            }
            return "";
        }

        public async Task SetBibleSelected(string bibleId)
        {
            Application.Current.Properties[Bible] = bibleId;
            await Application.Current.SavePropertiesAsync();
        }

        public bool GetLocationSharingPreference()
        {
            // The short-circuit && keeps the indexer from running on a missing key, so an unset
            // preference reads as false. A stored non-bool value would make the unboxing cast
            // throw.
            return Application.Current.Properties.ContainsKey(LocationSharingPreference) &&
                    (bool)Application.Current.Properties[LocationSharingPreference];
        }

        public async Task SetLocationSharingPreference(bool preference)
        {
            Application.Current.Properties[LocationSharingPreference] = preference;
            await Application.Current.SavePropertiesAsync();
        }

        public async Task SetHasAnalyticsEnabled(bool enabled)
        {
            Application.Current.Properties[HasAnalyticsEnabled] = enabled;
            await Application.Current.SavePropertiesAsync();
        }

        public bool GetGifsDisabled()
        {
            // Same pattern as the location preference: a missing key reads as false, meaning GIFs
            // are not disabled.
            return Application.Current.Properties.ContainsKey(GifsDisabled) &&
                    (bool)Application.Current.Properties[GifsDisabled];
        }

        public async Task SetGifsDisabled(bool setting)
        {
            Application.Current.Properties[GifsDisabled] = setting;
            await Application.Current.SavePropertiesAsync();
        }

        public bool IsThereNotificationToken()
        {
            return Application.Current.Properties.ContainsKey(NotificationToken);
        }

        public string GetNotificationToken()
        {
            if (this.IsThereNotificationToken())
            {
                return (string)Application.Current.Properties[NotificationToken];
            }
            return "";
        }

        public async Task SetNotificationToken(string token)
        {
            Application.Current.Properties[NotificationToken] = token;
            await Application.Current.SavePropertiesAsync();
        }

        public bool IsThereLastUser()
        {
            return Application.Current.Properties.ContainsKey(LastUserLogged);
        }

        /// <summary>
        /// Rebuilds the User from the JSON string written by SetLastUser. SetLastUser(null) stores
        /// "null", which also deserializes back to null here.
        /// </summary>
        public User GetLastUser()
        {
            if (this.IsThereLastUser())
            {
                return JsonConvert.DeserializeObject<User>((string)Application.Current.Properties[LastUserLogged]);
            }
            return null;
        }

        public async Task SetLastUser(User user)
        {
            Application.Current.Properties[LastUserLogged] = JsonConvert.SerializeObject(user);
            await Application.Current.SavePropertiesAsync();
        }
    }
}
