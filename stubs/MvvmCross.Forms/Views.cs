// Stand-in for MvvmCross.Forms (not the real library): pages that hold an MvxBindingContext and forward their lifecycle to the view model.
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    public interface IMvxPage
    {
        IMvxBindingContext BindingContext { get; set; }
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// BindingContext hands back the object it was given; the Forms BindingContext holds its
    /// DataContext (the view model), so bindings see the view model.
    /// </summary>
    public class MvxContentPage : ContentPage, IMvxPage
    {
        private IMvxBindingContext _bindingContext;

        public new IMvxBindingContext BindingContext
        {
            get => _bindingContext = MvxPageBinding.Current(_bindingContext, base.BindingContext);
            set
            {
                _bindingContext = value;
                base.BindingContext = value?.DataContext;
            }
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext = new MvxBindingContext(value);
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() => ViewModel?.ViewCreated();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MvxPageBinding.Appearing(ViewModel);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MvxPageBinding.Disappearing(ViewModel);
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxTabbedPage : TabbedPage, IMvxPage
    {
        private IMvxBindingContext _bindingContext;

        public new IMvxBindingContext BindingContext
        {
            get => _bindingContext = MvxPageBinding.Current(_bindingContext, base.BindingContext);
            set
            {
                _bindingContext = value;
                base.BindingContext = value?.DataContext;
            }
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext = new MvxBindingContext(value);
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() => ViewModel?.ViewCreated();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MvxPageBinding.Appearing(ViewModel);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MvxPageBinding.Disappearing(ViewModel);
        }
    }

    public class MvxTabbedPage<TViewModel> : MvxTabbedPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }

    internal static class MvxPageBinding
    {
        /// <summary>Keeps the given context while it matches the Forms one, else wraps the Forms one.</summary>
        public static IMvxBindingContext Current(IMvxBindingContext stored, object formsBindingContext)
        {
            return stored != null && ReferenceEquals(stored.DataContext, formsBindingContext) ? stored : new MvxBindingContext(formsBindingContext);
        }

        public static void Appearing(IMvxViewModel viewModel)
        {
            viewModel?.ViewAppearing();
            viewModel?.ViewAppeared();
        }

        public static void Disappearing(IMvxViewModel viewModel)
        {
            viewModel?.ViewDisappearing();
            viewModel?.ViewDisappeared();
        }
    }
}
