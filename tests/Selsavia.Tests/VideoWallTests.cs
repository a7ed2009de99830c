/*
 * Drives the video wall tab and the feed it opens, comparing what the wall view model shows with
 * the server's rows. PostVideo uploads a blob and posts metadata so that the server creates each
 * VideoDetail row. Every such row carries Marker as its country, which lets Cleanup, and Restore
 * with it, delete the rows in each test's finally block. Tests set today with the fixture's
 * SetToday, often sign in a new user, then act on the view models and pages on the main thread and
 * compare the result with ServerIds. Before they check anything, the tests wait with Settle and
 * Reload, because the wall resets and pages in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.Media;
using AndroidStandIn;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.Repositories;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Core.ViewModels.Pages.Tabs.VideoWall;
using Selsavia.Core.ViewModels.Popup;
using Selsavia.Droid;
using Selsavia.Views.Cells;
using Selsavia.Views.Pages.Tabs;
using Selsavia.Views.Pages.Tabs.Profile;
using Selsavia.Views.Pages.Tabs.VideoWall;
using Selsavia.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Selsavia.Tests
{
    /// <summary>
    /// The video wall tab. Videos are made as the app's upload makes them: a file in Azurite's incoming
    /// container, then the Logic App stand-in turns the metadata into a VideoDetail row. "Today" is set through
    /// MainActivity's UI-test date hook; the rows a test made are deleted afterwards.
    /// </summary>
    [Collection("App")]
    public class VideoWallTests
    {
        /// <summary>
        /// Written as the Location_Country of every posted video, so the rows these tests created
        /// can be found without tracking their ids.
        /// </summary>
        private const string Marker = "VideoWallTests";
        /// <summary>
        /// Videos are posted under these two VerseIds: Today for the passage of TodayDate and
        /// Yesterday for the day before.
        /// </summary>
        private const string Today = "1CO.13.4-1CO.13.7";
        private const string Yesterday = "ROM.8.38-ROM.8.39";
        /// <summary>
        /// The plan day that SetToday makes "today" whenever a test needs Today's passage.
        /// </summary>
        private static readonly DateTime TodayDate = new DateTime(2020, 1, 10);
        /// <summary>
        /// The trailing slash on the base address is needed: relative paths such as
        /// "tables/VideoDetail" are then appended to the service path instead of replacing its last
        /// segment. The proxy is turned off for these calls.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseProxy = false }) { BaseAddress = new Uri(Selsavia.Core.Constants.AppServiceUrl + "/") };
        /// <summary>
        /// Every uploaded blob holds these 4000 bytes, so a shared or downloaded file can be
        /// compared byte for byte.
        /// </summary>
        private static readonly byte[] Clip = Encoding.ASCII.GetBytes(new string('v', 4000));
        private readonly AppFixture _app;

        public VideoWallTests(AppFixture app)
        {
            // xUnit passes in the collection's fixture.
            _app = app;
        }

        [Fact]
        public async Task GuestSeesThePrereleaseListThenTodaysWallCappedAtTwentyFour()
        {
            // The wall's view model is taken before signing out, since the guest test reuses it
            // after every reload.
            var wall = await ShowWall();
            await _app.SignOut();
            try
            {
                // No passage today (the real date is past the plan): the prerelease list, and no yesterday group.
                var prerelease = await PostVideo("prerelease");
                // With today unset, the real date falls outside the plan, so the wall is expected
                // to show the prerelease list and no yesterday group.
                await _app.SetToday(null);
                await Reload(wall, () => Ids(wall, 0).Contains(prerelease), "the prerelease list");
                // The wall's first group matches the server's prerelease rows in newest-first
                // order.
                Assert.Equal(await ServerIds("prerelease"), await OnMain(() => Ids(wall, 0)));
                await Task.Delay(1500);
                // After a 1.5-second pause there is still only one group, so no yesterday group
                // was appended late.
                Assert.Equal(1, await OnMain(() => wall.PreviewsGroupsVM.PreviewsGroups.Count));

                // Today's passage: the guest list, newest first; with 24 tiles the guest is capped.
                await PostVideo(Yesterday);
                // Posting 24 videos for Today fills the guest cap, and the one posted under
                // Yesterday would only show as a second group.
                for (var i = 0; i < 24; i++)
                {
                    await PostVideo(Today);
                }
                await _app.SetToday(TodayDate);
                // The guest list is fetched straight from the service's GuestVideoDetail endpoint
                // (a POST with the verse as a query parameter) to know what the wall should show.
                var guestList = JArray.Parse(await (await Http.PostAsync("api/GuestVideoDetail?verseReference=" + Today, null)).Content.ReadAsStringAsync())
                    .Select(v => (string)v["id"]).ToList();
                Assert.Equal(await ServerIds(Today), guestList);
                // The guest wall must equal that list exactly, and IsGuestUserLimited must then be
                // set.
                await Reload(wall, () => Ids(wall, 0).SequenceEqual(guestList), "the guest wall");
                Assert.True(await OnMain(() => wall.IsGuestUserLimited));

                // Capped: neither newer videos on refresh nor older ones at the end of the wall load.
                var newer = await PostVideo(Today);
                // Neither a refresh nor paging at the end may bring in the newer video or a
                // yesterday group while the guest is capped. The 2.5-second pause gives any load
                // time to finish.
                await OnMain(() => wall.PullToRefreshCommand.Execute());
                await ScrollToEnd(wall);
                await Task.Delay(2500);
                Assert.DoesNotContain(newer, await OnMain(() => Ids(wall, 0)));
                Assert.Equal(1, await OnMain(() => wall.PreviewsGroupsVM.PreviewsGroups.Count));

                // Tapping a tile asks the guest to register instead of opening the feed.
                var page = await WallPage();
                // Selecting an item in the collection view is the tap; for a guest it shows the
                // registration popup instead of pushing the feed page.
                await OnMain(() => Wall(page).SelectedItem = wall.PreviewsGroupsVM.GetVideoPreviewByWallIndex(0));
                await _app.WaitUntil(() => page.Descendants().OfType<BooleanChoosePopup>().Any(), "the registration popup");
                await OnMain(() =>
                {
                    Assert.IsType<VideoWallTabPage>(AppFixture.ShownPage);
                    var popup = page.Descendants().OfType<BooleanChoosePopup>().Single();
                    // The popup is closed and the selection cleared, so a later selection of the
                    // same tile counts as a new tap.
                    popup.Close(popup, EventArgs.Empty);
                    Wall(page).SelectedItem = null;
                });
            }
            finally
            {
                // Clears today and deletes every row this test made, even after a failure.
                await Restore();
            }
        }

        [Fact]
        public async Task SignedInWallPagesOlderVideosThenYesterdayAndAddsNewerOnRefresh()
        {
            // Posts 2 videos for Yesterday and 30 for Today before signing in, so that today's
            // group needs more than one page.
            await PostVideo(Yesterday);
            await PostVideo(Yesterday);
            for (var i = 0; i < 30; i++)
            {
                await PostVideo(Today);
            }
            try
            {
                // Signing in reloads the wall with the newest videos of today's passage.
                var wall = await SignInAndShowWall();
                // ServerIds gives the expected order for the whole passage: newest first.
                var all = await ServerIds(Today);
                var firstPage = await OnMain(() => Ids(wall, 0));
                // The wall's first page is the newest part of that order.
                Assert.Equal(all.Take(firstPage.Count), firstPage);
                // The first load is one page of 24 or two pages of 48, or every video if the
                // passage has fewer; with 30 videos that is 24 or 30.
                Assert.Contains(firstPage.Count, new[] { 24, 48, all.Count });

                // The end of the wall loads older pages until a short one ends today's group, then yesterday's group.
                for (var i = 0; i < 5 && await OnMain(() => wall.PreviewsGroupsVM.PreviewsGroups[0].CanLoadMore); i++)
                {
                    // Each pass remembers the count, scrolls to the end and waits for more tiles
                    // or for CanLoadMore to go false. The loop runs at most 5 times.
                    var count = await OnMain(() => wall.PreviewsGroupsVM.PreviewsCount());
                    await ScrollToEnd(wall);
                    await _app.WaitUntil(() => wall.PreviewsGroupsVM.PreviewsCount() > count || !wall.PreviewsGroupsVM.PreviewsGroups[0].CanLoadMore, "an older page");
                }
                // Once paging stops, today's group holds every one of the passage's rows in server
                // order.
                Assert.Equal(all, await OnMain(() => Ids(wall, 0)));
                // If the yesterday group did not come with the last page, one more scroll to the
                // end loads it.
                if (await OnMain(() => wall.PreviewsGroupsVM.PreviewsGroups.Count) == 1)
                {
                    await ScrollToEnd(wall);
                }
                // IsLoadingMore is checked too, so the groups are read only after loading has
                // stopped.
                await _app.WaitUntil(() => wall.PreviewsGroupsVM.PreviewsGroups.Count == 2 && !wall.IsLoadingMore, "yesterday's group");
                await OnMain(() =>
                {
                    // Yesterday's 2 videos fit in one page, so that group cannot load more.
                    Assert.Equal("Yesterday", wall.PreviewsGroupsVM.PreviewsGroups[1].Name);
                    Assert.False(wall.PreviewsGroupsVM.PreviewsGroups[1].CanLoadMore);
                });
                Assert.Equal(await ServerIds(Yesterday), await OnMain(() => Ids(wall, 1)));

                // Refresh puts the newer videos on top, newest first.
                var newer = new[] { await PostVideo(Today), await PostVideo(Today) };
                // If A is posted and then B, the refreshed group is expected as B, A, followed by
                // the earlier list.
                await OnMain(() => wall.PullToRefreshCommand.Execute());
                await _app.WaitUntil(() => Ids(wall, 0).Count == all.Count + 2, "the newer videos");
                Assert.Equal(newer.Reverse().Concat(all), await OnMain(() => Ids(wall, 0)));
            }
            finally
            {
                await Restore();
            }
        }

        [Fact]
        public async Task RefreshAfterPostingAddsTheNewerVideosAboveTheLocalRecording()
        {
            await PostVideo(Today);
            try
            {
                // At least one server video exists for Today, so SignInAndShowWall has a newest id
                // to wait for.
                var wall = await SignInAndShowWall();
                // The post's own tile, made from the local recording, has no CreatedAt and goes on top.
                var recording = new RecordedVideo("/videos/" + Guid.NewGuid() + ".mp4", 9, 16) { VerseId = Today, RecordedAt = DateTimeOffset.UtcNow };
                // Publishing VideoUploadedMessage is how a post reaches the wall; the tile it adds
                // is built from the local RecordedVideo and matched by its Id.
                await OnMain(() => AppFixture.Resolve<IMvxMessenger>().Publish(new VideoUploadedMessage(this, recording, true)));
                await _app.WaitUntil(() => Ids(wall, 0).FirstOrDefault() == recording.Id, "the local recording on top");
                // Posting also opened the share popup, which is closed as the user would.
                await _app.CloseSharePopup(await WallPage());
                // A video posted after the local tile must appear above it on refresh, though the
                // local tile has no CreatedAt.
                var newer = await PostVideo(Today);
                await OnMain(() => wall.PullToRefreshCommand.Execute());
                await _app.WaitUntil(() => Ids(wall, 0).FirstOrDefault() == newer, "the newer video on top");
            }
            finally
            {
                await Restore();
            }
        }

        [Fact]
        public async Task ADayWithoutVideosShowsOnePlaceholder()
        {
            // A plan day with no videos, whose day before has none either (or is not in the plan).
            var rows = await Rows("VideoDetail");
            // Ten consecutive plan days starting at a fixed date, among which a day with no videos
            // is looked for.
            var plan = Enumerable.Range(0, 10).Select(d => new DateTime(2020, 1, 1).AddDays(d)).ToList();
            await _app.SetToday(TodayDate);
            // Each day's passage comes from an offset in days from TodayDate: a day three days
            // earlier uses -3. SetToday must run first so the offsets count from TodayDate.
            var verses = await OnMain(() => plan.ToDictionary(d => d, d => AppFixture.Resolve<IBibleRepo>().GetTodaysPassageReference((d - TodayDate).TotalDays)));
            // Picks the first day whose passage has no rows and whose previous day's passage has
            // none either; the plan's first day needs only the first condition. First throws if no
            // day qualifies.
            var empty = plan.First(d => !rows.Any(r => (string)r["VerseId"] == verses[d]) && (d == plan[0] || !rows.Any(r => (string)r["VerseId"] == verses[d.AddDays(-1)])));
            var wall = await ShowWall();
            try
            {
                // Passing the empty day makes Reload set it as today. The wall should then hold
                // one group containing only the placeholder.
                await Reload(wall, () => wall.PreviewsGroupsVM.PreviewsGroups[0].Count == 1 && wall.PreviewsGroupsVM.PreviewsGroups[0][0].IsEmptyListPlaceholder, "the placeholder", empty);
                // After 1.5 seconds the single placeholder group must still stand, with no
                // yesterday group added later.
                await Task.Delay(1500);
                await OnMain(() =>
                {
                    Assert.Single(wall.PreviewsGroupsVM.PreviewsGroups);
                    Assert.True(wall.PreviewsGroupsVM.PreviewsGroups[0][0].IsEmptyListPlaceholder);
                });
            }
            finally
            {
                // Only the date is reset here: this test posted no rows.
                await _app.SetToday(null);
            }
        }

        [Fact]
        public async Task TilesLoopTheirAudioOnceTheGifShowsAndFollowTheSoundSwitchVolumeAndMemoryGuard()
        {
            // The video is posted before signing in, so it is on the wall that SignInAndShowWall
            // loads.
            var mine = await PostVideo(Today);
            // The system AudioManager controls the music stream volume that the wall's toast
            // reacts to.
            var audio = (AudioManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AudioService);
            var local = AppFixture.Resolve<ILocalPropertiesService>();
            try
            {
                var wall = await SignInAndShowWall();
                var page = await WallPage();
                var tile = await OnMain(() => wall.PreviewsGroupsVM.GetVideoPreviewById(mine));
                // A tile must be initialized, with an AudioUrl, before its audio can play.
                await _app.WaitUntil(() => tile.Initialized && tile.AudioUrl != null, "the tile's init");
                Assert.True(await OnMain(() => wall.ShowGifs));

                // The page showing with the volume at 0: tiles become visible and the volume toast shows.
                await OnMain(() => audio.SetStreamVolume(Android.Media.Stream.Music, 0, VolumeNotificationFlags.ShowUi));
                // Init does what the page does when it appears; with the volume at 0, the toast
                // should show in the view model and in the page's _volumeToast grid.
                await OnMain(() => page.Init());
                await _app.WaitUntil(() => wall.VolumeToastVisible && page.FindByName<Grid>("_volumeToast").IsVisible, "the volume toast");

                // The tile's GIF loads from Azurite (sound off), then its audio streams into the registered player and loops.
                await OnMain(() => wall.SwitchSoundCommand.Execute());
                // Building a cell bound to the tile is what starts loading its GIF; the switch
                // above turned the sound off first.
                await OnMain(() => new VideoPreviewCell { BindingContext = tile });
                await _app.WaitUntil(() => tile.GifLoaded, "the GIF");
                // An audio download that fails once is tried again at the next play.
                var blob = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("incoming").GetBlockBlobReference(mine + ".mp4");
                // Deleting the blob makes the next audio download fail. After the switch turns the
                // sound on and 2 seconds pass, the audio must not be in VideoPreview.Played.
                await blob.DeleteAsync();
                await OnMain(() => wall.SwitchSoundCommand.Execute());
                await Task.Delay(2000);
                Assert.DoesNotContain(tile.AudioUrl, VideoPreview.Played);
                // With the blob back, switching off and on again starts a new play, which must
                // retry the download and play the audio; the wait allows 15.
                await blob.UploadFromByteArrayAsync(Clip, 0, Clip.Length);
                await OnMain(() => wall.SwitchSoundCommand.Execute());
                await OnMain(() => wall.SwitchSoundCommand.Execute());
                await _app.WaitUntil(() => VideoPreview.Played.Contains(tile.AudioUrl), "the tile's audio", 15);

                // The sound switch pauses every tile, and turns them on again.
                await OnMain(() => wall.SwitchSoundCommand.Execute());
                // Turning the sound off clears SoundOn, shows the soundoff image and removes the
                // audio from Played.
                await OnMain(() =>
                {
                    Assert.False(tile.SoundOn);
                    Assert.Equal("soundoff.png", wall.SoundImage);
                    Assert.DoesNotContain(tile.AudioUrl, VideoPreview.Played);
                });
                await OnMain(() => wall.SwitchSoundCommand.Execute());
                await _app.WaitUntil(() => VideoPreview.Played.Contains(tile.AudioUrl), "the audio again", 15);

                // GIFs once disabled by the memory guard stay off at the next check.
                await OnMain(() => local.SetGifsDisabled(true));
                // SetGifsDisabled stores the memory guard's verdict; the wall is expected to turn
                // GIFs off at its next memory check and back on once the flag clears.
                await _app.WaitUntil(() => !wall.ShowGifs, "the memory check", 15);
                await OnMain(() => local.SetGifsDisabled(false));
                await _app.WaitUntil(() => wall.ShowGifs, "GIFs back on", 15);
            }
            finally
            {
                await OnMain(() =>
                {
                    // The volume is set to 8 and GIFs are enabled again, so later tests do not
                    // start muted or without GIFs.
                    audio.SetStreamVolume(Android.Media.Stream.Music, 8, VolumeNotificationFlags.ShowUi);
                    local.SetGifsDisabled(false);
                });
                await Restore();
            }
        }

        [Fact]
        public async Task TappingATileOpensTheFeedOnItAndOneVideoPlaysAtATime()
        {
            var ids = new List<string>();
            // The feed is opened on the middle of three videos, so there is a row after the
            // selected one.
            for (var i = 0; i < 3; i++)
            {
                ids.Add(await PostVideo(Today));
            }
            try
            {
                var wall = await SignInAndShowWall();
                var (feed, vm) = await OpenFeed(wall, ids[1]);
                await OnMain(() =>
                {
                    // The feed lists the same previews as the wall's first group, in the same
                    // order, with the tapped tile selected.
                    Assert.Equal(Ids(wall, 0), vm.Previews.Select(p => p.Id).ToList());
                    Assert.Equal(ids[1], vm.SelectedPreview.Id);
                });
                // The selected row's player (its renderer's VideoView) plays the stream; it alone was asked to.
                var selected = await OnMain(() => vm.SelectedPreview);
                // Only the selected row plays its stream; the play button must be hidden while it
                // plays.
                await _app.WaitUntil(() => selected.IsVideoPlaying && !selected.IsPlayButtonVisible, "the selected video playing");
                await OnMain(() =>
                {
                    // VideoUrl is the model's HslUri, and no other row is loading video.
                    Assert.Equal(selected.Model.HslUri, selected.VideoUrl);
                    Assert.Equal(new[] { selected }, vm.Previews.Where(p => p.IsLoadingVideo));
                });

                // The play button of the next row: it plays, and the one before stops.
                var next = await OnMain(() => vm.Previews[vm.Previews.IndexOf(selected) + 1]);
                // The next row is scrolled into view without animation before its play button is
                // pressed.
                await OnMain(() => feed.Descendants().OfType<ListView>().First().ScrollTo(next, ScrollToPosition.Start, false));
                // ForcePlay on the next row must stop the selected one, leaving a single row that
                // loads video.
                await OnMain(() => next.ForcePlayCommand.Execute());
                await _app.WaitUntil(() => next.IsVideoPlaying, "the next video playing");
                await OnMain(() =>
                {
                    Assert.False(selected.IsLoadingVideo);
                    Assert.Equal(new[] { next }, vm.Previews.Where(p => p.IsLoadingVideo));
                });
                // Closing the feed stops every row, and none stays loading or playing.
                await CloseFeed(feed);
                await OnMain(() => Assert.DoesNotContain(vm.Previews, p => p.IsLoadingVideo || p.IsVideoPlaying));

                // Back on the wall, the same tile opens its feed again.
                var (again, _) = await OpenFeed(wall, ids[1]);
                // The same tile opening its feed a second time shows that the wall's selection was
                // reset when the feed closed.
                await CloseFeed(again);
            }
            finally
            {
                await Restore();
            }
        }

        [Fact]
        public async Task LikesToggleThroughTheLikeSyncTableAndTheCountIncludesOthersLikes()
        {
            var video = await PostVideo(Today);
            // Another user's like is written straight to the Like table before sign-in, so the
            // pull that follows should count it. The response is not checked.
            await Http.PostAsync("tables/Like", new StringContent(JsonConvert.SerializeObject(new { id = Guid.NewGuid().ToString(), UserId = "someone-else", VideoId = video, Removed = false }), Encoding.UTF8, "application/json"));
            try
            {
                var wall = await SignInAndShowWall();
                var me = AppFixture.Resolve<ICloudService>().LoggedUser;
                var (feed, vm) = await OpenFeed(wall, video);
                var tile = await OnMain(() => vm.SelectedPreview);
                // LikesCount is a string, so the pulled like shows as "1"; the wait gives the like
                // sync time to run.
                await _app.WaitUntil(() => tile.LikesCount == "1", "the pulled like counted");
                Assert.Equal("like.png", await OnMain(() => tile.LikeIcon));

                await OnMain(() => tile.LikeCommand.Execute());
                // The first toggle adds my like, giving a count of 2 and the liked icon.
                await _app.WaitUntil(() => tile.LikesCount == "2" && tile.LikeIcon == "wlike.png", "my like");
                // The null-conditional operators keep polling until my row exists; a missing row
                // yields null, which is not false.
                await WaitForServer(async () => (await MyLike(me.Id, video))?["Removed"]?.Value<bool>() == false, "my like on the server");
                await OnMain(() => tile.LikeCommand.Execute());
                await _app.WaitUntil(() => tile.LikesCount == "1" && tile.LikeIcon == "like.png", "the unlike");
                // After the unlike, the same row is expected to stay, marked as Removed.
                await WaitForServer(async () => (await MyLike(me.Id, video))["Removed"].Value<bool>(), "the unlike on the server");
                await CloseFeed(feed);
            }
            finally
            {
                await Restore();
            }
        }

        [Fact]
        public async Task ReportingAVideoNeedsAReasonThenRemovesItsTileAndStoresTheReport()
        {
            // Two videos: the reported one must disappear while the other stays on the wall.
            var ids = new[] { await PostVideo(Today), await PostVideo(Today) };
            try
            {
                var wall = await SignInAndShowWall();
                var (feed, vm) = await OpenFeed(wall, ids[0]);
                var tile = await OnMain(() => vm.SelectedPreview);
                await OnMain(() => tile.ReportCommand.Execute());
                await _app.WaitUntil(() => feed.Descendants().OfType<ReportPopup>().Any(), "the report popup");
                var popup = await OnMain(() => feed.Descendants().OfType<ReportPopup>().Single());
                var report = await OnMain(() => (ReportPopupViewModel)popup.BindingContext);
                await OnMain(() =>
                {
                    // Opening the report popup stops the video, and the popup offers 7 reasons.
                    Assert.False(tile.IsLoadingVideo || tile.IsVideoPlaying);
                    Assert.Equal(7, report.ReportReasons.Count);
                    // Until a reason is chosen, neither the Done button nor ReportCommand can run.
                    Assert.False(popup.DoneButton.IsEnabled);
                    Assert.False(report.ReportCommand.CanExecute(null));
                    // The reason at index 3 is expected to be stored as ReasonCode 3 in the Report
                    // table.
                    popup.SelectItem(report.ReportReasons[3]);
                    Assert.True(popup.DoneButton.IsEnabled);
                    popup.DoneButton.SendClicked();
                });
                await WaitForServer(async () => (await Rows("Report")).Any(r => (string)r["VideoId"] == ids[0] && (int)r["ReasonCode"] == 3), "the report row");
                await _app.WaitUntil(() => !feed.Descendants().OfType<ReportPopup>().Any(), "the popup closed");
                await OnMain(() =>
                {
                    // The reported video leaves both the feed and the wall, while the other video
                    // remains.
                    Assert.DoesNotContain(vm.Previews, p => p.Id == ids[0]);
                    Assert.Null(wall.PreviewsGroupsVM.GetVideoPreviewById(ids[0]));
                    Assert.NotNull(wall.PreviewsGroupsVM.GetVideoPreviewById(ids[1]));
                });
                await CloseFeed(feed);
            }
            finally
            {
                await Restore();
            }
        }

        [Fact]
        public async Task TheFeedStillReportsAfterAnotherPageCoveredIt()
        {
            var id = await PostVideo(Today);
            try
            {
                var wall = await SignInAndShowWall();
                var (feed, vm) = await OpenFeed(wall, id);
                var tile = await OnMain(() => vm.SelectedPreview);
                // The download page covers the feed until the share sheet opens, then closes.
                var shared = Share.Shared.Count;
                // The download page is pushed over the feed; it closes once the share sheet has
                // been handed the video, which the shared count going up shows.
                await OnMain(() => AppFixture.Resolve<INavigationController>().GoToDownloadPage(tile.Model));
                await _app.WaitUntil(() => Share.Shared.Count > shared, "the share sheet", 20);
                await _app.WaitUntil(() => AppFixture.ShownPage is VideoWallListPage, "the feed again");
                // Reporting still opens its popup on the feed after the feed was covered by the
                // download page.
                await OnMain(() => tile.ReportCommand.Execute());
                await _app.WaitUntil(() => feed.Descendants().OfType<ReportPopup>().Any(), "the report popup");
                // The popup is closed with a null sender, which the close handler accepts here.
                await OnMain(() => feed.Descendants().OfType<ReportPopup>().Single().Close(null, EventArgs.Empty));
                await CloseFeed(feed);
            }
            finally
            {
                await Restore();
            }
        }

        [Fact]
        public async Task OnlyTheOwnerSharesAVideoAsAFileOrALink()
        {
            // The other video has no owner, so its share controls must stay hidden and disabled
            // for the signed-in user.
            var other = await PostVideo(Today);
            try
            {
                // Today is set before sign-in, so the first wall load after sign-in uses Today's
                // passage.
                await _app.SetToday(TodayDate);
                var me = await _app.SignInNewUser();
                // This video is posted with the new user as owner, so the share controls appear on
                // its tile.
                var mine = await PostVideo(Today, me);
                var wall = await ShowWall();
                // The user's video was posted after the wall's last load, so Reload runs until it
                // appears.
                await Reload(wall, () => Ids(wall, 0).Contains(mine), "my video");
                var (feed, vm) = await OpenFeed(wall, mine);
                var tile = await OnMain(() => vm.SelectedPreview);
                await OnMain(() =>
                {
                    Assert.True(tile.ShowShare);
                    Assert.False(vm.Previews.Single(p => p.Id == other).ShowShare);
                    Assert.False(vm.Previews.Single(p => p.Id == other).ShareCommand.CanExecute(null));
                });

                // Share file: the video is fetched from Azurite and handed to the share sheet.
                var shared = Share.Shared.Count;
                // The share button downloads the video from storage and hands it to the share
                // sheet as a file request.
                var popup = await OpenSharePopup(feed, tile);
                await OnMain(() => popup.FindByName<Button>("_shareButton").SendClicked());
                await _app.WaitUntil(() => Share.Shared.Count > shared, "the share sheet", 20);
                var file = Assert.IsType<ShareFileRequest>(Share.Shared.Last());
                // The shared file holds the uploaded bytes under the name Id.mp4.
                Assert.Equal(Clip, File.ReadAllBytes(file.File.FullPath));
                Assert.Equal(mine + ".mp4", Path.GetFileName(file.File.FullPath));
                await _app.WaitUntil(() => !feed.Descendants().OfType<SharePopup>().Any(), "the popup closed");

                // Copy link: the video's page on the sharing site.
                popup = await OpenSharePopup(feed, tile);
                // Copy link shares text: the sharing site's base URL followed by the video id.
                await OnMain(() => popup.FindByName<Button>("_copylinkButton").SendClicked());
                await _app.WaitUntil(() => Share.Shared.Last() is ShareTextRequest, "the link shared");
                var link = ((ShareTextRequest)Share.Shared.Last()).Text;
                Assert.Equal(Selsavia.Core.Constants.SharingWebPageUrl + mine, link);
                // Fetching the page at that link must return content that contains Today's passage
                // id.
                Assert.Contains(Today, await Http.GetStringAsync(link));
                await CloseFeed(feed);
            }
            finally
            {
                await Restore();
            }
        }

        [Fact]
        public async Task ShareOfAVideoStillProcessingWaitsOnTheDownloadPageAndRetriesAFailedDownload()
        {
            var me = await _app.SignInNewUser();
            var messenger = AppFixture.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>();
            var nav = AppFixture.Resolve<INavigationController>();
            var text = AppFixture.Resolve<ILanguageConverter>();
            try
            {
                // Just uploaded: its row does not exist yet, so sharing goes to the download page, which polls for it.
                var id = Guid.NewGuid().ToString();
                // Collects every value the Status property takes; other property changes add null,
                // which is filtered out at the end.
                var statuses = new List<string>();
                var shared = Share.Shared.Count;
                // The new id has no row yet, and FromUpload makes sharing go to the download page,
                // which waits until the row exists.
                await OnMain(() => new SharePopupViewModel(new VideoDetail { Id = id, UserId = me.Id }, ShareContext.FromUpload, messenger, nav).ShareCommand.ExecuteAsync());
                var page = await _app.WaitForPage<DownloadPage>(20);
                var download = await OnMain(() => (DownloadViewModel)((BindableObject)page).BindingContext);
                await OnMain(() =>
                {
                    statuses.Add(download.Status);
                    // The handler is added on the main thread so that no status change is missed
                    // between reading the first status and subscribing.
                    download.PropertyChanged += (s, e) => statuses.Add(e.PropertyName == nameof(DownloadViewModel.Status) ? download.Status : null);
                });
                await _app.WaitUntil(() => statuses.Contains(text.Convert("lblShareStatus_Preparing")), "processing");
                // Only once the page shows the preparing status is the video posted with the same
                // id, so the page first has to wait for it.
                await PostVideo(Today, me, id);
                // This wait allows 30, for the row to appear, the download to run and the share
                // sheet to open.
                await _app.WaitUntil(() => Share.Shared.Count > shared, "the share sheet", 30);
                Assert.EndsWith(id + ".mp4", ((ShareFileRequest)Share.Shared.Last()).File.FullPath);
                await _app.WaitUntil(() => !(AppFixture.ShownPage is DownloadPage), "the download page closed");
                // The distinct statuses must be exactly Preparing, Downloading and Complete, in
                // that order; Distinct keeps each value's first position.
                Assert.Equal(new[] { "lblShareStatus_Preparing", "lblShareStatus_Downloading", "lblShareStatus_Complete" }.Select(text.Convert), statuses.Where(s => s != null).Distinct());

                // The file is missing from storage: the download fails, and Retry fetches it once it is there.
                var broken = await PostVideo(Today, me);
                var blob = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("incoming").GetBlockBlobReference(broken + ".mp4");
                await blob.DeleteAsync();
                // This time the row exists but the blob was deleted, so the download fails.
                var video = JsonConvert.DeserializeObject<VideoDetail>(await Http.GetStringAsync("tables/VideoDetail/" + broken));
                await OnMain(() => new SharePopupViewModel(video, ShareContext.FromVideoFeedButton, messenger, nav).ShareCommand.ExecuteAsync());
                page = await _app.WaitForPage<DownloadPage>(20);
                download = await OnMain(() => (DownloadViewModel)((BindableObject)page).BindingContext);
                // The failure shows both the retry button and the error flag.
                await _app.WaitUntil(() => download.ShowRetryButton && download.ThereIsAnError, "the download failure");
                shared = Share.Shared.Count;
                // The blob is uploaded again before Retry, and Retry is then expected to finish
                // the share.
                await blob.UploadFromByteArrayAsync(Clip, 0, Clip.Length);
                await OnMain(() => download.RetryCommand.Execute());
                await _app.WaitUntil(() => Share.Shared.Count > shared, "the share sheet after retry", 20);
                Assert.EndsWith(broken + ".mp4", ((ShareFileRequest)Share.Shared.Last()).File.FullPath);
                await _app.WaitUntil(() => !(AppFixture.ShownPage is DownloadPage), "the download page closed");
            }
            finally
            {
                // Only rows are cleaned up: this test never set today.
                await Cleanup();
            }
        }

        /// <summary>
        /// These three overloads pass work to the fixture's OnMain, so view-model and page access
        /// runs on the UI thread.
        /// </summary>
        private Task<T> OnMain<T>(Func<T> action) => _app.OnMain(action);

        private Task OnMain(Action action) => _app.OnMain(action);

        private Task OnMain(Func<Task> action) => _app.OnMain(action);

        /// <summary>
        /// A group index past the end yields an empty list. Previews with no Model are skipped, so
        /// only server videos count.
        /// </summary>
        private static List<string> Ids(BaseVideoWallViewModel wall, int group) =>
            wall.PreviewsGroupsVM.PreviewsGroups.Count > group ? wall.PreviewsGroupsVM.PreviewsGroups[group].Where(p => p.Model != null).Select(p => p.Id).ToList() : new List<string>();

        /// <summary>
        /// The wall page's collection view named _collectionView, used to select tiles and send
        /// scroll events.
        /// </summary>
        private static CollectionView Wall(Page page) => page.FindByName<CollectionView>("_collectionView");

        private async Task<VideoWallTabViewModel> ShowWall()
        {
            // The video wall is tab 1 of the home page. Popping to its root without animation
            // removes any feed left open, so the view model returned is the wall's.
            var home = await _app.EnsureHome();
            return await _app.OnMain(async () =>
            {
                home.CurrentPage = home.Children[1];
                await home.Children[1].Navigation.PopToRootAsync(false);
                return (VideoWallTabViewModel)((NavigationPage)home.Children[1]).CurrentPage.BindingContext;
            });
        }

        private async Task<VideoWallTabPage> WallPage()
        {
            var home = await _app.EnsureHome();
            // The current page of tab 1 is cast to the wall page; ShowWall must already have
            // popped that tab to its root, or the cast fails.
            return await OnMain(() => (VideoWallTabPage)((NavigationPage)home.Children[1]).CurrentPage);
        }

        // Signs in a new user on today's passage; signing in reloads the wall, which then holds the newest video.
        private async Task<VideoWallTabViewModel> SignInAndShowWall()
        {
            // The current wall settles before the date changes, so an earlier reset does not drop
            // the new passage.
            await Settle(await ShowWall());
            await _app.SetToday(TodayDate);
            await _app.SignInNewUser();
            var wall = await ShowWall();
            // First throws if Today has no rows, so every caller posts one before signing in.
            var newest = (await ServerIds(Today)).First();
            // The wall is ready when its first tile is the newest server video; Settle then waits
            // out any paging started by the reset.
            await _app.WaitUntil(() => Ids(wall, 0).FirstOrDefault() == newest, "the signed-in wall");
            await Settle(wall);
            return wall;
        }

        // Reloads the wall the ways the app does: the page showing again (a changed passage resets it) and pull-to-refresh.
        private async Task Reload(BaseVideoWallViewModel wall, Func<bool> loaded, string what, DateTime? day = null)
        {
            // A passage change seen while a reset runs is lost (the reset drops the call), so the wall settles first.
            await Settle(wall);
            // A given day is set only after the wall is quiet, for the same reason.
            if (day != null)
            {
                await _app.SetToday(day);
            }
            var page = await WallPage();
            // Each attempt runs Init, waits 1 second, refreshes and polls for up to 6 seconds.
            // After 5 failed attempts, the next check fails the assertion.
            for (var attempt = 0; !await OnMain(loaded); attempt++)
            {
                // The failure message lists each group's name with the VerseIds of its tiles, to
                // show which passage the wall loaded instead.
                Assert.True(attempt < 5, "the wall did not show " + what + ": " + await OnMain(() => string.Join(" | ", wall.PreviewsGroupsVM.PreviewsGroups.Select(g => g.Name + ": " + string.Join(",", g.Select(p => p.Model?.VerseId))))));
                await OnMain(() => page.Init());
                await Task.Delay(1000);
                await OnMain(() => wall.PullToRefreshCommand.Execute());
                var until = DateTime.UtcNow.AddSeconds(6);
                // Polls every 200 milliseconds until the condition holds or the 6 seconds run out.
                while (DateTime.UtcNow < until && !await OnMain(loaded))
                {
                    await Task.Delay(200);
                }
            }
        }

        // The wall is idle once nothing has loaded for a while (a reset may end with a paging pass half a second later).
        private async Task Settle(BaseVideoWallViewModel wall)
        {
            // Needs 8 quiet checks in a row, 200 milliseconds apart (about 1.6 seconds); any check
            // that finds loading or refreshing resets the count to 0.
            for (var quiet = 0; quiet < 8; quiet = await OnMain(() => wall.IsLoadingMore || wall.IsRefreshing) ? 0 : quiet + 1)
            {
                await Task.Delay(200);
            }
        }

        // What the Android page does when the user scrolls to the last tile (it pages after a second's pause).
        private async Task ScrollToEnd(BaseVideoWallViewModel wall)
        {
            var page = await WallPage();
            // Reports the last tile as visible, then waits 1.5 seconds, past the page's one-second
            // pause, before reporting a scroll back to the top.
            await OnMain(() => Wall(page).SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = 1, LastVisibleItemIndex = wall.PreviewsGroupsVM.PreviewsCount() - 1 }));
            await Task.Delay(1500);
            await OnMain(() => Wall(page).SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = 0, LastVisibleItemIndex = 0 }));
        }

        private async Task<(VideoWallListPage Page, BaseVideoFeedViewModel ViewModel)> OpenFeed(BaseVideoWallViewModel wall, string videoId)
        {
            var page = await WallPage();
            // Selecting the tile in the collection view opens the feed page, whose view model is
            // returned with it.
            await OnMain(() => Wall(page).SelectedItem = wall.PreviewsGroupsVM.GetVideoPreviewById(videoId));
            var feed = await _app.WaitForPage<VideoWallListPage>();
            return (feed, await OnMain(() => (BaseVideoFeedViewModel)((BindableObject)feed).BindingContext));
        }

        // The feed's back button.
        private async Task CloseFeed(VideoWallListPage feed)
        {
            await OnMain(() =>
            {
                // Taps the single tap gesture on the _backButton grid, then waits for the wall
                // page to be shown again.
                var back = feed.FindByName<Grid>("_backButton");
                back.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(back);
            });
            await _app.WaitUntil(() => AppFixture.ShownPage is VideoWallTabPage, "the wall again");
        }

        private async Task<SharePopup> OpenSharePopup(Page feed, VideoPreview tile)
        {
            // Running ShareCommand on the tile opens the share popup on the feed, and Single fails
            // unless exactly one is present.
            await OnMain(() => tile.ShareCommand.Execute(null));
            await _app.WaitUntil(() => feed.Descendants().OfType<SharePopup>().Any(), "the share popup");
            return await OnMain(() => feed.Descendants().OfType<SharePopup>().Single());
        }

        // A video as the app's upload makes it: its file in Azurite's incoming container, then its metadata to the Logic App.
        private static async Task<string> PostVideo(string verseId, User owner = null, string id = null)
        {
            // A new GUID is used unless an id is given; the share test passes one that has no row
            // yet.
            id ??= Guid.NewGuid().ToString();
            var container = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("incoming");
            // The container is created only if missing, so the first post also works on an empty
            // storage emulator.
            await container.CreateIfNotExistsAsync();
            await container.GetBlockBlobReference(id + ".mp4").UploadFromByteArrayAsync(Clip, 0, Clip.Length);
            // VideoId carries the .mp4 file name, while the returned id has no extension. A null
            // owner leaves UserId unset.
            var meta = new VideoMetaData { UserId = owner?.Id, RecordedAt = DateTimeOffset.UtcNow, VerseId = verseId, VideoId = id + ".mp4", LangugeId = "English", Location_Country = Marker };
            (await Http.PostAsync("logicapp/", new StringContent(JsonConvert.SerializeObject(meta), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            // EnsureSuccessStatusCode above throws on a non-success response, so an id is returned
            // only for accepted metadata.
            return id;
        }

        /// <summary>
        /// Fetches a whole table and keeps only the JSON objects in its array.
        /// </summary>
        private static async Task<List<JObject>> Rows(string table) => JArray.Parse(await Http.GetStringAsync("tables/" + table)).OfType<JObject>().ToList();

        // The wall's order: the passage's rows, newest first.
        private static async Task<List<string>> ServerIds(string verseId) => (await Rows("VideoDetail")).Where(r => (string)r["VerseId"] == verseId)
            .OrderByDescending(r => r["createdAt"].Value<DateTime>()).Select(r => (string)r["id"]).ToList();

        /// <summary>
        /// Returns null when the user has no row for the video.
        /// </summary>
        private static async Task<JObject> MyLike(string userId, string videoId) => (await Rows("Like")).FirstOrDefault(l => (string)l["VideoId"] == videoId && (string)l["UserId"] == userId);

        private static async Task WaitForServer(Func<Task<bool>> condition, string what)
        {
            // Polls every 200 milliseconds and fails the assertion once 20 seconds have passed
            // without the condition holding.
            for (var until = DateTime.UtcNow.AddSeconds(20); !await condition(); await Task.Delay(200))
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
            }
        }

        private async Task Restore()
        {
            // Today is reset before the rows are deleted, so the app stops using the test's
            // passage first.
            await _app.SetToday(null);
            await Cleanup();
        }

        // The rows these tests made (this run or an interrupted one).
        private static async Task Cleanup()
        {
            // Deletes each marked row by its id; the status of each delete is not checked.
            foreach (var row in (await Rows("VideoDetail")).Where(r => (string)r["Location_Country"] == Marker))
            {
                await Http.DeleteAsync("tables/VideoDetail/" + row["id"]);
            }
        }
    }
}
