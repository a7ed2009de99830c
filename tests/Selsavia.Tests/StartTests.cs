/*
 * Checks app startup through the shared AppFixture. On a fresh install the first page is
 * WizardPage, and the cloud, navigation, Bible and local-property services all resolve. After
 * EnsureHome gets past the wizard, the selected Bible id is saved and the home page has four tabs,
 * with HomeTabViewModel bound to the first one.
 */
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace Selsavia.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task LaunchOnAFreshInstallShowsTheWizardWithEverythingRegistered()
        {
            Assert.IsType<WizardPage>(_app.FirstPage);
            await _app.OnMain(() =>
            {
                Assert.NotNull(AppFixture.Resolve<ICloudService>());
                Assert.NotNull(AppFixture.Resolve<INavigationController>());
                Assert.NotNull(AppFixture.Resolve<IBibleRepo>());
                Assert.NotNull(AppFixture.Resolve<ILocalPropertiesService>());
            });
        }

        [Fact]
        public async Task WizardSavesTheEnglishBibleAndShowsHomeWithFourTabs()
        {
            var home = await _app.EnsureHome();
            await _app.OnMain(() =>
            {
                // The wizard's saved choice is the same id that ReadingTests names Kjv and
                // restores after each test.
                Assert.Equal("71c6eab17ae5b667-01", AppFixture.Resolve<ILocalPropertiesService>().GetBibleSelected());
                Assert.Equal(4, home.Children.Count);
                Assert.IsType<HomeTabViewModel>(((NavigationPage)home.Children[0]).CurrentPage.BindingContext);
            });
        }
    }
}
