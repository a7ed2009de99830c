// Stand-in for MvvmCross (not the real library): the navigation service, the view presenter contract and presentation hints.
using System;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Presenters.Hints
{
    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    public class MvxPopToRootPresentationHint : MvxPresentationHint
    {
        public MvxPopToRootPresentationHint(bool animated = true)
        {
            Animated = animated;
        }

        public bool Animated { get; }
    }

    public class MvxPopRecursivePresentationHint : MvxPresentationHint
    {
        public MvxPopRecursivePresentationHint(int levelsDeep, bool animated = true)
        {
            LevelsDeep = levelsDeep;
            Animated = animated;
        }

        public int LevelsDeep { get; }

        public bool Animated { get; }
    }
}

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Declares no navigation events and no Navigate overloads that await a result, unlike the
    /// MvvmCross navigation service.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Navigate(IMvxViewModel viewModel);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Builds the view model by IoC (or takes the instance), runs Init, Start, Prepare and starts
    /// Initialize, then hands it to the registered view presenter on the main thread.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxIoCProvider _ioc;

        public MvxNavigationService(IMvxIoCProvider ioc)
        {
            _ioc = ioc;
        }

        private IMvxViewPresenter Presenter => _ioc.Resolve<IMvxViewPresenter>();

        public async Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            return await ShowAsync((IMvxViewModel)_ioc.IoCConstruct(typeof(TViewModel)), null);
        }

        public async Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)_ioc.IoCConstruct(typeof(TViewModel));
            return await ShowAsync(viewModel, () => viewModel.Prepare(param));
        }

        public Task<bool> Navigate(IMvxViewModel viewModel) => ShowAsync(viewModel, null);

        public Task<bool> Close(IMvxViewModel viewModel) => ChangePresentation(new MvxClosePresentationHint(viewModel));

        /// <summary>
        /// The result argument is dropped; MvvmCross hands it to the caller awaiting the navigation
        /// that opened this view model.
        /// </summary>
        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            return viewModel != null && await Close((IMvxViewModel)viewModel);
        }

        public async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            var result = false;
            await MvxMainThreadDispatcher.Instance.ExecuteOnMainThreadAsync(async () => result = await Presenter.ChangePresentation(hint), false);
            return result;
        }

        private async Task<bool> ShowAsync(IMvxViewModel viewModel, Action prepareWithParameter)
        {
            viewModel.Init(new MvxBundle());
            viewModel.Start();
            viewModel.Prepare();
            prepareWithParameter?.Invoke();
            _ = viewModel.Initialize().ContinueWith(t => MvxLog.Instance?.Error(t.Exception, "Initialize failed in {0}", viewModel.GetType().Name),
                TaskContinuationOptions.OnlyOnFaulted);
            var shown = false;
            await MvxMainThreadDispatcher.Instance.ExecuteOnMainThreadAsync(async () => shown = await Presenter.Show(viewModel), false);
            return shown;
        }
    }
}
