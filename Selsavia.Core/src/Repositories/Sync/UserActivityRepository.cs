/*
 * Records user activity, such as practice sessions and completed passages, in the synced
 * UserActivity table and derives streak achievements from it. UpdateUserActivity first pulls the
 * logged-in user's rows and claims any rows saved without a user. It then captures location if
 * sharing is allowed, inserts a new activity when today's rules permit, pushes it and recomputes
 * achievements. UpdateUserAchievements scans practice records in date order and publishes the
 * longest and current streaks through the MvvmCross messenger instead of returning them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.Repositories.Sync.Parent;
using Selsavia.Core.ViewModels.Pages.Profile;
using Selsavia.CommonDatas.Enums;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace Selsavia.Core.Repositories.Sync
{
    /// <summary>
    /// Counts of consecutive practice dates, filled by UpdateUserAchievements and carried in
    /// AchievementsUpdatedMessage.
    /// </summary>
    public class UserAchievements
    {
        public int LongestStreak { get; set; }
        public int CurrentStreak { get; set; }
    }

    public class UserActivityRepository : FullAccessRepository<UserActivity>, IUserActivityRepository
    {
        /// <summary>
        /// Resolved from the IoC container on the first publish rather than injected.
        /// </summary>
        private IMvxMessenger _messenger;
        private readonly ILocalPropertiesService _localPropertiesService;
        public UserActivityRepository(ICloudService cloudService, ILocalPropertiesService localPropertiesService) : base(cloudService)
		{
            _localPropertiesService = localPropertiesService;
        }

        public async Task UpdateUserAchievements()
        {
            var userActivities = await GetItemsWhereAsync(u => u.ActionCode == (int)UserActivityAction.Practice);
            // Sorted by date so consecutive days sit next to each other; repeated dates end up
            // adjacent too.
            var sortedUserActivities = userActivities.Select(x => new UserActivityViewModel(x)).OrderBy(vm => vm.Date).ToList();

            // With no practice records, nothing is published.
            if (userActivities.Any())
            {
                // Traced for dates 1, 2, 2, 3, 5, 6: the run grows to 1 and 2, stays at 2 on the
                // repeated date, reaches 3, resets to 1 at 5 and ends at 2. That gives a longest
                // streak of 3 and a current streak of 2.
                var longestStreak = 0;
                var currentInterval = 0;
                for (var i = 0; i < sortedUserActivities.Count; i++)
                {
                    // currentInterval is 0 only on the first pass, so the short-circuit keeps
                    // index i - 1 from being read as -1.
                    if (currentInterval == 0 || sortedUserActivities[i].Date == sortedUserActivities[i - 1].Date.AddDays(1))
                    {
                        currentInterval++;

                        if (currentInterval > longestStreak)
                        {
                            longestStreak = currentInterval;
                        }
                    }
                    else if (sortedUserActivities[i].Date == sortedUserActivities[i - 1].Date)
                    {
                        // do nothing
                    }
                    else
                    {
                        // A gap of more than one day starts a new run at the current date.
                        currentInterval = 1;
                    }
                }

                // CurrentStreak is the length of the last run in the list, whatever date that run
                // ends on.
                var achievements = new UserAchievements { LongestStreak = longestStreak, CurrentStreak = currentInterval };

                if (_messenger == null)
                {
                    _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                }
                _messenger.Publish(new AchievementsUpdatedMessage(this) { Achievements = achievements });
            }
        }

        // This method gets called many times. The individual action codes nave specific limitations to how often they can be added 
        // (As of this writing, once a day for Practice, once for everything else). This limitation must be checked as often as this is called
        public async Task UpdateUserActivity(UserActivityAction actionCode)
        {
            // Null when nobody is logged in; the activity is then stored without a user and
            // claimed by a later call made while logged in.
            var userId = Mvx.IoCProvider.Resolve<ICloudService>().LoggedUser?.Id;

            string location_country = null;
            string location_LatLong = null;

            // A fresh GUID as the query id (36 characters, under the 49-character cut) means no
            // earlier incremental pull state is reused for this pull.
            if (userId != null)
            {
                // Wait for prior records to push first
                await PullAsyncWhere(Guid.NewGuid().ToString(), ua => ua.UserId == userId);

                // Rows with a null UserId were written while logged out, and each one gets the
                // current user's id.
                var currentActivities = await GetItemsWhereAsync(u => u.UserId == null);
                if (currentActivities != null && currentActivities.Any())
                {
                    foreach (var ua in currentActivities)
                    {
                        ua.UserId = userId;
                        // this will update the local store AND add a pending push to sync for this item
                        // since it will not have a null userId 
                        await UpdateAsync(ua);
                    }
                }
            }

            // Location is read only when the user allows sharing; otherwise both location fields
            // stay null.
            if (_localPropertiesService.GetLocationSharingPreference())
            {
                var gps_location = await Geolocation.GetLastKnownLocationAsync();
                if (gps_location != null)
                {
                    // Stored as "latitude, longitude"; for example, 51.5 and -0.12 become "51.5,
                    // -0.12".
                    location_LatLong = gps_location.Latitude + ", "  + gps_location.Longitude;
                    System.Collections.Generic.IEnumerable<Placemark> placemarks = null;
                    // from gps
                    try
                    {
                        placemarks = await Geocoding.GetPlacemarksAsync(gps_location.Latitude, gps_location.Longitude);
                    }
                    catch(Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    // Country stays null when geocoding threw or found no placemark. The error is
                    // reported to App Center, and the activity is still recorded.
                    location_country = placemarks?.FirstOrDefault()?.CountryName;
                }
            }

            // Today is judged by local Year and DayOfYear, the same fields written on new rows
            // below.
            var todays = await GetTodaysActivity();
            var now = DateTimeOffset.Now;
            var year = now.Year;
            var day = now.DayOfYear;
            // Practice - can only add one a day
            if ((!todays.Any(a => a.ActionCode == (int)UserActivityAction.Practice) && actionCode == UserActivityAction.Practice) ||
                // IndividualPassageCompleted: no quantity restrictions
                (actionCode == UserActivityAction.IndividualPassageCompleted))
            {
                // Practice is added only when none exists for today, IndividualPassageCompleted is
                // always added, and any other action code adds nothing. TimeZoneOffset is built
                // from sign and two-digit hours, a colon and two-digit minutes, so +05:30 gives
                // "+05:30" and a zero offset gives "+00:00".
                UserActivity activity = new UserActivity
                {
                    Id = Guid.NewGuid().ToString(),
                    UserId = userId,
                    ActionCode = (int)actionCode,
                    OccurredAt = DateTimeOffset.Now,
                    Year = year,
                    DayOfYear = day,
                    TimeZoneOffset = now.Offset.Hours.ToString("+00;-00") + ":" + now.Offset.Minutes.ToString("D2"),
                    Location_Country = location_country,
                    Location_LatLong = location_LatLong
                };

                // The row goes into the local table and is pushed straight away; achievements are
                // then recalculated so listeners receive the new streak.
                await InsertAsync(activity);
                await PushAsync();

                await UpdateUserAchievements();
            }
        }

        /// <summary>
        /// Uses DateTime.Now, so today is the device's local calendar day, matched only against
        /// each row's stored year and day numbers.
        /// </summary>
        public async Task<List<UserActivity>> GetTodaysActivity()
        {
            var year = DateTime.Now.Year;
            var day = DateTime.Now.DayOfYear;
            return await GetItemsWhereAsync(u => u.Year == year && u.DayOfYear == day);
        }
    }
}
