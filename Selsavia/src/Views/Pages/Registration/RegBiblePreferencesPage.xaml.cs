/*
 * Registration page that shows a loading overlay while its view model is uninitialized, or
 * whenever a LoadingPopupMessage arrives. On its first appearance it removes a LoginPage sitting
 * directly beneath it in the navigation stack. On later appearances, once registration is
 * complete, it closes through the view model on iOS and pops itself on other platforms.
 */
using System;
using Selsavia.Views.Popups;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selsavia.Core.ViewModels.Pages.Registration;
using Selsavia.Core.ViewModels.Pages;

namespace Selsavia.Views.Pages.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegBiblePreferencesPage : BasePage
    {
        LoadingPopup _lp = new LoadingPopup() { Animated = false, IsVisible = false };
        private readonly MvxSubscriptionToken _loadingMessageToken;
        private bool _firstTime = true;

        public RegBiblePreferencesPage()
        {
            InitializeComponent();

            var messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Messages are delivered on the main thread so the popup can be added to MainGrid. The
            // token is kept in a field so the subscription lives as long as the page.
            _loadingMessageToken = messenger.SubscribeOnMainThread<LoadingPopupMessage>(message =>
            {
                ShowHideLoading(message);
            });

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var viewModel = this.BindingContext.DataContext as RegBiblePreferencesViewModel;
            if (viewModel != null)
            {
                if (!viewModel.Initialized)
                {
                    var loadingMessage = new LoadingPopupMessage(this);
                    loadingMessage.ShowIt = true;
                    ShowHideLoading(loadingMessage);
                }
            }

            if (_firstTime)
            {
                // Count - 2 is the entry just below this page. For example, a stack of [Login,
                // Registration] gives index 0, so the LoginPage there is dropped.
                RemovePageConditional<LoginPage>(Navigation.NavigationStack.Count - 2);

                _firstTime = false;
            }
            else if (viewModel.RegCompleted)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    viewModel.CloseFromView();
                }
                else
                    Navigation.PopAsync();
            }
        }
        protected override void Back(object sender, EventArgs e)
        {
            if (this.BindingContext.DataContext is BaseViewModel viewModel)
            {
                viewModel.CloseCommand.Execute();
            }
        }

        void ShowHideLoading(LoadingPopupMessage m)
        {
            if (!m.ShowIt)
            {
                _lp.Close();
            }
            else
            {
                // The same popup instance is reused for every show.
                this.MainGrid.Children.Add(_lp);
                _lp.Show();
            }
        }


        public void RemovePageConditional<T>(int index)
        {
            // The work runs later on the main thread, so the stack and index are checked inside
            // the callback. A negative index, as when this page is alone on the stack, removes
            // nothing.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Navigation.NavigationStack.Count > 1 &&
                    index >= 0 &&
                    Navigation.NavigationStack[index] is T)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[index]);
                }
            });
        }
    }
}
