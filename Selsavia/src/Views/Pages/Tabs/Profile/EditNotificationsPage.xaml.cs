/*
 * Shows or hides one reusable loading popup whenever a loading message arrives through the
 * MvvmCross messenger, with the handler run on the main thread so it can change the page's layout.
 */
namespace Selsavia.Views.Pages.Tabs.Profile
{
	using global::System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using MvvmCross.Base;
	using MvvmCross.Forms.Views;
	using MvvmCross.Localization;
	using MvvmCross.Plugin.Messenger;
	using MvvmCross.ViewModels;
	using Xamarin.Essentials;
		using Core.Messages;
	using Popups;

	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditNotificationsPage: BasePage
	{
		/// <summary>
		/// The messenger subscription lasts only while this token is still referenced, so it is
		/// kept in a field for the page's lifetime.
		/// </summary>
		private readonly MvxSubscriptionToken _loadingMessageToken;
        private LoadingPopup _lp = new LoadingPopup();
        
        
        public EditNotificationsPage ()
		{
			InitializeComponent ();
			var messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
			// Main-thread delivery lets the handler modify MainGrid even when the message is
			// published from a background thread.
			_loadingMessageToken = messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);
        }

        private void ShowHideLoading(LoadingPopupMessage m)
        {
            if (m.ShowIt)
            {
                MainGrid.Children.Add(_lp);
                _lp.Show();
            }
            else
            {
                // Hiding only closes the popup; it stays among MainGrid's children.
                _lp.Close();
            }
        }
    }
}
