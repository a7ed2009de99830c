// Stand-in for MvvmCross's and MvvmCross.Forms' Android halves (not the real library): the Android Forms setup,
// the Forms activities and the current-activity service, over the MvvmCross stand-ins and the phone stand-in.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidStandIn;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.Forms.Core;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    internal sealed class CurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => Phone.TopActivity;
    }

    internal sealed class LooperDispatcher : MvxMainThreadDispatcher
    {
        public override bool IsOnMainThread => Phone.Looper.IsMainThread;

        protected override void Post(Action action) => Phone.Looper.Post(action);
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    internal static class Namespace
    {
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    internal static class Namespace
    {
    }
}

namespace MvvmCross.Forms.Platforms.Android.Core
{
    public class MvxFormsAndroidSetup<TApp, TFormsApp> : MvxFormsSetup<TApp, TFormsApp>
        where TApp : class, IMvxApplication, new()
        where TFormsApp : Xamarin.Forms.Application, new()
    {
        public override void Initialize()
        {
            MvxMainThreadDispatcher.Instance = new LooperDispatcher();
            IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new CurrentTopActivity());
            base.Initialize();
        }

        protected override string GetDataFolder() => Phone.FilesDir;

        // As on Android, the presenter is made with the Forms application, so the app exists once setup is done.
        protected override void InitializePresenter()
        {
            _ = FormsApplication;
            base.InitializePresenter();
        }

        public override Xamarin.Forms.Application FormsApplication
        {
            get
            {
                if (!Xamarin.Forms.Forms.IsInitialized)
                {
                    Xamarin.Forms.Forms.Init(Phone.TopActivity ?? (Context)Phone.AppContext, null);
                }

                return base.FormsApplication;
            }
        }
    }
}

namespace MvvmCross.Forms.Platforms.Android.Views
{
    public class MvxFormsAppCompatActivity : FormsAppCompatActivity
    {
        protected internal override void OnCreate(Bundle bundle)
        {
            var singleton = MvxSetupSingleton.Instance ?? EnsureSetup();
            singleton.EnsureInitialized();
            base.OnCreate(bundle);
            InitializeForms(bundle);
            Start();
            LoadApplication(((IMvxFormsSetup)singleton.Setup).FormsApplication);

            async void Start() => await singleton.Setup.StartAppAsync();
        }

        public virtual void InitializeForms(Bundle bundle) => Xamarin.Forms.Forms.Init(this, bundle);

        // The app's one concrete setup class, as MvvmCross finds it when an activity other than the splash starts first.
        private static MvxSetupSingleton EnsureSetup() => MvxSetupSingleton.EnsureSingletonAvailable(() => (MvxSetup)Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
            .First(t => typeof(MvxSetup).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)));
    }

    public class MvxFormsSplashScreenAppCompatActivity<TSetup, TApp, TFormsApp> : global::Android.Support.V7.App.AppCompatActivity
        where TSetup : Core.MvxFormsAndroidSetup<TApp, TFormsApp>, new()
        where TApp : class, IMvxApplication, new()
        where TFormsApp : Xamarin.Forms.Application, new()
    {
        private Bundle _bundle;
        private bool _initialized;

        /// <summary>
        /// The layout id is only stored; this stub never sets it as the activity's content, whereas
        /// MvvmCross's splash activity shows that layout while setup runs.
        /// </summary>
        protected MvxFormsSplashScreenAppCompatActivity(int resourceId)
        {
            ResourceId = resourceId;
        }

        protected int ResourceId { get; }

        protected internal override void OnCreate(Bundle bundle)
        {
            _bundle = bundle;
            MvxSetupSingleton.EnsureSingletonAvailable<TSetup>();
            base.OnCreate(bundle);
        }

        // Setup runs once the splash is on screen; then the app start runs.
        protected internal override void OnResume()
        {
            base.OnResume();
            if (!_initialized)
            {
                _initialized = true;
                MvxSetupSingleton.EnsureSingletonAvailable<TSetup>().EnsureInitialized();
                Complete();
            }

            async void Complete() => await InitializationComplete();
        }

        public virtual Task InitializationComplete() => RunAppStartAsync(_bundle);

        protected virtual async Task RunAppStartAsync(Bundle bundle)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxAppStart>(out var appStart) && appStart.IsStarted)
            {
                Finish();
                return;
            }

            await MvxSetupSingleton.Instance.Setup.StartAppAsync();
        }
    }
}
