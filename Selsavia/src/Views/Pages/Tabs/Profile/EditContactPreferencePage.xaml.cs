/*
 * Shows and hides a loading popup on this page whenever a LoadingPopupMessage arrives through the
 * MvvmCross messenger. The constructor subscribes, and each message either places the popup in
 * MainGrid and shows it or closes it.
 */
using Selsavia.Core.Messages;
using Selsavia.Views.Popups;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditContactPreferencePage : BasePage
    {
        /// <summary>
        /// Kept in a field because MvvmCross messenger subscriptions are weak by default and end
        /// once their token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _loadingMessageToken;

        LoadingPopup _lp = new LoadingPopup();

        public EditContactPreferencePage()
        {
            InitializeComponent();

            var loadingMessenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // Main-thread delivery lets the handler change MainGrid's children and the popup
            // directly.
            _loadingMessageToken = loadingMessenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);
        }

        void ShowHideLoading(LoadingPopupMessage m)
        {
            if (m.ShowIt)
            {
                MainGrid.Children.Add(_lp);
                _lp.Show();
            }
            else
            {
                _lp.Close();
            }
        }
    }
}
