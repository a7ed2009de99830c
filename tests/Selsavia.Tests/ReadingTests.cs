/*
 * Drives the home reading tab end to end through its view model. Each test gets the shared
 * HomeTabViewModel, pins the reading-plan date and the Bible through UI-test hooks, and triggers a
 * refresh. It then waits for IsLoading to clear and checks the bound properties on the main
 * thread. All four tests wrap their steps in try/finally so that EndUiTest restores network
 * access, leaves UI-test mode and reselects Kjv. This matters because the fixture and
 * HomeTabViewModel.Instance carry over between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidStandIn;
using Selsavia.Converters;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Repositories;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Selsavia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share a single AppFixture and do not run in parallel with each
    /// other. The global date, Bible and connectivity changes made here rely on that.
    /// </summary>
    [Collection("App")]
    public class ReadingTests
    {
        private const string Kjv = "71c6eab17ae5b667-01";
        private const string Asv = "06125adad2d5898a-01";
        private const string Lsg = "a2b4c6d8e0f13579-01";
        private readonly AppFixture _app;

        public ReadingTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task TodaysReadingFollowsThePlanDayByDayAndCachesTheLaterDays()
        {
            var vm = await HomeTab();
            try
            {
                await Hook(a =>
                {
                    // The plan date is passed as a tick-count string. According to the assertions
                    // below, 1 January 2020 gives Genesis 1:1-3 in Kjv.
                    a.EnableUiTestMode(new DateTime(2020, 1, 1).Ticks.ToString(), Kjv);
                    a.RefreshHomeTab();
                }, vm);
                await _app.OnMain(() =>
                {
                    Assert.True(vm.ShowWebView);
                    Assert.Equal("Genesis 1:1-3", vm.BibleTitle);
                    Assert.Equal("(KJV)", vm.BibleAbr);
                    Assert.Equal("PUBLIC DOMAIN", vm.Copyright);
                    // The converter turns the HTML in Verses into a single span of text. Asserting
                    // that no '<' remains checks that all markup was stripped.
                    var text = (FormattedString)new HtmlVerseConverter().Convert(vm.Verses, typeof(FormattedString), null, null);
                    Assert.StartsWith("In the beginning God created the heaven and the earth. And the earth", text.Spans.Single().Text);
                    Assert.DoesNotContain("<", text.ToString());
                });
                await Hook(a =>
                {
                    a.IncreaseUiTestDate();
                    a.RefreshHomeTab();
                }, vm);
                Assert.Equal("Psalms 23:1-3", await _app.OnMain(() => vm.BibleTitle));
                var cache = AppFixture.Resolve<IBibleCacheRepo>();
                // Passages are cached under keys such as PSA.23.1-PSA.23.3 for Psalms 23:1-3. The
                // shown day must already be cached when loading ends. A later plan day is cached
                // in the background, so it is polled with its own limit of 60.
                Assert.True(cache.PassageCacheExists(Kjv, "PSA.23.1-PSA.23.3"));
                await _app.WaitUntil(() => cache.PassageCacheExists(Kjv, "ROM.8.38-ROM.8.39"), "background caching of a later plan day", 60);
            }
            finally
            {
                await EndUiTest(vm);
            }
        }

        [Fact]
        public async Task ABibleLackingThePassageOffersTheCachedVersionsAndPickingOneShowsIt()
        {
            var vm = await HomeTab();
            try
            {
                // Showing day 10 in Kjv first puts its passage in the cache. That is why Kjv is
                // the only alternate offered when Asv has no verse for that day.
                await ShowDay(vm, 10, Kjv);
                await ShowDay(vm, 10, Asv);
                await _app.OnMain(() =>
                {
                    Assert.True(vm.IsVersionErrorVisible);
                    Assert.False(vm.ShowWebView);
                    Assert.Contains("No verse", vm.Verses);
                    Assert.True(vm.AlternateVersionsAvailable);
                    Assert.Equal(new[] { Kjv }, vm.AlternateVersions.Select(b => b.Id));
                    // Picking an alternate starts a reload, so the saved selection and the new
                    // title are only checked after Loaded.
                    vm.AlternateSelectedCommand.Execute(vm.AlternateVersions[0]);
                });
                await Loaded(vm);
                await _app.OnMain(() =>
                {
                    var props = AppFixture.Resolve<ILocalPropertiesService>();
                    Assert.Equal(Kjv, props.GetBibleSelected());
                    // Selecting the alternate also stores a flow direction, expected to be LTR
                    // here.
                    Assert.Equal("LTR", props.GetFlowDirection());
                    Assert.True(vm.ShowWebView);
                    Assert.Equal("1 Corinthians 13:4-7", vm.BibleTitle);
                });
            }
            finally
            {
                await EndUiTest(vm);
            }
        }

        [Fact]
        public async Task ReadFullChapterOpensTheYouVersionLinkInTheBrowser()
        {
            using (var http = new HttpClient())
            {
                // Queries the live app service first. It must map the id to "1", the number that
                // appears in the expected browser link. Without network access the test fails here
                // instead of later.
                Assert.Equal("1", await http.GetStringAsync(Selsavia.Core.Constants.AppServiceUrl + "/api/BibleYVId?dblId=71c6eab17ae5b667"));
            }
            var vm = await HomeTab();
            // Opening the browser shows up as a line on Console.Out. The writer is swapped only
            // around the command and put back in finally, so other tests never write into this
            // buffer.
            var output = new StringWriter();
            var console = Console.Out;
            try
            {
                await Hook(a =>
                {
                    a.EnableUiTestMode(new DateTime(2020, 1, 8).Ticks.ToString(), Kjv);
                    a.RefreshHomeTab();
                }, vm);
                Assert.True(await _app.OnMain(() => vm.ShowYouVersionLink));
                Console.SetOut(output);
                await _app.OnMain(() => vm.OpenBibleOnWebCommand.Execute());
            }
            finally
            {
                Console.SetOut(console);
                await EndUiTest(vm);
            }
            // Checked after finally, so Console is already restored even if this fails. JHN.3 is
            // the chapter linked for the 8 January reading.
            Assert.Contains("Browser opened: https://www.bible.com/bible/1/JHN.3", output.ToString());
        }

        [Fact]
        public async Task OutsideThePlanOrWithoutConnectionTheTabShowsItsErrors()
        {
            var vm = await HomeTab();
            try
            {
                // Without a UI-test date, the refresh falls outside the reading plan. The result
                // is the plan error and the "Bible 2020" title instead of a passage.
                await _app.OnMain(() => vm.RefreshCommand.Execute());
                await Loaded(vm);
                await _app.OnMain(() =>
                {
                    Assert.True(vm.IsPlanErrorVisible);
                    Assert.False(vm.IsCountdownVisible);
                    Assert.False(vm.ShowWebView);
                    Assert.Equal("Bible 2020", vm.BibleTitle);
                });

                await ShowDay(vm, 10, Kjv);
                // Network access is cut only after day 10 is cached in Kjv. Lsg therefore fails
                // with the API error rather than the version error, while Kjv is still offered
                // from the cache. EndUiTest switches the network back on.
                Connectivity.SetNetworkAccess(NetworkAccess.None);
                await ShowDay(vm, 10, Lsg);
                await _app.OnMain(() =>
                {
                    Assert.True(vm.IsApiErrorVisible);
                    Assert.False(vm.IsVersionErrorVisible);
                    Assert.Equal(new[] { Kjv }, vm.AlternateVersions.Select(b => b.Id));
                    Assert.True(vm.AlternateVersionsAvailable);
                });
                await ShowDay(vm, 10, Kjv);
                // Switching back to Kjv while still offline must show the passage from the cache.
                Assert.True(await _app.OnMain(() => vm.ShowWebView), "the cached passage reads offline");
            }
            finally
            {
                await EndUiTest(vm);
            }
        }

        /// <summary>
        /// Gets the home tab's view model through the first tab's NavigationPage. It then asserts
        /// that this is the HomeTabViewModel.Instance singleton, so the hooks and the view model
        /// act on the same object.
        /// </summary>
        private async Task<HomeTabViewModel> HomeTab()
        {
            var home = await _app.EnsureHome();
            var vm = await _app.OnMain(() => (HomeTabViewModel)((NavigationPage)home.Children[0]).CurrentPage.BindingContext);
            Assert.Same(HomeTabViewModel.Instance, vm);
            return vm;
        }

        // MainActivity's UI-test hooks, run together in one main-thread message, then the reload they start.
        private async Task Hook(Action<MainActivity> hooks, HomeTabViewModel vm)
        {
            // Single() throws unless exactly one MainActivity exists. Running all hooks in one
            // main-thread call means the date is set before the refresh reads it.
            await _app.OnMain(() => hooks(Phone.Activities.OfType<MainActivity>().Single()));
            await Loaded(vm);
        }

        // The date half of the UI-test hook with the user's own Bible choice, then the tab's refresh button.
        private async Task ShowDay(HomeTabViewModel vm, int day, string bibleId)
        {
            await _app.OnMain(() =>
            {
                AppFixture.Resolve<IBibleRepo>().EnableUiTest(new DateTime(2020, 1, day).Ticks.ToString());
                AppFixture.Resolve<ILocalPropertiesService>().SetBibleSelected(bibleId);
                // The refresh runs in the same main-thread call, after the date and Bible are set,
                // so it loads with both.
                vm.RefreshCommand.Execute();
            });
            await Loaded(vm);
        }

        private Task Loaded(HomeTabViewModel vm) => _app.WaitUntil(() => !vm.IsLoading, "the home tab's reading");

        private async Task EndUiTest(HomeTabViewModel vm)
        {
            // The network is restored first so the final refresh can reach the API. Clearing
            // IsInUiTest on both the repo and the view model drops the pinned date before
            // reloading with Kjv.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            await _app.OnMain(() =>
            {
                ((BibleRepo)AppFixture.Resolve<IBibleRepo>()).IsInUiTest = false;
                vm.IsInUiTest = false;
                AppFixture.Resolve<ILocalPropertiesService>().SetBibleSelected(Kjv);
                vm.RefreshCommand.Execute();
            });
            await Loaded(vm);
        }
    }
}
