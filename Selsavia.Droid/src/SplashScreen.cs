/*
 * Launcher activity that shows the splash layout while MvvmCross starts, then opens MainActivity.
 * When the launching intent carries Xamarin.Forms app-link data, it copies that data into
 * MainActivity's intent. In that case it also tells the shared ExternalActionProcessorAndroid to
 * wait during startup, then reports AppHasStarted when this activity is destroyed.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Forms.Platforms.Android.Views;
using System.Threading.Tasks;
using Android.Content;
using Selsavia.Droid.Services;
using Xamarin.Forms.Platform.Android.AppLinks;

namespace Selsavia.Droid
{
    [Activity(Label = "Bible 2020", Icon = "@drawable/icon", NoHistory = true, Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxFormsSplashScreenAppCompatActivity<Setup, Core.App, App>
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen)
        {
            // Set in the constructor, ahead of Forms initialization, because flags must be set
            // before Xamarin.Forms is initialized.
            Xamarin.Forms.Forms.SetFlags("CollectionView_Experimental");
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // register external authentication web view
            Xamarin.Auth.Presenters.XamarinAndroid.AuthenticationConfiguration.Init(this, bundle);
        }

        /// <summary>
        /// MainActivity is started before the base startup runs. App-link data is copied into its
        /// intent only when the splash screen's own intent has some.
        /// </summary>
        protected override Task RunAppStartAsync(Android.OS.Bundle bundle)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            if (this.Intent.HasXamarinFormsAppLinksIntentData())
            {
                intent.IncludeXamarinFormsAppLinksIntentData(this.Intent);
            }
            this.StartActivity(intent);
            return base.RunAppStartAsync(bundle);
        }
        public override Task InitializationComplete()
        {
            // Only a launch carrying app-link data makes the processor wait; a normal launch
            // leaves it untouched. A missing instance is created here, as Setup also does, so both
            // share one object.
            if (this.Intent.HasXamarinFormsAppLinksIntentData())
            {
                if (ExternalActionProcessorAndroid.Instance == null)
                {
                    ExternalActionProcessorAndroid.Instance = new ExternalActionProcessorAndroid();
                }

                ExternalActionProcessorAndroid.Instance.MustWaitForStartup();
            }
            return base.InitializationComplete();
        }

        protected override void OnDestroy()
        {
            // Pairs with MustWaitForStartup above: AppHasStarted is sent only under the same
            // app-link condition, and only if the instance exists.
            if (ExternalActionProcessorAndroid.Instance != null && this.Intent.HasXamarinFormsAppLinksIntentData())
            {
                ExternalActionProcessorAndroid.Instance.AppHasStarted();
            }
            base.OnDestroy();
        }
    }
}
