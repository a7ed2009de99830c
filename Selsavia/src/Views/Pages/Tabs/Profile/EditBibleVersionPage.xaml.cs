/*
 * Shows or hides one shared loading popup on this page whenever a LoadingPopupMessage arrives
 * through the MvvmCross messenger, handling it on the main thread.
 */
using Selsavia.Core.Messages;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs.Profile {
    public partial class EditBibleVersionPage : BasePage {
        private readonly MvxSubscriptionToken _loadingMessageToken;

        public EditBibleVersionPage() {
            InitializeComponent();

            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The token is kept in a field because MvvmCross subscriptions are weak by default and
            // end once the token is collected.
            _loadingMessageToken = messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);
        }

        readonly LoadingPopup _lp = new LoadingPopup();
        private void ShowHideLoading(LoadingPopupMessage m) {
            if (m.ShowIt) {
                // Showing adds the same popup instance to MainGrid; hiding only closes it.
                MainGrid.Children.Add(_lp);
                _lp.Show();
            }
            else {
                _lp.Close();
            }
        }
    }
}
