// Stand-in for MvvmCross.Forms (not the real library): the Forms application base and the Forms half of setup.
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Core
{
    public class MvxFormsApplication : Application
    {
    }

    public interface IMvxFormsSetup
    {
        Application FormsApplication { get; }
    }

    /// <summary>
    /// Adds the Forms application (made once, on first use) and the presenters to the setup
    /// sequence. A platform setup derives from it and initializes Forms before FormsApplication.
    /// </summary>
    public class MvxFormsSetup<TApplication, TFormsApplication> : MvxSetup<TApplication>, IMvxFormsSetup
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Application, new()
    {
        private Application _formsApplication;

        public virtual Application FormsApplication
        {
            get
            {
                _formsApplication ??= new TFormsApplication();
                if (Application.Current != _formsApplication)
                {
                    Application.Current = _formsApplication;
                }
                return _formsApplication;
            }
        }

        protected virtual IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            return new MvxFormsPagePresenter(viewPresenter);
        }

        protected override void InitializePresenter()
        {
            var viewPresenter = new MvxFormsViewPresenter(() => FormsApplication);
            viewPresenter.FormsPagePresenter = CreateFormsPagePresenter(viewPresenter);
            IoCProvider.RegisterSingleton<IMvxFormsViewPresenter>(viewPresenter);
            IoCProvider.RegisterSingleton<IMvxViewPresenter>(viewPresenter);
            if (!IoCProvider.CanResolve<IMvxFormsPagePresenter>())
            {
                IoCProvider.RegisterSingleton(viewPresenter.FormsPagePresenter);
            }
        }
    }
}
