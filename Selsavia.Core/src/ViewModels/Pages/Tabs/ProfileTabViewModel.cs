/*
 * Drives the profile tab. It shows the signed-in user's name or a guest label, lets the user pick
 * the app language and a Bible translation, and shows reading-streak figures. The constructor
 * subscribes to AchievementsUpdatedMessage and then starts Init without awaiting it. Init loads
 * every Bible, builds a language list with English and Spanish first, and asks the activity
 * repository to update achievements. The streak labels show a placeholder until the message
 * handler fills them in. ViewAppearing raises every property again and retries Init while the
 * library is still unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels.Bible;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.ViewModels.Pages.Tabs
{
	public class ProfileTabViewModel : BaseTabbedViewModel
	{
        ILanguageConverter _langConverter;
        ILocalPropertiesService _localPropertiesService;
        private readonly IBibleRepo _bibleRepo;
        private IMvxMessenger _messenger;
        private IUserActivityRepository _userActivityRepo;
        /// <summary>
        /// The token is kept in a field because MvvmCross messenger subscriptions are weak by
        /// default. Without a stored token, the subscription can be collected and
        /// OnAchievementsUpdated would stop firing.
        /// </summary>
        readonly MvxSubscriptionToken _userAchievementsUpdatedMessage;
        /// <summary>
        /// This is a second converter field with its own constructor parameter. The streak labels
        /// use this one, while FullName uses _langConverter.
        /// </summary>
        ILanguageConverter _languageConverter;

        /// <summary>
        /// Each read builds a new array. A picked name reaches SetLanguageSelected through
        /// SelectedLanguage exactly as written here.
        /// </summary>
        public string[] Languages => new string[] {
            "English","Chinese","Spanish","Arabic","Portuguese","Indonesian / Malaysian","French","Japanese","Russian","German"
        };

        string _selectedLanguage;
        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set {
                SetProperty(ref _selectedLanguage, value);

                // A null or empty value is stored but not persisted. Any other value is saved, and
                // navigation restarts through ResetStart.
                if(!string.IsNullOrEmpty(_selectedLanguage))
                {
                    _localPropertiesService.SetLanguageSelected(_selectedLanguage);
                    _navigationController.ResetStart();
                }
            }
        }

        Language[] _biblelanguages;
        public Language[] BibleLanguages
        {
            get
            {
                return _biblelanguages;
            }
            set
            {
                SetProperty(ref _biblelanguages, value);
            }
        }

        Language _selectedBibleLanguage;
        public Language SelectedBibleLanguage
        {
            get { return _selectedBibleLanguage; }
            set
            {
                SetProperty(ref _selectedBibleLanguage, value);
                // This needs FullBibleLibrary to be loaded by Init and a non-null language.
                // Matching is by language Id: picking a language with Id 3 keeps only the Bibles
                // whose Language.Id is 3.
                BibleLibrary = FullBibleLibrary.Where(b => b.Language.Id == _selectedBibleLanguage.Id).ToArray();
            }
        }

        /// <summary>
        /// This stays null until Init's GetBibles call completes. ViewAppearing uses the null to
        /// decide whether to run Init again.
        /// </summary>
        public Bible.Bible[] FullBibleLibrary { get; set; }
        Bible.Bible[] _bibleLibrary;
        public Bible.Bible[] BibleLibrary
        {
            get 
            {
                return _bibleLibrary;
            }
            set
            {
                SetProperty(ref _bibleLibrary, value);
            }
        }

        Bible.Bible _bibleSelected;
        public Bible.Bible BibleSelected
        {
            get 
            { 
                return _bibleSelected; 
            }
            set 
            {
                SetProperty(ref _bibleSelected, value);
                // The choice is persisted only when HomeTabViewModel.Instance exists and the value
                // is not null. The Bible's script direction is saved as the flow direction before
                // its Id, and then navigation restarts.
                if (HomeTabViewModel.Instance != null && BibleSelected != null)
                {

                    _localPropertiesService.SetFlowDirection(BibleSelected.Language.ScriptDirection);
                    _localPropertiesService.SetBibleSelected(BibleSelected.Id);
                    _navigationController.ResetStart();
                }
            }
        }

        public string FullName
        {
            get
            {
                // This is read-only and computed from the cloud service on each read. A bound view
                // sees a login or logout only after RaiseAllPropertiesChanged runs.
                if (_cloudService.LoggedUser == null)
                {
                    return _langConverter.Convert("lblGuest");
                }
                else
                {
                    return _cloudService.LoggedUser.FirstName + " " + _cloudService.LoggedUser.Surname;
                }
            }
        }

        public string FullNameInitial
        {
            get
            {
                // With no user or an empty first name the result is "?". Otherwise it is the first
                // character of the first name, so a name starting with K gives "K".
                if (_cloudService.LoggedUser == null || string.IsNullOrEmpty(_cloudService.LoggedUser.FirstName))
                {
                    return "?";
                }
                else
                {
                    return _cloudService.LoggedUser.FirstName[0].ToString();
                }
            }
        }

        string _testresult = "";
        public string TestResult 
        {
            get 
            {
                return _testresult;
            }
            set 
            {
                SetProperty(ref _testresult, value);
            }
        }

        string _longestStreak = "";
        public string LongestStreak
        {
            get
            {
                return _longestStreak;
            }
            set
            {
                SetProperty(ref _longestStreak, value);
            }
        }

        string _currentStreak = "";
        public string CurrentStreak
        {
            get
            {
                return _currentStreak;
            }
            set
            {
                SetProperty(ref _currentStreak, value);
            }
        }

        public override string AnalyticsScreenName { get { return "ProfileTab"; } }

        #region Commands
        public IMvxCommand TestAuthCommand { get; set; }
		public IMvxCommand DeleteAccountCommand { get; set; }
		public IMvxCommand SignupCommand { get; set; }
		public IMvxCommand LoginCommand { get; set; }
        public IMvxCommand LogoutCommand { get; set; }
        public IMvxCommand EditProfileCommand { get; set; }
        public IMvxCommand AppLanguageCommand { get; set; }
		public IMvxCommand ChangeBibleCommand { get; set; }
        public IMvxCommand AboutCommand { get; set; }
        public IMvxCommand ChangeContactCommand { get; set; }
        public IMvxCommand ChangeNotificationCommand { get; set; }
        #endregion


        public ProfileTabViewModel(
            ILanguageConverter langConverter,
			ICloudService cloudService,
            IBibleRepo bibleRepo,
            ILocalPropertiesService localPropertiesService,
			INavigationController nav,
			IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IUserActivityRepository userActivityRepo,
            IMvxMessenger messenger,
            ILanguageConverter languageConverter) 
			: base(cloudService, nav, logProvider, navigationService)
        {
            _langConverter = langConverter;
			_bibleRepo = bibleRepo;
            _localPropertiesService = localPropertiesService;
            _userActivityRepo = userActivityRepo;
            _messenger = messenger;
            _languageConverter = languageConverter;

            TestAuthCommand = new MvxCommand(TestAuth);
			DeleteAccountCommand = new MvxCommand(DeleteAccount);
			SignupCommand = new MvxCommand(Signup);
			LoginCommand = new MvxCommand(Login);
            LogoutCommand = new MvxCommand(Logout);
            EditProfileCommand = new MvxCommand(EditProfile);
            AppLanguageCommand = new MvxCommand(EditAppLang);
			ChangeBibleCommand = new MvxCommand(EditBibleVersion);
			ChangeContactCommand = new MvxCommand(EditContactPref);
			AboutCommand = new MvxCommand(GoToWebsite);

            // The subscription is made before Init starts, so the handler is already in place when
            // Init requests an achievements update.
            _userAchievementsUpdatedMessage = _messenger.SubscribeOnMainThread<AchievementsUpdatedMessage>(OnAchievementsUpdated);
            ChangeNotificationCommand = new MvxCommand(ChangeNotifications);
            // Init is not awaited. The constructor returns at Init's first await, and
            // BibleLanguages and the streak labels are set later as the repository calls finish.
            Init();
        }
		
		public void ChangeNotifications()
		{
			_navigationController.GoToChangeNotifications();
		}

		public void EditProfile()
		{
			_navigationController.GoToEditProfile();
		}

		public void EditAppLang()
		{
			_navigationController.GoToEditAppLanguage();
		}

		public void EditBibleVersion()
		{
            _navigationController.GoToEditBibleVersion();
		}

		public void EditContactPref()
		{
            _navigationController.GoToEditContactPreference();
		}

		public void GoToWebsite()
		{
			_navigationController.GoToWebsite();
		}

		public void Signup()
		{
			_navigationController.ShowSignup();
		}

		void Login()
		{
			_navigationController.ShowLogin();
		}

		/// <summary>
		/// After the cloud logout, community group lists are told to refresh. All properties are
		/// then raised on the main thread so FullName and FullNameInitial switch to the guest
		/// values.
		/// </summary>
		async void Logout()
		{
			await _cloudService.Logout();
            _messenger.Publish(new CommunityGroupRefreshListMessage(this));
            InvokeOnMainThread(() => RaiseAllPropertiesChanged());
		}

		async void TestAuth()
		{
			try
			{
				var result = await _cloudService.CallDummyAuth();
				// Only a true result counts as authorized; false gives "ERROR", and a thrown
				// exception puts its full text into TestResult.
				if(result == true)
				{
					TestResult = "Authorized";
				}
				else
				{
					TestResult = "ERROR";
				}
			}
			catch(Exception ex)
			{
				TestResult = ex.ToString();
			}
		}

		async void DeleteAccount()
		{
			try
			{
				await _cloudService.DeleteAccount();
				// On success all properties are raised again so the name fields reflect the
				// current LoggedUser. On failure the exception text goes to TestResult.
				RaiseAllPropertiesChanged();
			}
			catch(Exception ex)
			{
				TestResult = "PROBLEM DELETING THE USER + \n" + ex.ToString();
			}
		}

		async Task Init()
		{
            FullBibleLibrary = await _bibleRepo.GetBibles();

            // This has one entry per Bible, so a language appears as often as it has Bibles,
            // sorted by name.
            var langs = FullBibleLibrary.Select(b => b.Language).OrderBy(l=>l.Name).ToList();

            var applyTopLanguages = new List<string>();
            applyTopLanguages.Add("English");
            applyTopLanguages.Add("Spanish");

            // The preferred names are walked in reverse and each one is inserted at index 0, so
            // the first name in the list ends up on top. For Bibles in German, English, Spanish
            // and English, sorting gives [English, English, German, Spanish]. Inserting Spanish
            // gives [Spanish, English, English, German, Spanish], and inserting English gives
            // [English, Spanish, English, English, German, Spanish].
            foreach(var topL in applyTopLanguages.AsEnumerable().Reverse())
            {
                if(langs.Any(l => l.Name == topL))
                {
                    var index = langs.FindIndex(l => l.Name == topL);
                    var selected = langs[index];
                    langs.Insert(0, selected);
                }
            }

            // Only the first entry for each Id is kept, so the promoted copies stay in front. The
            // example above becomes [English, Spanish, German]. Promotion matches by Name, but
            // removing repeats compares Id.
            var langChecked = new List<Language>();
            foreach (var lang in langs)
            {
                if (!langChecked.Select(l => l.Id).Contains(lang.Id))
                {
                    langChecked.Add(lang);
                }
            }

            BibleLanguages = langChecked.ToArray();

            // The update task is started and not awaited. The labels get a "...: ..." placeholder
            // until OnAchievementsUpdated replaces them.
            var microTask = _userActivityRepo.UpdateUserAchievements();
            LongestStreak = _languageConverter.Convert("lblAchievementsLongestStreak") + ": ...";
            CurrentStreak = _languageConverter.Convert("lblAchievementsCurrentStreak") + ": ...";
        }

        public override void ViewAppearing()
        {
            // This runs before the Init check so name and language bindings refresh on every
            // appearance, even when nothing is reloaded.
            RaiseAllPropertiesChanged();
            if (FullBibleLibrary == null)
            {
                Init();
            }
        }

        void OnAchievementsUpdated(AchievementsUpdatedMessage obj)
        {
            var achivements = obj.Achievements;
            // The label, count and unit are built as label + ": " + count + " " + unit. Only a
            // count of exactly 1 uses the singular unit: 1 gives "…: 1 " plus lblAchievementsDay,
            // while 0 or 5 use lblAchievementsDays.
            LongestStreak = _languageConverter.Convert("lblAchievementsLongestStreak") + ": " + achivements.LongestStreak.ToString() + " ";
            LongestStreak += achivements.LongestStreak != 1 ? _languageConverter.Convert("lblAchievementsDays") : _languageConverter.Convert("lblAchievementsDay");

            CurrentStreak = _languageConverter.Convert("lblAchievementsCurrentStreak") + ": " + achivements.CurrentStreak.ToString() + " ";
            CurrentStreak += achivements.CurrentStreak != 1 ? _languageConverter.Convert("lblAchievementsDays") : _languageConverter.Convert("lblAchievementsDay");
        }
    }
}
