/*
 * Runs the record flow end to end in the running app: the home tab's record command, the record
 * page's verse, countdown and recording, then the review page, where a test discards, posts or
 * leaves the recording unsent. Each test drives view models and Xamarin.Forms pages through the
 * shared AppFixture, doing UI work inside OnMain and polling with WaitUntil. Most tests run inside
 * OnPlanDay, which moves the app onto a reading-plan day through MainActivity's UI-test hook and
 * clears the hook's flags afterwards, so that a verse exists for today. RecordToReview and
 * RecordOn are the common path to a ReviewViewModel. The posting tests then read the blob and the
 * VideoDetail row over HTTP to check what reached the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidStandIn;
using Newtonsoft.Json.Linq;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Repositories;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Core.ViewModels.Popup;
using Selsavia.Droid;
using Selsavia.Views.Pages;
using Selsavia.Views.Pages.Tabs;
using Selsavia.Views.Popups;
using Xamarin.Forms;
using Xunit;

namespace Selsavia.Tests
{
    /// <summary>
    /// Puts these tests in the "App" xUnit collection, so they do not run in parallel with other
    /// test classes in that collection; all of them drive the same app through the fixture.
    /// </summary>
    [Collection("App")]
    public class RecordTests
    {
        /// <summary>
        /// One static client for every test, used only to read the uploaded blob and the
        /// VideoDetail row straight from the servers, outside the app.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();
        /// <summary>
        /// The fixture supplies main-thread dispatch (OnMain), polling waits, page lookup and new
        /// signed-in users.
        /// </summary>
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit passes in the collection's fixture.
        /// </summary>
        public RecordTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task AGuestIsAskedToRegisterAndAfterSignInRecordsTodaysVerseIntoReview()
        {
            // The plan day gives the record page a verse for today, so the recording gets a
            // VerseId and a Bible version.
            await OnPlanDay(async () =>
            {
                // SignInNewUser creates an account and signs it in, so the username is known for
                // the login below; the logout then makes the current user a guest.
                var user = await _app.SignInNewUser();
                await _app.OnMain(() => AppFixture.Resolve<ICloudService>().Logout());
                // As a guest, starting a recording is expected to open a "Sign up to continue"
                // popup on the home tab instead of the record page.
                await _app.OnMain(() => HomeTabViewModel.Instance.StartRecordCommand.Execute());
                // The negative button of that popup is the one that leads to the login page
                // awaited next.
                await TapHomePopup("Sign up to continue", popup => popup.NegativeText);
                var loginPage = await _app.WaitForPage<LoginPage>();
                // BindingContext belongs to a UI object, so it is read on the main thread like
                // every other view-model access here.
                var login = await _app.OnMain(() => (LoginViewModel)((BindableObject)loginPage).BindingContext);
                await _app.OnMain(() =>
                {
                    login.Username = user.Username;
                    login.Password = "Secret-123";
                });
                // SignIn reports success as a bool; after a successful sign-in the app continues
                // to the record page that the guest first asked for.
                Assert.True(await _app.OnMain(() => login.SignIn()));

                // RecordOn waits for today's verse, records and stops, then returns the review
                // page's view model.
                var review = await RecordOn(await _app.WaitForPage<RecordPage>());
                var video = await _app.OnMain(() => review.RecordedVideo);
                // The recording belongs to the user who just signed in, not to the guest session.
                Assert.Equal(user.Id, video.UserId);
                // The version id is the same one OnPlanDay passes to EnableUiTestMode, so the
                // record page used the Bible set by the UI-test hook.
                Assert.Equal("71c6eab17ae5b667-01", video.BibleVersionId);
                // The VerseId must equal the passage BibleRepo gives for the current plan day,
                // read here through the same repository.
                Assert.Equal(await _app.OnMain(() => AppFixture.Resolve<IBibleRepo>().GetTodaysPassageReference()), video.VerseId);
                // Reading the file proves the recording was written to FullPath before the review
                // page opened.
                Assert.StartsWith("placeholder video", File.ReadAllText(video.FullPath));
                await _app.OnMain(() =>
                {
                    // Single fails the test if the review page shows no player or more than one.
                    var player = AppFixture.ShownPage.Descendants().OfType<Selsavia.Video.ReviewVideoPlayer>().Single();
                    // The player keeps a 4:3 height to width ratio: a main page 360 wide needs a
                    // HeightRequest of 480. The match is checked to 3 decimal places.
                    Assert.Equal(Application.Current.MainPage.Width * 4 / 3, player.HeightRequest, 3);
                    // Discarding must return to the home tab and delete the recording, which the
                    // two steps below check.
                    review.DiscardCommand.Execute();
                });
                await _app.WaitUntil(() => AppFixture.ShownPage is HomeTabPage, "home after discard");
                Assert.False(File.Exists(video.FullPath));
            });
        }

        [Fact]
        public async Task OutsideThePlanTheVerseIsAnErrorAndPressingAgainCancelsBeforeRecording()
        {
            // There is no OnPlanDay here, so the app's real date is used and the record page is
            // expected to find no verse for it.
            await _app.SignInNewUser();
            // The home tab has to be showing before its StartRecordCommand is run.
            await ShowHomeTab();
            await _app.OnMain(() => HomeTabViewModel.Instance.StartRecordCommand.Execute());
            var page = await _app.WaitForPage<RecordPage>();
            var record = await _app.OnMain(() => (RecordViewModel)((BindableObject)page).BindingContext);
            // With no verse, the page is expected to set IsError and leave Verses as an empty
            // string.
            await _app.WaitUntil(() => record.IsError, "the verse error");
            Assert.Equal("", record.Verses);

            // Two record presses in a row: the second cancels before the countdown starts. After
            // 1.5 seconds, recording has still not begun.
            await _app.OnMain(() => record.RecordCommand.Execute());
            await _app.OnMain(() => record.RecordCommand.Execute());
            await Task.Delay(1500);
            Assert.Equal(RecordingStatus.Idle, record.RecordingStatus);

            // Here the test waits for the countdown to appear and then presses again, which is
            // expected to cancel it. The 4-second delay outlasts a countdown that starts at 3, so
            // any recording would have begun by then.
            await _app.OnMain(() => record.RecordCommand.Execute());
            await _app.WaitUntil(() => record.CountdownToRecordIsVisible, "the countdown");
            await _app.OnMain(() => record.RecordCommand.Execute());
            await Task.Delay(4000);
            Assert.Equal(RecordingStatus.Idle, record.RecordingStatus);
            await _app.OnMain(() =>
            {
                // A cancelled countdown keeps the record page on screen; BackCommand then returns
                // to home.
                Assert.Same(page, AppFixture.ShownPage);
                record.BackCommand.Execute();
            });
            await _app.WaitUntil(() => AppFixture.ShownPage is HomeTabPage, "home");

            // A selected Bible that the library no longer lists still records into review, without Bible ids.
            var local = AppFixture.Resolve<ILocalPropertiesService>();
            // The current choice is saved so that the finally block can restore it even if an
            // assertion fails.
            var selected = await _app.OnMain(() => local.GetBibleSelected());
            try
            {
                // A Bible id that the library does not list still leaves the record page in its
                // verse error.
                await _app.OnMain(() => local.SetBibleSelected("no-longer-listed-01"));
                await _app.OnMain(() => HomeTabViewModel.Instance.StartRecordCommand.Execute());
                page = await _app.WaitForPage<RecordPage>();
                record = await _app.OnMain(() => (RecordViewModel)((BindableObject)page).BindingContext);
                await _app.WaitUntil(() => record.IsError, "the verse error");
                // Even in the error state the record button starts a countdown, and recording then
                // begins.
                await _app.OnMain(() => record.RecordCommand.Execute());
                await _app.WaitUntil(() => record.RecordingStatus == RecordingStatus.Recording, "recording");
                // Pressing record while recording stops it and opens review.
                await _app.OnMain(() => record.RecordCommand.Execute());
                var reviewPage = await _app.WaitForPage<ReviewPage>();
                var review = await _app.OnMain(() => (ReviewViewModel)((BindableObject)reviewPage).BindingContext);
                await _app.OnMain(() =>
                {
                    // With an unlisted Bible, the recording carries no BibleVersionId.
                    Assert.Null(review.RecordedVideo.BibleVersionId);
                    review.DiscardCommand.Execute();
                });
                await _app.WaitUntil(() => AppFixture.ShownPage is HomeTabPage, "home after discard");
            }
            finally
            {
                // Restoring the saved Bible keeps the later tests on the library's list.
                await _app.OnMain(() => local.SetBibleSelected(selected));
            }
        }

        [Fact]
        public async Task PostUploadsTheRecordingToIncomingAndTheLogicAppMakesItsVideoDetail()
        {
            // Posting needs a verse, so the test runs on a plan day like the recording tests.
            await OnPlanDay(async () =>
            {
                var user = await _app.SignInNewUser();
                var review = await RecordToReview();
                var video = await _app.OnMain(() => review.RecordedVideo);
                var sharing = AppFixture.Resolve<ILocalPropertiesService>();
                // The user's location-sharing preference is saved and restored at the end of the
                // test.
                var shared = await _app.OnMain(() => sharing.GetLocationSharingPreference());
                // Setting CanShareLocation on the review is expected to write the preference
                // through at once; the next line reads it back from local properties.
                await _app.OnMain(() => review.CanShareLocation = false);
                Assert.False(await _app.OnMain(() => sharing.GetLocationSharingPreference()));
                // The post is awaited to completion; the app then returns to the home tab's video
                // wall, which WaitForWallTab waits for.
                await _app.OnMain(() => review.PostVideoCommand.ExecuteAsync());
                await WaitForWallTab();

                // The upload is read from the local storage emulator's incoming container under
                // the recording's Filename.
                var blob = await _http.GetAsync("http://127.0.0.1:10000/devstoreaccount1/incoming/" + video.Filename);
                Assert.True(blob.IsSuccessStatusCode, "blob " + blob.StatusCode);
                // The blob must carry the MP4 content type and the same content as the local file.
                Assert.Equal("video/mp4", blob.Content.Headers.ContentType.MediaType);
                Assert.StartsWith("placeholder video", await blob.Content.ReadAsStringAsync());
                // The VideoDetail row is fetched by the recording's Id from the app service's
                // table endpoint; it exists only once the upload's metadata has been processed on
                // the server.
                var row = JObject.Parse(await _http.GetStringAsync(Selsavia.Core.Constants.AppServiceUrl + "/tables/VideoDetail/" + video.Id));
                Assert.Equal(user.Id, (string)row["UserId"]);
                Assert.Equal(video.VerseId, (string)row["VerseId"]);
                // Location sharing was switched off above, so the row is expected to record the
                // country as "Unknown".
                Assert.Equal("Unknown", (string)row["Location_Country"]);
                // After a successful post, the recording no longer appears among the un-uploaded
                // videos.
                await _app.OnMain(() => Assert.DoesNotContain(AppFixture.Resolve<IRecordedVideoRepo>().GetUnUploadedVideos(), v => v.Id == video.Id));
                // Posting also opens a share popup on the wall, which BackToHomeTab closes before
                // returning to the reading tab.
                await BackToHomeTab();
                // The saved preference is put back so that later tests see the value they started
                // with.
                await _app.OnMain(() => sharing.SetLocationSharingPreference(shared));
            });
        }

        [Fact]
        public async Task AFailedUploadShowsTheDismissPopupAndDiscardDeletesTheFiles()
        {
            await OnPlanDay(async () =>
            {
                await _app.SignInNewUser();
                var review = await RecordToReview();
                var video = await _app.OnMain(() => review.RecordedVideo);
                var page = await _app.OnMain(() => AppFixture.ShownPage);
                // With the recorded file deleted, the upload cannot read it, which forces the
                // failure path.
                File.Delete(video.FullPath);
                await _app.OnMain(() => review.PostVideoCommand.ExecuteAsync());
                // The failure shows a DismissPopup on the review page itself; the app stays on
                // that page.
                await _app.WaitUntil(() => page.Descendants().OfType<DismissPopup>().Any(), "the upload-failed popup");
                await _app.OnMain(() =>
                {
                    // Last picks the newest DismissPopup in case several are present. After the
                    // failure the post can be tried again and the uploading flag is cleared.
                    Assert.Equal("Upload failed", ((DismissPopupViewModel)page.Descendants().OfType<DismissPopup>().Last().BindingContext).Title);
                    Assert.True(review.PostVideoCommand.CanExecute(null));
                    Assert.False(review.VideoIsUploading);
                    Assert.Same(page, AppFixture.ShownPage);
                });
                // Dismiss tapped twice quickly closes the popup once.
                await _app.OnMain(() =>
                {
                    // Both calls run in one main-thread pass, as two quick taps would. The wait
                    // below passes only when no DismissPopup is left.
                    var popup = page.Descendants().OfType<DismissPopup>().Last();
                    popup.Dismiss(popup, EventArgs.Empty);
                    popup.Dismiss(popup, EventArgs.Empty);
                });
                await _app.WaitUntil(() => !page.Descendants().OfType<DismissPopup>().Any(), "the popup closed");

                // Discarding after a failed post still deletes the recording's side files: its
                // thumbnail and the Id.txt file in FolderPath.
                await _app.OnMain(() => review.DiscardCommand.Execute());
                await _app.WaitUntil(() => AppFixture.ShownPage is HomeTabPage, "home after discard");
                Assert.False(File.Exists(video.ThumbnailFullPath));
                Assert.False(File.Exists(Path.Combine(video.FolderPath, video.Id + ".txt")));
            });
        }

        [Fact]
        public async Task AnUnsentRecordingIsOfferedOnHomeToSeeAgainOrDiscard()
        {
            await OnPlanDay(async () =>
            {
                await _app.SignInNewUser();
                // The recording is made but not posted, to leave an un-uploaded video behind.
                var review = await RecordToReview();
                var video = await _app.OnMain(() => review.RecordedVideo);
                // Back from review returns to the record page, and back again returns to home,
                // which then offers the unsent video.
                await _app.OnMain(() => Application.Current.MainPage.SendBackButtonPressed());
                await _app.WaitForPage<RecordPage>();
                await _app.OnMain(() => Application.Current.MainPage.SendBackButtonPressed());

                // The positive button of "Video not posted" reopens review for that same
                // recording, checked by Id below.
                await TapHomePopup("Video not posted", popup => popup.PositiveText);
                var again = await _app.WaitForPage<ReviewPage>();
                await _app.OnMain(() => Assert.Equal(video.Id, ((ReviewViewModel)((BindableObject)again).BindingContext).RecordedVideo.Id));
                // A review opened from home goes straight back to home on back, where the popup is
                // offered again.
                await _app.OnMain(() => Application.Current.MainPage.SendBackButtonPressed());

                // The negative button discards the recording: the repository lists no un-uploaded
                // video and the file is gone.
                await TapHomePopup("Video not posted", popup => popup.NegativeText);
                await _app.OnMain(() => Assert.Empty(AppFixture.Resolve<IRecordedVideoRepo>().GetUnUploadedVideos()));
                Assert.False(File.Exists(video.FullPath));
            });
        }

        [Fact]
        public async Task AfterPostingTheWallShowsTheLocalTileAndSharePopupThenSwapsInTheProcessedVideo()
        {
            await OnPlanDay(async () =>
            {
                await _app.SignInNewUser();
                var review = await RecordToReview();
                var video = await _app.OnMain(() => review.RecordedVideo);
                await _app.OnMain(() => review.PostVideoCommand.ExecuteAsync());
                // WaitForWallTab returns the wall page, whose share popup is checked below.
                var wall = await WaitForWallTab();
                // Right after posting, the wall shows a tile built from the local recording, found
                // by the recording's Id.
                var tile = await WallTile(video.Id);
                await _app.OnMain(() =>
                {
                    // The local tile plays from the recorded file, and HslUri stays null until the
                    // server has processed the video.
                    Assert.Equal(video.FullPath, tile.Model.LocalFileUri);
                    Assert.Null(tile.Model.HslUri);
                    // Posting opens exactly one share popup on the wall, and it is for the posted
                    // video.
                    var share = wall.Descendants().OfType<SharePopup>().Single();
                    Assert.Equal(video.Id, ((SharePopupViewModel)share.BindingContext).Video.Id);
                });
                // The tile is looked up again on each poll because processing replaces it. The
                // last argument allows 60 for this wait, longer than the other waits here.
                await _app.WaitUntil(() => WallTileNow(video.Id)?.Model.HslUri != null, "the processed video on the wall", 60);
                // The processed tile's HslUri points at the blob uploaded to the incoming
                // container.
                await _app.OnMain(() => Assert.Contains("/incoming/" + video.Filename, WallTileNow(video.Id).Model.HslUri));
                await BackToHomeTab();
            });
        }

        /// <summary>
        /// Looks only in the wall's first group and returns null when the tile is absent, so
        /// callers can poll it inside WaitUntil.
        /// </summary>
        private static VideoPreview WallTileNow(string id) => VideoWallTabViewModel.Instance.PreviewsGroupsVM.PreviewsGroups[0].FirstOrDefault(p => p.Id == id);

        private async Task<VideoPreview> WallTile(string id)
        {
            // The wait runs before the read so that the tile returned is already present and not
            // null.
            await _app.WaitUntil(() => WallTileNow(id) != null, "the local tile on the wall");
            return await _app.OnMain(() => WallTileNow(id));
        }

        /// <summary>Waits for the home tab's popup with this title and taps the button with the chosen text.</summary>
        private async Task TapHomePopup(string title, Func<BooleanChoosePopupViewModel, string> button)
        {
            // The title doubles as the description of what the wait was for. Both conditions are
            // needed because the popup is looked for only on the home tab.
            await _app.WaitUntil(() => AppFixture.ShownPage is HomeTabPage home && home.Descendants().OfType<BooleanChoosePopup>().Any(), title);
            await _app.OnMain(() =>
            {
                // Single fails if the home tab shows more than one BooleanChoosePopup. The title
                // check below then confirms it is the expected one.
                var popup = AppFixture.ShownPage.Descendants().OfType<BooleanChoosePopup>().Single();
                var choice = (BooleanChoosePopupViewModel)popup.BindingContext;
                // The selector picks the button by its text (PositiveText or NegativeText), and
                // Single fails unless exactly one button has that text.
                Assert.Equal(title, choice.Title);
                ((IButtonController)popup.Descendants().OfType<Button>().Single(b => b.Text == button(choice))).SendClicked();
            });
        }

        /// <summary>Waits until review and record are closed and home shows its video wall tab.</summary>
        private async Task<VideoWallTabPage> WaitForWallTab()
        {
            // EnsureHome returns the tabbed home page once it is shown.
            var home = await _app.EnsureHome();
            // Both conditions must hold: home is on top of the main navigation stack, so record
            // and review are closed, and the selected tab's navigation root is the video wall
            // page.
            await _app.WaitUntil(() => Application.Current.MainPage.Navigation.NavigationStack.Last() == home
                && ((NavigationPage)home.CurrentPage).Navigation.NavigationStack[0] == home.VideoWallTabPage, "the video wall tab");
            return home.VideoWallTabPage;
        }

        /// <summary>Closes the share popup the wall opened after posting, then goes back to the home tab.</summary>
        private async Task BackToHomeTab()
        {
            var wall = await WaitForWallTab();
            // The wall's share popup is closed first; otherwise it would still be open when the
            // reading tab is shown.
            await _app.CloseSharePopup(wall);
            await ShowHomeTab();
        }

        private async Task ShowHomeTab()
        {
            // The home page switches tabs when it gets this message; the reading tab is the one
            // shown as HomeTabPage.
            await _app.OnMain(() => AppFixture.Resolve<IMvxMessenger>().Publish(new GoToHomePageTabMessage(this, HomePageTabs.ReadingTab)));
            await _app.WaitUntil(() => AppFixture.ShownPage is HomeTabPage, "the home tab");
        }

        /// <summary>Runs the test on a day of the reading plan (the app's UI-test date hook), then goes back to today.</summary>
        private async Task OnPlanDay(Func<Task> test)
        {
            // The reading tab must be showing before the date hook is applied, since
            // RefreshHomeTab in the finally block reloads that tab.
            await _app.EnsureHome();
            await ShowHomeTab();
            // The most recently created MainActivity is the one that owns the app's current UI.
            var main = Phone.Activities.OfType<MainActivity>().Last();
            // The hook takes the plan day as a tick count in a string, followed by the Bible
            // version id that the recordings are expected to carry.
            await _app.OnMain(() => main.EnableUiTestMode(new DateTime(2020, 1, 3).Ticks.ToString(), "71c6eab17ae5b667-01"));
            try
            {
                // The test body runs inside try, so the hook's flags are cleared even when an
                // assertion fails.
                await test();
            }
            finally
            {
                await _app.OnMain(() =>
                {
                    ((BibleRepo)AppFixture.Resolve<IBibleRepo>()).IsInUiTest = false;
                    HomeTabViewModel.Instance.IsInUiTest = false;
                    // With the flags cleared, refreshing home brings back the real date for the
                    // tests that follow.
                    main.RefreshHomeTab();
                });
            }
        }

        /// <summary>From home: the record button, then RecordOn the record page it opens.</summary>
        private async Task<ReviewViewModel> RecordToReview()
        {
            // The home tab's record command opens the record page, which RecordOn then drives.
            await _app.OnMain(() => HomeTabViewModel.Instance.StartRecordCommand.Execute());
            return await RecordOn(await _app.WaitForPage<RecordPage>());
        }

        /// <summary>Today's verse, record, the countdown, recording, stop; returns the review it opens.</summary>
        private async Task<ReviewViewModel> RecordOn(RecordPage page)
        {
            var record = await _app.OnMain(() => (RecordViewModel)((BindableObject)page).BindingContext);
            // Recording waits until the verse has loaded, which on a plan day makes Verses
            // non-empty.
            await _app.WaitUntil(() => record.Verses != "", "today's verse");
            await _app.OnMain(() => record.RecordCommand.Execute());
            // The countdown must be seen at 3, its first value, before recording begins; the two
            // waits together check that the countdown runs first.
            await _app.WaitUntil(() => record.CountdownToRecordIsVisible && record.CountdownToRecord == 3, "the countdown");
            await _app.WaitUntil(() => record.RecordingStatus == RecordingStatus.Recording, "recording");
            // A second press while recording stops it and opens the review page.
            await _app.OnMain(() => record.RecordCommand.Execute());
            var review = await _app.WaitForPage<ReviewPage>();
            return await _app.OnMain(() => (ReviewViewModel)((BindableObject)review).BindingContext);
        }
    }
}
