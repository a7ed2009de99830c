using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidStandIn;
using Selsavia.CommonDatas;
using Selsavia.Core.Interfaces;
using MvvmCross;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selsavia.Tests
{
    /// <summary>
    /// The app on the phone stand-in, started once for all tests the way AndroidHost starts it (the launcher icon),
    /// against the backend stand-in and Azurite that .ci/run starts. Tests act on the main thread through OnMain.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly Thread _main;

        public AppFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "selsavia-tests-" + Guid.NewGuid().ToString("N"));
            _ = typeof(Selsavia.Droid.SplashScreen).Assembly;
            Phone.Boot(DataDir);
            _main = new Thread(() =>
            {
                Phone.Launch();
                Phone.Looper.Run(_stop.Token);
            }) { IsBackground = true, Name = "main" };
            _main.Start();
            WaitUntil(() => ShownPage != null, "the first page", 60).GetAwaiter().GetResult();
            FirstPage = OnMain(() => ShownPage).GetAwaiter().GetResult();
        }

        /// <summary>The page the app showed first after the launch.</summary>
        public Page FirstPage { get; }

        public string DataDir { get; }

        public Task<T> OnMain<T>(Func<T> action) => OnMain(() => Task.FromResult(action()));

        public Task OnMain(Action action) => OnMain(() => { action(); return true; });

        public Task OnMain(Func<Task> action) => OnMain(async () => { await action(); return true; });

        public Task<T> OnMain<T>(Func<Task<T>> action)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Phone.Looper.Post(async () =>
            {
                try
                {
                    done.SetResult(await action());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        /// <summary>Polls the condition on the main thread until it holds, or fails after the timeout.</summary>
        public async Task WaitUntil(Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!await OnMain(condition))
            {
                Assert.True(_main.IsAlive, "the app stopped while waiting for " + what);
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
                await Task.Delay(100);
            }
        }

        /// <summary>The page the user sees: the top modal page, else the main page, down through its current pages.</summary>
        public static Page ShownPage
        {
            get
            {
                var page = Application.Current?.MainPage;
                if (page?.Navigation.ModalStack.Count > 0)
                {
                    page = page.Navigation.ModalStack.Last();
                }
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        public async Task<TPage> WaitForPage<TPage>(int seconds = 30) where TPage : Page
        {
            await WaitUntil(() => ShownPage is TPage, typeof(TPage).Name, seconds);
            return await OnMain(() => (TPage)ShownPage);
        }

        /// <summary>Takes a fresh install past the wizard (English, its preferred Bible) to the home page.</summary>
        public async Task<Selsavia.Views.Pages.HomePage> EnsureHome()
        {
            if (await OnMain(() => ShownPage is Selsavia.Views.Pages.WizardPage))
            {
                var wizard = await OnMain(() => (Selsavia.Core.ViewModels.WizardViewModel)ShownPage.BindingContext);
                await WaitUntil(() => wizard.SelectedBible != null, "the wizard's Bibles");
                await OnMain(() => wizard.SaveAndExitCommand.Execute());
            }
            await WaitUntil(() => Application.Current.MainPage.Navigation.NavigationStack.Any(p => p is Selsavia.Views.Pages.HomePage), "the home page");
            return await OnMain(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<Selsavia.Views.Pages.HomePage>().First());
        }

        /// <summary>
        /// Signs up a new user with the app's cloud service, then signs in on the login page as a user would; ends on home.
        /// </summary>
        public async Task<Selsavia.Core.Models.User> SignInNewUser(string password = "Secret-123", bool signOutFirst = true)
        {
            await EnsureHome();
            if (signOutFirst)
            {
                await SignOut();
            }
            var cloud = Resolve<ICloudService>();
            var name = "user" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var result = await OnMain(() => cloud.SignUp(new System.Collections.Generic.Dictionary<string, string>
            {
                ["countryCode"] = "en-US", ["appLanguageCode"] = "en", ["bibleId"] = "71c6eab17ae5b667-01",
                ["firstName"] = "Ann", ["surname"] = "Lee", ["username"] = name, ["email"] = name + "@example.org", ["password"] = password,
            }));
            Assert.Equal(SignUpResult.Success, result.ResultCode);
            var login = await ShowLogin();
            await OnMain(() =>
            {
                login.Username = name;
                login.Password = password;
            });
            var ok = await OnMain(() => login.SignIn());
            Assert.True(ok, $"sign-in: username valid {login.IsUsernameValid}, password valid {login.IsPasswordValid}");
            await WaitUntil(() => ShownPage is Selsavia.Views.Pages.HomePage || ShownPage?.Parent?.Parent is Selsavia.Views.Pages.HomePage, "home after sign-in");
            return cloud.LoggedUser;
        }

        public async Task<Selsavia.Core.ViewModels.Pages.LoginViewModel> ShowLogin()
        {
            await OnMain(() => Resolve<INavigationController>().ShowLogin());
            var page = await WaitForPage<Selsavia.Views.Pages.LoginPage>();
            return await OnMain(() => (Selsavia.Core.ViewModels.Pages.LoginViewModel)((BindableObject)page).BindingContext);
        }

        public async Task SignOut()
        {
            var cloud = Resolve<ICloudService>();
            if (cloud.LoggedUser != null)
            {
                await OnMain(() => cloud.Logout());
            }
        }

        /// <summary>Waits for the share popup that posting opens on this page, then closes it as the user would.</summary>
        public async Task CloseSharePopup(Page page)
        {
            await WaitUntil(() => page.Descendants().OfType<Selsavia.Views.Popups.SharePopup>().Any(), "the share popup");
            await OnMain(() => page.Descendants().OfType<Selsavia.Views.Popups.SharePopup>().Single().Close(null, null));
            await WaitUntil(() => !page.Descendants().OfType<Selsavia.Views.Popups.SharePopup>().Any(), "the share popup to close");
        }

        /// <summary>The app's UI-test date hook (MainActivity.EnableUiTestMode) with the English Bible; null goes back to the real date.</summary>
        public async Task SetToday(DateTime? day)
        {
            await EnsureHome();
            await OnMain(() =>
            {
                if (day == null)
                {
                    ((Selsavia.Core.Repositories.BibleRepo)Resolve<IBibleRepo>()).IsInUiTest = false;
                    Selsavia.Core.ViewModels.Pages.Tabs.HomeTabViewModel.Instance.IsInUiTest = false;
                }
                else
                {
                    Phone.Activities.OfType<Selsavia.Droid.MainActivity>().Last().EnableUiTestMode(day.Value.Ticks.ToString(), "71c6eab17ae5b667-01");
                }
            });
        }

        public static T Resolve<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        public void Dispose()
        {
            _stop.Cancel();
            _main.Join(TimeSpan.FromSeconds(5));
        }
    }

    [CollectionDefinition("App")]
    public sealed class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
