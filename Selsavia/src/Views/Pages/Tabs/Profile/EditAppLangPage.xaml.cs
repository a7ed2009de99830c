/*
 * Shows or hides a loading popup on this page in response to loading messages. The constructor
 * subscribes to those messages, and each one adds the popup to the main grid and shows it, or
 * closes it.
 */
using Selsavia.Core.Messages;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAppLangPage : BasePage
    {
        /// <summary>
        /// Keeping the token keeps the subscription alive, since the messenger drops a subscription
        /// once its token is no longer referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _loadingMessageToken;
        /// <summary>
        /// The same popup instance is reused for every show and close.
        /// </summary>
        private LoadingPopup _lp = new LoadingPopup();

        //***********************
        // Construct
        //***********************
        public EditAppLangPage()
        {
            InitializeComponent();

            IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The handler runs on the main thread because it changes the visual tree.
            _loadingMessageToken = _messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);
        }


        //***********************
        // Methods
        //***********************
        private void ShowHideLoading(LoadingPopupMessage message)
        {
            if (message.ShowIt)
            {
                MainGrid.Children.Add(_lp);
                _lp.Show();
            }
            else
                _lp.Close();
        }
    }
}
