/*
 * Serves as the Xamarin.Forms application object: it tracks network access, publishes lifecycle
 * messages through the MvvmCross messenger, registers app links and routes incoming deep links.
 * The static StartedOffline flag is shared by the constructor, the connectivity handler and
 * OnResume. It records that internet access was missing, so a later return of access can trigger a
 * cloud login. The connectivity subscription made in the constructor is removed in OnSleep and
 * added again in OnResume.
 */
using System;
using System.Threading.Tasks;
using Selsavia.Core;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Utility;
using Selsavia.Converters;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Forms.Core;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selsavia.CommonDatas.Enums;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Selsavia
{
    public partial class App : MvxFormsApplication
    {
        internal const string AppLinkOpenAppUri = "https://open.scripture-app.example/app/";
        /// <summary>
        /// The query marker is part of this constant, so comparisons strip it with
        /// RemoveQueryStringFromUri before matching.
        /// </summary>
        internal const string AppLinkCommunityInviteUri = "https://open.scripture-app.example/app/communityinvite?id";

        #region Open_Link
        private AppLinkEntry _appLinkOpenApp;
        private AppLinkEntry _appLinkCommunityInvite;
        #endregion Open_Link
        private IMvxMessenger _messenger;
        /// <summary>
        /// Set to true when the app launches without internet or loses it later; ConnectionChanged
        /// reads it to decide whether to log in again once internet returns.
        /// </summary>
        public static bool StartedOffline { get; set; }

		public static int TabBarHeight { get; set; }

        public static void ProcessAppLinkRequestReceived(Uri uri)
        {
            try
            {
                // Query removed and slashes trimmed at both ends, so a link with or without a
                // trailing slash matches the constants trimmed the same way.
                var uriStr = uri.ToString().RemoveQueryStringFromUri().Trim('/');
                var data = uri.ToString().ExtractQueryStringFromUri();

                // A plain open-app link needs nothing beyond the app coming to the front.
                if (uriStr.Equals(AppLinkOpenAppUri.Trim('/')))
                    return;

                if (uriStr.Equals(AppLinkCommunityInviteUri.RemoveQueryStringFromUri().Trim('/')))
                {
                    // If the extracted query is id=42, inviteid becomes 42.
                    var inviteid = data.Replace("id=", string.Empty);
                    // The invitation is stored and the community tab shown off the calling thread;
                    // HandleDeepLink reports its own exceptions.
                    Task.Run(() => ((App)Current).HandleDeepLink(inviteid));
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center instead of thrown back into the platform's
                // link callback.
                Crashes.TrackError(ex);
            }
        }
        public App()
		{
			InitializeComponent();

			// Inicialize Online/Offline Connection Control Config
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				StartedOffline = true;
			}
			else
			{
				StartedOffline = false;
			}
			// Removed in OnSleep and added back in OnResume, so the handler stays attached once at
			// most.
			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
		}

		void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			ConnectionChanged(e.NetworkAccess == NetworkAccess.Internet);
		}

		/// <summary>
		/// Regaining internet acts only if the app had been offline; losing it just sets the flag.
		/// </summary>
		void ConnectionChanged(bool hasInternetConnection)
		{
			if (hasInternetConnection)
			{
				// Has internet connection
				if (StartedOffline)
				{
					// Trigger connection as online
					// resolve the interface to the azure cloud service
					var azureService = Mvx.IoCProvider.Resolve<ICloudService>();
					var localPropertiesService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();

					// Verify if there is a logged user from device and login automatically in cloud service
					if (localPropertiesService.IsLoggedUser())
						azureService.LoginAsync();
					else
						azureService.LoggedUser = null;
				}
			}
			else
			{
				StartedOffline = true;
			}
		}

		protected override void OnStart()
		{
            FireAppEventChanged(AppLifecycleEventType.Start);
			// App Center secrets for both platforms are joined into one keyed string; Analytics
			// and Crashes start with it.
			AppCenter.Start("ios=" + Constants.AppCenterIOSApp
								+ ";android=" + Constants.AppCenterAndroidApp,
							  typeof(Analytics), typeof(Crashes));
            var userActivity = Mvx.IoCProvider.Resolve<IUserActivityRepository>();
            userActivity.UpdateUserActivity(UserActivityAction.App_open);

            var converter = new LanguageConverter();
            // Title and Description both use the same localized key.
            _appLinkOpenApp = new AppLinkEntry
            {
                AppLinkUri = new Uri(AppLinkOpenAppUri),
                Title = converter.Convert("deepLinkOpenAppTitle"),
                Description = converter.Convert("deepLinkOpenAppTitle"),
                IsLinkActive = true,
            };

            _appLinkCommunityInvite = new AppLinkEntry
            {
                AppLinkUri = new Uri(AppLinkCommunityInviteUri),
                Title = converter.Convert("deepLinkCommunityInvitationTitle"),
                Description = converter.Convert("deepLinkCommunityInvitationTitle"),
                IsLinkActive = true,
            };

            Application.Current.AppLinks.RegisterLink(_appLinkOpenApp);
            Application.Current.AppLinks.RegisterLink(_appLinkCommunityInvite);
        }

		protected override void OnSleep()
		{
			Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            FireAppEventChanged(AppLifecycleEventType.Sleep);
			base.OnSleep();
		}

		protected override void OnResume()
		{
			// Connectivity changes during sleep go unseen because the handler is detached, so the
			// state is checked here directly.
			if (StartedOffline && Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				ConnectionChanged(true);
			}

			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            FireAppEventChanged(AppLifecycleEventType.Resume);
			base.OnResume();
			// Each resume counts as an app open, as in OnStart.
			var userActivity = Mvx.IoCProvider.Resolve<IUserActivityRepository>();
			userActivity.UpdateUserActivity(UserActivityAction.App_open);
		}

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
            // The base handling runs first, then the shared static routine that parses the link.
            ProcessAppLinkRequestReceived(uri);
        }

        private void FireAppEventChanged(AppLifecycleEventType appEvent)
        {
            try
            {
                // The messenger is resolved on the first lifecycle event and cached for later
                // ones.
                if (_messenger == null)
                {
                    _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                }

                // Publishes with the app as sender, so subscribers receive Start, Sleep or Resume.
                _messenger.Publish(new AppLifecycleEventChangedMessage(this) { AppEvent = appEvent });
            }
            catch (Exception)
            {
            }
        }
    }
}
