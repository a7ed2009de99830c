/*
 * Exercises the profile tab and its edit pages in the running app against the live backend,
 * sharing the App collection's fixture. Each test opens an edit page by executing a profile
 * command and changes view-model properties on the main thread. It then runs the save command
 * through RunUntilLoadingHidden, which waits for that view model's hide-loading message. Results
 * are checked on User and UserActivity rows read back through Send, on local properties, on the
 * phone's alarms and notifications, and on console output captured while an action runs. App-wide
 * settings a test changes are put back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidStandIn;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selsavia.CommonDatas.Enums;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.Interfaces;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Views.Pages;
using Selsavia.Views.Pages.Tabs;
using Selsavia.Views.Pages.Tabs.Profile;
using Xamarin.Forms;
using Xunit;

namespace Selsavia.Tests
{
    [Collection("App")]
    public class ProfileTests
    {
        /// <summary>
        /// No base address is set, since Send builds absolute URLs from the service URL.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();
        private readonly AppFixture _app;

        public ProfileTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Checks the signed-in profile, each edit page opening and closing, the about link and
        /// logout.
        /// </summary>
        [Fact]
        public async Task ProfileTabShowsTheUserTheBibleLanguagesAndLinks()
        {
            await _app.SignInNewUser();
            var home = await _app.EnsureHome();
            var profile = await _app.OnMain(() =>
            {
                // Index 3 holds the profile tab's navigation page, and its current page must be
                // the profile tab itself.
                var page = ((NavigationPage)home.Children[3]).CurrentPage;
                Assert.IsType<ProfileTabPage>(page);
                return (ProfileTabViewModel)page.BindingContext;
            });
            // The Bible languages load asynchronously and stay null until then.
            await _app.WaitUntil(() => profile.BibleLanguages != null, "the Bible languages");
            await _app.OnMain(() =>
            {
                Assert.Equal("Ann Lee", profile.FullName);
                // Signed in, the initial is the first letter of the full name, so Ann Lee gives A;
                // as a guest it becomes ? below.
                Assert.Equal("A", profile.FullNameInitial);
                Assert.True(profile.IsUserLoggedIn);
                Assert.Equal(new[] { "English", "French" }, profile.BibleLanguages.Select(l => l.Name));
            });

            // Each command opens its own edit page, which is then closed through the base view
            // model's CloseCommand.
            await OpenAndClose<EditProfilePage>(profile.EditProfileCommand);
            await OpenAndClose<EditAppLangPage>(profile.AppLanguageCommand);
            await OpenAndClose<EditBibleVersionPage>(profile.ChangeBibleCommand);
            await OpenAndClose<EditContactPreferencePage>(profile.ChangeContactCommand);
            await OpenAndClose<EditNotificationsPage>(profile.ChangeNotificationCommand);

            // The about command's browser launch shows up only as a console line, so the output is
            // captured.
            var output = await Capture(() => _app.OnMain(() => profile.AboutCommand.Execute()));
            Assert.Contains("Browser opened: https://www.videoverse.example/", output);

            await _app.OnMain(() => profile.LogoutCommand.Execute());
            // Logout is complete once the cloud service has no logged user.
            await _app.WaitUntil(() => AppFixture.Resolve<ICloudService>().LoggedUser == null, "logout");
            await _app.OnMain(() =>
            {
                Assert.Equal("Guest", profile.FullName);
                Assert.Equal("?", profile.FullNameInitial);
                Assert.True(profile.IsUserNotLoggedIn);
            });
        }

        /// <summary>
        /// Seeds six practice days, lets the app record today, then checks both streaks and the row
        /// count.
        /// </summary>
        [Fact]
        public async Task PracticeRowsArePulledPushedOnceADayAndCountedIntoStreaks()
        {
            var user = await _app.SignInNewUser();
            var profile = await ProfileTab();
            // Practice on days -9..-6 (four in a row), an earlier gap, then -2 and -1; today's comes from the app.
            foreach (var daysAgo in new[] { 9, 8, 7, 6, 2, 1 })
            {
                // Each row is stamped a whole number of days back from now and sent with a +00:00
                // offset.
                var day = DateTimeOffset.Now.AddDays(-daysAgo);
                await Send(HttpMethod.Post, "tables/UserActivity", new JObject
                {
                    ["id"] = Guid.NewGuid().ToString(), ["UserId"] = user.Id, ["ActionCode"] = 3, ["OccurredAt"] = day,
                    ["Year"] = day.Year, ["DayOfYear"] = day.DayOfYear, ["TimeZoneOffset"] = "+00:00",
                });
            }
            var activity = AppFixture.Resolve<IUserActivityRepository>();
            // The app records today's practice itself, pushing the seventh row.
            await _app.OnMain(() => activity.UpdateUserActivity(UserActivityAction.Practice));
            // Current streak: days -2, -1 and today give 3. Longest: days -9 to -6 give 4, and the
            // gap from -5 to -3 separates that run from the current one.
            await _app.WaitUntil(() => profile.CurrentStreak.EndsWith(": 3 days"), "the streaks");
            await _app.OnMain(() =>
            {
                Assert.Equal("Current streak: 3 days", profile.CurrentStreak);
                Assert.Equal("Longest streak: 4 days", profile.LongestStreak);
            });
            // Six seeded rows plus today's.
            Assert.Equal(7, await ActivityRowsOnServer(user.Id));

            // Practice is kept once a day; opening the app adds no row.
            await _app.OnMain(() => activity.UpdateUserActivity(UserActivityAction.Practice));
            await _app.OnMain(() => activity.UpdateUserActivity(UserActivityAction.App_open));
            // The second practice and the app open leave the count at seven.
            Assert.Equal(7, await ActivityRowsOnServer(user.Id));
        }

        /// <summary>
        /// Edits every field, saves, and checks both the User row and the profile tab.
        /// </summary>
        [Fact]
        public async Task EditProfileSavesTheUserRow()
        {
            var user = await _app.SignInNewUser();
            var edit = await Open<EditProfilePage, EditProfileViewModel>((await ProfileTab()).EditProfileCommand);
            // A unique prefix for the username and email, so no other user already holds them.
            var name = "ed" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await _app.OnMain(() =>
            {
                Assert.Equal(user.Username, edit.Username);
                edit.FirstName = "Eve";
                edit.Surname = "Stone";
                edit.Username = name + "_xy";
                edit.Email = name + "@example.net";
            });
            await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
            // A successful save closes the edit page.
            await _app.WaitUntil(() => AppFixture.ShownPage is not EditProfilePage, "the edit page to close");
            var row = await Send(HttpMethod.Get, "tables/User/" + user.Id);
            Assert.Equal(("Eve", "Stone", name + "_xy", name + "@example.net"),
                ((string)row["FirstName"], (string)row["Surname"], (string)row["Username"], (string)row["Email"]));
            var profile = await ProfileTab();
            // The profile tab joins the new first name and surname.
            Assert.Equal("Eve Stone", await _app.OnMain(() => profile.FullName));
        }

        /// <summary>
        /// Each invalid or taken value marks its own field, the page stays open, and the row is
        /// left unchanged.
        /// </summary>
        [Fact]
        public async Task EditProfileFlagsEachInvalidOrTakenFieldAndSavesNothing()
        {
            // This user exists only to hold a username and an email that count as taken.
            var other = await _app.SignInNewUser();
            var user = await _app.SignInNewUser();
            var edit = await Open<EditProfilePage, EditProfileViewModel>((await ProfileTab()).EditProfileCommand);
            // Sets all four fields in one main-thread call, saves, and returns the four validity
            // flags in field order.
            async Task<bool[]> Save(string first, string surname, string username, string email)
            {
                await _app.OnMain(() =>
                {
                    (edit.FirstName, edit.Surname, edit.Username, edit.Email) = (first, surname, username, email);
                });
                await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
                return await _app.OnMain(() => new[] { edit.IsFirstNameValid, edit.IsSurnameValid, edit.IsUsernameValid, edit.IsEmailValid });
            }

            // A single-space first name, an empty surname, and another user's username and email
            // all fail.
            Assert.Equal(new[] { false, false, false, false }, await Save(" ", "", other.Username, other.Email));
            // A one-letter username and an email with no @ are rejected.
            Assert.Equal(new[] { true, true, false, false }, await Save("Ann", "Lee", "a", "no-at-sign"));
            // Both ab__cd as a username and a blank email are rejected.
            Assert.Equal(new[] { true, true, false, false }, await Save("Ann", "Lee", "ab__cd", " "));
            // After these failed saves, the page is still shown and the stored first name is
            // unchanged.
            Assert.IsType<EditProfilePage>(await _app.OnMain(() => AppFixture.ShownPage));
            Assert.Equal("Ann", (string)(await Send(HttpMethod.Get, "tables/User/" + user.Id))["FirstName"]);

            // The user's own username and email are not "taken".
            Assert.Equal(new[] { true, true, true, true }, await Save("Bo", "Lee", user.Username, user.Email));
            await _app.WaitUntil(() => AppFixture.ShownPage is not EditProfilePage, "the edit page to close");
            // The valid save went through to the row.
            Assert.Equal("Bo", (string)(await Send(HttpMethod.Get, "tables/User/" + user.Id))["FirstName"]);
        }

        /// <summary>
        /// Changing the app language saves it locally and on the row, then rebuilds home from the
        /// app start.
        /// </summary>
        [Fact]
        public async Task AppLanguageIsSavedAndTheUiRestartsFromTheAppStart()
        {
            var user = await _app.SignInNewUser();
            var oldHome = await _app.EnsureHome();
            try
            {
                // Switching to es restarts the UI.
                await SetAppLanguage("es");
                Assert.Equal("es", await _app.OnMain(() => AppFixture.Resolve<ILocalPropertiesService>().GetLanguageSelected()));
                Assert.Equal("es", (string)(await Send(HttpMethod.Get, "tables/User/" + user.Id))["AppLanguageCode"]);
                // Home was built anew from the app start, its texts read from the resource set in Spanish.
                var home = await _app.EnsureHome();
                // A new home instance shows the UI was rebuilt rather than reused.
                Assert.NotSame(oldHome, home);
                await _app.OnMain(() =>
                {
                    Assert.Equal("es", AppFixture.Resolve<ILanguageConverter>().ActualLanguageCode);
                    Assert.Equal("Profile", ((NavigationPage)home.Children[3]).CurrentPage.Title);
                });
            }
            finally
            {
                // Restores English for later tests, even when an assertion failed.
                await SetAppLanguage("en");
            }
        }

        /// <summary>Chooses the app language on its edit page and saves; the app starts again and is taken back to home.</summary>
        private async Task SetAppLanguage(string code)
        {
            var edit = await Open<EditAppLangPage, EditAppLangViewModel>((await ProfileTab()).AppLanguageCommand);
            // The language item is picked by its code.
            await _app.OnMain(() => edit.AppLanguageSelectedCommand.Execute(edit.AppLanguages.First(l => l.Code == code)));
            await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
            // The restart lands on either the wizard or the welcome page, and EnsureHome then
            // leads back to home.
            await _app.WaitUntil(() => AppFixture.ShownPage is WizardPage || AppFixture.ShownPage is WelcomePage, "the app start");
            await _app.EnsureHome();
        }

        /// <summary>
        /// Turning the daily reminder on schedules one alarm and saves the time; turning it off
        /// cancels that alarm.
        /// </summary>
        [Fact]
        public async Task DailyReminderIsScheduledCancelledAndSavedOnTheUserRow()
        {
            var user = await _app.SignInNewUser();
            // A baseline count, so the checks below compare against it rather than against zero.
            var alarms = Phone.PendingAlarms;
            var edit = await Open<EditNotificationsPage, EditNotificationsViewModel>((await ProfileTab()).ChangeNotificationCommand);
            await _app.OnMain(() =>
            {
                Assert.False(edit.IsDailyNotificationEnabled);
                edit.IsDailyNotificationEnabled = true;
                // Picks the 07:30 entry by its display name.
                edit.HourSelectedCommand.Execute(edit.Hours.First(h => h.Name == "07:30"));
            });
            await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
            // Saving with the reminder on schedules exactly one more alarm.
            Assert.Equal(alarms + 1, Phone.PendingAlarms);
            var row = await Send(HttpMethod.Get, "tables/User/" + user.Id);
            Assert.True((bool)row["IsDailyNotificationEnabled"]);
            // The row stores only the chosen time of day, 07:30 with a zero offset.
            Assert.Equal(new DateTimeOffset(1, 1, 1, 7, 30, 0, TimeSpan.Zero), (DateTimeOffset)row["DailyNotificationTime"]);

            edit = await Open<EditNotificationsPage, EditNotificationsViewModel>((await ProfileTab()).ChangeNotificationCommand);
            await _app.OnMain(() =>
            {
                // Reopening the page shows the saved hour preselected.
                Assert.Equal("07:30", edit.SelectedHour.Name);
                edit.IsDailyNotificationEnabled = false;
            });
            await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
            // Turning the reminder off cancels that alarm, which brings the count back to the
            // baseline.
            Assert.Equal(alarms, Phone.PendingAlarms);
            Assert.False((bool)(await Send(HttpMethod.Get, "tables/User/" + user.Id))["IsDailyNotificationEnabled"]);
        }

        /// <summary>
        /// A due reminder posts its notification on time, and tapping it logs an open event.
        /// </summary>
        [Fact]
        public async Task DueReminderPostsTheNotificationAndOpeningItIsLogged()
        {
            await _app.EnsureHome();
            var reminders = AppFixture.Resolve<INotificationManager>();
            // The current TZ value is saved so finally can restore it, null included.
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // On a phone three hours ahead of UTC, a reminder set (in UTC) for a few seconds from now is not due yet.
                SetZone("Etc/GMT-3");
                await _app.OnMain(() => reminders.SetDailyReminder(DateTimeOffset.UtcNow.AddSeconds(3)));
                // One second in, the notification must not have been posted yet.
                await Task.Delay(1000);
                Assert.False(await _app.OnMain(() => Phone.Notifications.ContainsKey(1012020)), "the reminder fired early");
                await _app.WaitUntil(() => Phone.Notifications.ContainsKey(1012020), "the reminder", 10);
                var shown = await _app.OnMain(() => Phone.Notifications[1012020]);
                // Checks the posted notification's channel, title and text.
                Assert.Equal(("location_notification", "Daily reading", "Today's passage is ready."), (shown.ChannelId, shown.Title, shown.Text));

                var log = await Capture(async () =>
                {
                    await _app.OnMain(() => Phone.TapNotification(1012020));
                    await _app.WaitUntil(() => !Phone.Notifications.ContainsKey(1012020), "the tap");
                    // An empty main-thread call waits for the work the tap queued before it, so
                    // its log line lands inside the capture.
                    await _app.OnMain(() => { });
                });
                Assert.Contains("Event: notification_local_open", log);
            }
            finally
            {
                // Restores the zone and cancels the reminder, even after a failure.
                SetZone(zone);
                await _app.OnMain(() => reminders.CancelDailyReminder());
            }
        }

        /// <summary>
        /// Enabling contact on its page is saved to the User row.
        /// </summary>
        [Fact]
        public async Task ContactPreferenceIsSavedOnTheUserRow()
        {
            var user = await _app.SignInNewUser();
            var edit = await Open<EditContactPreferencePage, EditContactPreferenceViewModel>((await ProfileTab()).ChangeContactCommand);
            await _app.OnMain(() =>
            {
                Assert.False(edit.IsContactEnabled);
                edit.IsContactEnabled = true;
            });
            await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
            Assert.True((bool)(await Send(HttpMethod.Get, "tables/User/" + user.Id))["IsContactEnabled"]);
        }

        /// <summary>
        /// Saving with no Bible shows an error. Picking a language selects its Bible, which is then
        /// saved locally, on the row and in the home tab.
        /// </summary>
        [Fact]
        public async Task BibleVersionNeedsASelectionThenIsSavedAndTheHomeTabReloads()
        {
            var user = await _app.SignInNewUser();
            var local = AppFixture.Resolve<ILocalPropertiesService>();
            try
            {
                var edit = await Open<EditBibleVersionPage, EditBibleVersionViewModel>((await ProfileTab()).ChangeBibleCommand);
                // Waits until the user's current Bible has been preselected.
                await _app.WaitUntil(() => edit.SelectedBible?.Code == "71c6eab17ae5b667-01", "the user's Bible preselected");

                // Saving with no Bible selected shows the generic error and leaves the page open.
                await _app.OnMain(() => edit.SelectedBible = null);
                await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
                await _app.OnMain(() =>
                {
                    Assert.True(edit.ThereIsAnError);
                    Assert.Equal("Something went wrong. Please try again.", edit.ErrorText);
                    Assert.IsType<EditBibleVersionPage>(AppFixture.ShownPage);
                });

                await _app.OnMain(() =>
                {
                    // Choosing the fra language selects that language's Bible on its own.
                    edit.BibleLanguageSelectedCommand.Execute(edit.BibleLanguages.First(l => l.Code == "fra"));
                    Assert.Equal("a2b4c6d8e0f13579-01", edit.SelectedBible.Code);
                });
                await RunUntilLoadingHidden(edit, edit.SaveChangesCommand);
                await _app.WaitUntil(() => AppFixture.ShownPage is not EditBibleVersionPage, "the page to close");
                // The choice is checked in three places: local properties, the User row and the
                // home tab, which reloads it.
                Assert.Equal("a2b4c6d8e0f13579-01", await _app.OnMain(() => local.GetBibleSelected()));
                Assert.Equal("a2b4c6d8e0f13579-01", (string)(await Send(HttpMethod.Get, "tables/User/" + user.Id))["BibleId"]);
                await _app.WaitUntil(() => HomeTabViewModel.Instance.Bible?.Id == "a2b4c6d8e0f13579-01", "the home tab reloaded");
            }
            finally
            {
                // Puts back the earlier Bible and reloads the home tab through its static
                // Instance.
                await _app.OnMain(() => local.SetBibleSelected("71c6eab17ae5b667-01"));
                await _app.OnMain(() => HomeTabViewModel.Instance.Init());
            }
        }

        /// <summary>
        /// Returns the view model of whatever page is current in the profile tab's navigation page.
        /// </summary>
        private async Task<ProfileTabViewModel> ProfileTab()
        {
            var home = await _app.EnsureHome();
            return await _app.OnMain(() => (ProfileTabViewModel)((NavigationPage)home.Children[3]).CurrentPage.BindingContext);
        }

        /// <summary>
        /// Runs the command, waits for a page of type TPage, and returns that page's binding
        /// context cast to TViewModel.
        /// </summary>
        private async Task<TViewModel> Open<TPage, TViewModel>(MvvmCross.Commands.IMvxCommand command) where TPage : Page
        {
            await _app.OnMain(() => command.Execute());
            var page = await _app.WaitForPage<TPage>();
            return await _app.OnMain(() => (TViewModel)((BindableObject)page).BindingContext);
        }

        /// <summary>Runs a view model's command and waits until it hides its loading popup, as its page would.</summary>
        private async Task RunUntilLoadingHidden(object viewModel, System.Windows.Input.ICommand command)
        {
            // RunContinuationsAsynchronously keeps the test's continuation from running inline
            // inside the messenger callback.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var messenger = AppFixture.Resolve<IMvxMessenger>();
            // Only a hide message sent by this view model completes the wait; show messages and
            // other senders are ignored.
            var token = messenger.Subscribe<LoadingPopupMessage>(m =>
            {
                if (m.Sender == viewModel && !m.ShowIt)
                {
                    done.TrySetResult(true);
                }
            });
            await _app.OnMain(() => command.Execute(null));
            // WhenAny returns the delay task if no hide message arrives within 30 seconds, and the
            // assertion then fails.
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(30000)));
            // The messenger holds subscriptions weakly by default, so the token is kept alive
            // until here or the callback could be dropped.
            GC.KeepAlive(token);
        }

        private static void SetZone(string zone)
        {
            // Clearing the cached data makes TimeZoneInfo.Local read TZ again.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }

        private static async Task<int> ActivityRowsOnServer(string userId)
        {
            // Reads the whole table and counts only this user's rows.
            var rows = (JArray)await Send(HttpMethod.Get, "tables/UserActivity");
            return rows.Count(r => (string)r["UserId"] == userId);
        }

        private async Task OpenAndClose<TPage>(MvvmCross.Commands.IMvxCommand command) where TPage : Page
        {
            // Every edit page's view model is treated as BaseViewModel to reach its CloseCommand.
            var viewModel = await Open<TPage, BaseViewModel>(command);
            await _app.OnMain(() => viewModel.CloseCommand.Execute());
            await _app.WaitUntil(() => AppFixture.ShownPage is not TPage, "closing " + typeof(TPage).Name);
        }

        /// <summary>What the app writes to the console (and the phone's log) while the action runs.</summary>
        private static async Task<string> Capture(Func<Task> action)
        {
            var (outWas, errWas) = (Console.Out, Console.Error);
            var text = new StringWriter();
            // Both streams go to one synchronized writer, so writes from several threads are
            // serialized.
            var log = TextWriter.Synchronized(text);
            Console.SetOut(log);
            Console.SetError(log);
            try
            {
                await action();
            }
            finally
            {
                // The original writers are restored even when the action throws.
                Console.SetOut(outWas);
                Console.SetError(errWas);
            }
            return text.ToString();
        }

        private static async Task<JToken> Send(HttpMethod method, string path, JObject body = null)
        {
            // Builds an absolute URL under the service URL with any method, adding a JSON body
            // only when one is given.
            var request = new HttpRequestMessage(method, Selsavia.Core.Constants.AppServiceUrl + "/" + path);
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            if (body != null)
            {
                request.Content = new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/json");
            }
            var response = await _http.SendAsync(request);
            // A non-success status throws before any parsing.
            response.EnsureSuccessStatusCode();
            // Dates are parsed as DateTimeOffset so the offset of DailyNotificationTime survives
            // into the comparison.
            return JsonConvert.DeserializeObject<JToken>(await response.Content.ReadAsStringAsync(),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTimeOffset });
        }
    }
}
