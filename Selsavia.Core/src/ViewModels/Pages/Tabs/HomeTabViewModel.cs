using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Repositories;
using Selsavia.Core.Utility;
using Selsavia.Core.ViewModels.Bible;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Selsavia.Core.ViewModels.Popup;
using System.Timers;

namespace Selsavia.Core.ViewModels.Pages.Tabs
{
    /// <summary>
    /// View model of the home tab; the base class supplies the cloud service, navigation
    /// controller, logging and the login state read through IsUserLoggedIn.
    /// </summary>
    public class HomeTabViewModel : BaseTabbedViewModel
    {
        readonly ILanguageConverter _languageConverter;
        readonly ILocalPropertiesService _localPropertiesService;
        readonly IBibleRepo _bibleRepo;
        readonly IRecordedVideoRepo _recordedVideoRepo;
        readonly IMvxMessenger _messenger;
        /// <summary>
        /// Kept in fields because MvvmCross messenger subscriptions last only while their tokens
        /// stay referenced; dropping these would silently end the resume and login refreshes.
        /// </summary>
        readonly MvxSubscriptionToken _appEventToken, _userloggedInEventToken;
        /// <summary>
        /// Repository day (with tester offset) at the start of the last Init; Refresh compares
        /// against it to decide whether the reading is stale.
        /// </summary>
        DateTime _today;
        Reading _reading;
        /// <summary>
        /// Link returned by GetYouVersionLink for the current Bible's DblId; an empty or null value
        /// hides the link through ShowYouVersionLink.
        /// </summary>
        string _youVersionLink;
        /// <summary>
        /// Filled on every ViewAppeared; the see and discard popup commands act on this snapshot,
        /// not on a fresh query.
        /// </summary>
        List<Models.RecordedVideo> _unUploadedVideos;
        Bible.Bible _bible;
        /// <summary>
        /// Only read when IsInUiTest is true, replacing the selected Bible's id when the day's
        /// verse is fetched.
        /// </summary>
        public string UiTestBibleId;
        public bool IsInUiTest;

        /// <summary>
        /// Points at the most recently constructed instance; each construction overwrites it.
        /// </summary>
        public static HomeTabViewModel Instance { get; private set; }

        public HomeTabViewModel(ILanguageConverter languageConverter,
                                ICloudService cloudService,
                                IBibleRepo bibleRepo,
                                ILocalPropertiesService localPropertiesService,
                                INavigationController nav,
                                IMvxLogProvider logProvider,
                                IMvxNavigationService navigationService,
                                IMvxMessenger messenger,
                                IRecordedVideoRepo recordedVideoRepo) :
            base(cloudService, nav, logProvider, navigationService)
        {
            Instance = this;
            _languageConverter = languageConverter;
            _localPropertiesService = localPropertiesService;
            _bibleRepo = bibleRepo;
            _recordedVideoRepo = recordedVideoRepo;

            // The background image is chosen once per instance, not on each appearance.
            TopBarSource = GetTopImage();

            _messenger = messenger;
            // Main-thread delivery lets the handlers set bound properties and start Init without
            // marshalling.
            _appEventToken = _messenger.SubscribeOnMainThread<AppLifecycleEventChangedMessage>(OnAppEvent);
            _userloggedInEventToken = _messenger.SubscribeOnMainThread<UserLoggedInEventMessage>(OnUserLoggedInEvent);

            // The Can... predicates passed here all return true, so these commands are never
            // disabled.
            AlternateSelectedCommand = new MvxCommand<Bible.Bible>(OnSelectAlternateVersion, CanSelectAlternateVersion);
            RefreshCommand = new MvxCommand(OnRefresh, CanRefresh);
            
            OpenUrlCommand = new MvxCommand<string>(OnOpenUrl, CanOpenUrl);

            OpenBibleOnWebCommand = new MvxCommand(OnOpenBibleOnWeb, CanOpenBibleOnWeb);

            SignupCommand = new MvxCommand(Signup);
            LoginCommand = new MvxCommand(Login);

            OpenSavedVideoCommand = new MvxCommand(OpenSavedVideo);
            DiscardSavedVideoCommand = new MvxCommand(DiscardSavedVideo);

            MainTitle = _languageConverter.Convert("lblAugUpdateSpeakWords");

            // Init returns a Task that is not awaited, so the constructor finishes while the Bible
            // and verse are still loading with IsLoading set to true.
            Init();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // _isLoggingIn is set by Signup or Login; once the user comes back logged in, the
            // recording screen they originally asked for is opened and the flag is cleared so it
            // happens only once.
            if (_isLoggingIn && IsUserLoggedIn)
            {
                _isLoggingIn = false;
                _navigationController.ShowRecord();
            }
            // Queried on every appearance, so the popup below shows again each time the tab
            // appears while any unuploaded video remains.
            _unUploadedVideos = _recordedVideoRepo.GetUnUploadedVideos();

            if (_unUploadedVideos.Any())
            {
                // The first button runs OpenSavedVideoCommand and the second
                // DiscardSavedVideoCommand; both act only on the first video in the list.
                _messenger.Publish(new BooleanChoosePopupMessage(this,
                        new BooleanChoosePopupViewModel(_languageConverter.Convert("lblUnUploadedVideoTitle"),
                                              _languageConverter.Convert("lblUnUploadedVideoMessage"),
                                              _languageConverter.Convert("btnSeeVideo"),
                                              _languageConverter.Convert("btnDiscardVideo"),
                                              OpenSavedVideoCommand,
                                              DiscardSavedVideoCommand))
                { Context = MessageContext.HomePage });
            }
        }

        protected override void OnStartRecord()
        {
            // Anonymous users get a sign-up or login choice instead of the recorder; either choice
            // sets _isLoggingIn so ViewAppeared can resume the recording flow afterwards.
            if (IsUserLoggedIn)
            {
                _navigationController.ShowRecord();
            }
            else
            {
                _messenger.Publish(new BooleanChoosePopupMessage(this,
                        new BooleanChoosePopupViewModel(_languageConverter.Convert("lblRegNeededTitle"),
                                              _languageConverter.Convert("lblRegNeededContent"),
                                              _languageConverter.Convert("btnSignUp"),
                                              _languageConverter.Convert("btnAlreadySignIn"),
                                              SignupCommand,
                                              LoginCommand))
                { Context = MessageContext.HomePage });
            }
        }

        private MvxCommand SignupCommand { get; set; }
        private MvxCommand LoginCommand { get; set; }
        private MvxCommand OpenSavedVideoCommand { get; set; }
        private MvxCommand DiscardSavedVideoCommand { get; set; }
        /// <summary>
        /// True between starting sign-up or login and the first ViewAppeared that sees a logged-in
        /// user.
        /// </summary>
        bool _isLoggingIn;

        public void Signup()
        {
            _isLoggingIn = true;
            _navigationController.ShowSignup();
        }

        private void Login()
        {
            _isLoggingIn = true;
            _navigationController.ShowLogin();
        }

        private void OpenSavedVideo()
        {
            // Guards against an empty snapshot; with several unuploaded videos only the first is
            // opened for review.
            if (_unUploadedVideos.Any())
            {
                _navigationController.ShowReview(_unUploadedVideos.FirstOrDefault());
            }
        }

        private void DiscardSavedVideo()
        {
            if (_unUploadedVideos.Any())
            {
                // Deletes only the first video; _unUploadedVideos is not updated here and is
                // reloaded on the next ViewAppeared.
                _recordedVideoRepo.DeleteVideoData(_unUploadedVideos.FirstOrDefault());

            }
        }

        private void OnAppEvent(AppLifecycleEventChangedMessage obj)
        {
            // Only Resume triggers a refresh; every other lifecycle event is ignored.
            switch (obj.AppEvent)
            {
                case AppLifecycleEventType.Resume:
                    Refresh();
                    break;
            }
        }

        private void OnUserLoggedInEvent(UserLoggedInEventMessage obj)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Re-initialises only when the day moved, for example when the app resumes after
            // midnight; a resume on the same day keeps the current reading without a repository
            // round trip.
            if (_today != _bibleRepo.TodayWithTesterOffset()) {
                Init();
            }
        }

        private string GetTopImage()
        {
            // Random.Next excludes its upper bound, so imageNumber is 1, 2 or 3, yielding
            // TopImage1.png to TopImage3.png.
            var imageNumber = new Random().Next(1, 4);
            return "TopImage" + imageNumber.ToString() + ".png";
        }

        public Bible.Bible Bible
        {
            get
            {
                return _bible;
            }
            set
            {
                SetProperty(ref _bible, value);
            }
        }

        private string _verses = "";
        public string Verses
        {
            get
            {
                return _verses;
            }
            set
            {
                SetProperty(ref _verses, value);
                // Bindings on IsLoading are re-notified whenever the verse text changes, even
                // though IsLoading itself is not changed here.
                RaisePropertyChanged(() => IsLoading);
            }
        }

        private string _copyright = "";
        public string Copyright
        {
            get
            {
                return _copyright;
            }
            set
            {
                SetProperty(ref _copyright, value);
            }
        }

        private List<Bible.Bible> _alternateVersions;
        public List<Bible.Bible> AlternateVersions
        {
            get
            {
                return _alternateVersions;
            }
            set
            {
                SetProperty(ref _alternateVersions, value);
                RaisePropertyChanged(() => AlternateVersionsAvailable);
            }
        }

        public bool AlternateVersionsAvailable
        {
            get
            {
                // The alternatives are offered only with a non-empty list and while a version or
                // API error is shown; a successful reading hides them even if the list is still
                // set from an earlier failure.
                return AlternateVersions != null
                    && AlternateVersions.Any()
                    && (IsVersionErrorVisible || IsApiErrorVisible);
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        public bool ShowWebView
        {
            get
            {
                // The passage view needs non-empty verse content and no error state; every error
                // branch in Init sets placeholder HTML on Verses, but this check looks at the
                // reading itself, so the placeholder is never shown through it.
                return _reading?.Verse?.Content != null && _reading?.Verse?.Content != ""
                        && !IsVersionErrorVisible
                        && !IsApiErrorVisible
                        && !IsPlanErrorVisible;
            }
        }

        public bool ShowYouVersionLink
        {
            get
            {
                return ShowWebView
                    && !string.IsNullOrEmpty(_youVersionLink);
            }
        }

        public bool IsVersionErrorVisible
        {
            get
            {
                // The status is compared with the null-conditional, but the leading null check
                // already makes a null reading yield false.
                return _reading != null && _reading?.Status == VerseStatus.NotInBibleVersion;
            }
        }

        public bool IsPlanErrorVisible
        {
            get
            {
                // The plan error appears only from a fixed cutoff date onward (in repository
                // time); before it, a reading outside the plan shows the countdown instead, see
                // IsCountdownVisible.
                return _reading != null
                    && _reading?.Status == VerseStatus.NotInReadingPlan
                    && _bibleRepo.TodayWithTesterOffset() >= new DateTime(2020, 1, 1);
            }
        }

        public bool IsCountdownVisible
        {
            get
            {
                // Depends only on the repository's day, not on the reading status, so the
                // countdown flag is true before the cutoff whatever the reading is.
                return _bibleRepo.TodayWithTesterOffset() < new DateTime(2020, 1, 1);
            }
        }

        public bool IsApiErrorVisible
        {
            get
            {
                // Catches every status other than the three handled ones, which includes the
                // GeneralError set by the catch block in Init.
                return _reading != null
                    && _reading?.Status != VerseStatus.OK
                    && _reading?.Status != VerseStatus.NotInBibleVersion
                    && _reading?.Status != VerseStatus.NotInReadingPlan;
            }
        }

        private string _bibleAbr;
        public string BibleAbr
        {
            get
            {
                return _bibleAbr;
            }
            set
            {
                SetProperty(ref _bibleAbr, value);
            }

        }

        private string _bibleTitle;
        public string BibleTitle
        {
            get
            {
                return _bibleTitle;
            }
            set
            {
                SetProperty(ref _bibleTitle, value);
            }
        }

        /// <summary>
        /// Fixed name under which this screen is reported to analytics.
        /// </summary>
        public override string AnalyticsScreenName
        {
            get
            {
                return "HomeTabPassage";
            }
        }

        /// <summary>
        /// Every loading path ends here: it resolves the selected Bible, fetches today's reading,
        /// fills the display properties for the resulting status, and raises change notifications
        /// for the computed flags, which have no setters of their own.
        /// </summary>
        public async Task Init()
        {
            IsLoading = true;
            // Stamped before any await so a Refresh arriving during the load compares against the
            // day being loaded, not the previous one.
            _today = _bibleRepo.TodayWithTesterOffset();
            try
            {
                // The Bible id stored in local properties decides which version is loaded;
                // OnSelectAlternateVersion writes it before calling Init.
                Bible = await _bibleRepo.GetBible(_localPropertiesService.GetBibleSelected());
                if (IsInUiTest)
                {
                    // In UI tests the verse comes from the test's Bible id, while Bible, its
                    // abbreviation and the web link still come from the stored selection.
                    _reading = await _bibleRepo.GetTodaysVerse(UiTestBibleId);
                }
                else
                {
                    _reading = await _bibleRepo.GetTodaysVerse(Bible?.Id);
                }

                _youVersionLink = _bibleRepo.GetYouVersionLink(Bible?.DblId);
                // A null reading or an OK reading without a Verse throws here or below and lands
                // in the catch block as a general error.
                switch (_reading.Status)
                {
                    case VerseStatus.OK:

                        // If the first verse has a header, the header becomes the title and the
                        // reference moves into BibleAbr; with no header the reference is the
                        // title.
                        string h = BibleHtmlUtils.GetHeaderFirstVerse(_reading.Verse.Content);

                        if (h == null || h == "")
                        {
                            BibleTitle = _reading.Verse.Reference;
                            BibleAbr = "";
                        }
                        else
                        {
                            BibleTitle = h;
                            BibleAbr = _reading.Verse.Reference + " ";
                        };
                        // Example: header "Love", reference "John 3:16", abbreviation "ABC" give
                        // title "Love" and BibleAbr "John 3:16 (ABC)"; with no header, title "John
                        // 3:16" and BibleAbr "(ABC)". A null Bible concatenates as empty, giving
                        // "()".
                        BibleAbr = BibleAbr + "(" + Bible?.Abbreviation + ")";

                        Verses = _reading.Verse.Content;
                        Copyright = _reading.Verse.Copyright;
                        break;
                    case VerseStatus.NotInBibleVersion:
                        // A single space rather than an empty string is used for the error titles.
                        BibleTitle = " ";
                        BibleAbr = " ";
                        Verses = "<p class='pm'>No verse to display.</p>";
                        Copyright = "";
                        // At most three cached Bibles that do have today's passage are offered; a
                        // null result from the repository leaves AlternateVersions null, which
                        // hides the choice.
                        AlternateVersions = _bibleRepo.GetTodaysCachedPassageBibles()?.Take(3).ToList();
                        break;
                    case VerseStatus.NotInReadingPlan:
                        BibleTitle = "Bible 2020";
                        BibleAbr = " ";
                        Verses = "<p class='pm'>No verse to display.</p>";
                        Copyright = "";
                        // Only this status starts the countdown; repeated Init calls do not stack
                        // timers because StartStopCountdownTimer creates one only when none
                        // exists.
                        StartStopCountdownTimer();
                        break;
                    case VerseStatus.GeneralError:
                        BibleTitle = " ";
                        BibleAbr = " ";
                        Verses = "<p class='pm'>No verse to display.</p>";
                        Copyright = "";
                        AlternateVersions = _bibleRepo.GetTodaysCachedPassageBibles()?.Take(3).ToList();
                        break;
                }
            }
            catch (Exception)
            {
                // Any failure, including repository exceptions and a missing verse, is shown as a
                // general error with the same placeholder text and alternate versions as the
                // GeneralError status.
                _reading = new Reading { Status = VerseStatus.GeneralError };
                BibleTitle = " ";
                BibleAbr = " ";
                Verses = "<p class='pm'>No verse to display.</p>";
                Copyright = "";
                AlternateVersions = _bibleRepo.GetTodaysCachedPassageBibles()?.Take(3).ToList();
            }

            // The flags below are computed from _reading and the current day, so bindings learn of
            // their new values only through these explicit notifications.
            RaisePropertyChanged(() => IsLoading);
            RaisePropertyChanged(() => ShowWebView);
            RaisePropertyChanged(() => ShowYouVersionLink);
            RaisePropertyChanged(() => IsApiErrorVisible);
            RaisePropertyChanged(() => IsPlanErrorVisible);
            RaisePropertyChanged(() => IsVersionErrorVisible);
            RaisePropertyChanged(() => AlternateVersionsAvailable);
            RaisePropertyChanged(() => IsCountdownVisible);
            // Cleared last, after all flags are announced, so the view leaves its loading state
            // with consistent values.
            IsLoading = false;
        }

        bool CanSelectAlternateVersion(Bible.Bible selectedBible = null)
        {
            return true;
        }

        /// <summary>
        /// The selected Bible's script direction and id are saved before Init, because Init reads
        /// the selection back from local properties; a null selection does nothing.
        /// </summary>
        void OnSelectAlternateVersion(Bible.Bible selectedBible = null)
        {
            if (selectedBible != null)
            {
                _localPropertiesService.SetFlowDirection(selectedBible.Language.ScriptDirection);
                _localPropertiesService.SetBibleSelected(selectedBible.Id);
                Init();
            }
        }

        private bool CanRefresh()
        {
            return true;
        }

        private void OnRefresh() 
        {
            // Reloads unconditionally, unlike Refresh, which reloads only when the day changed.
            Init();
        }

        private bool CanOpenUrl(string Url)
        {
            return true;
        }

        private void OnOpenUrl(string Url)
        {
            // The returned Task is not awaited; the URL opens in the platform's preferred in-app
            // or system browser.
            Browser.OpenAsync(Url, BrowserLaunchMode.SystemPreferred);
        }

        private bool CanOpenBibleOnWeb()
        {
            return true;
        }

        private void OnOpenBibleOnWeb()
        {
            // The analytics event is logged before navigation, so it is recorded even when
            // _youVersionLink is empty.
            this.LogEvent("HomeTabPassage_ReadFullChapterClicked");
            _navigationController.GoToBibleOnWeb(_youVersionLink);
        }

        public MvxCommand<Bible.Bible> AlternateSelectedCommand { get; set; }
        public MvxCommand RefreshCommand { get; set; }
        public MvxCommand<string> OpenUrlCommand { get; set; }
        public MvxCommand OpenBibleOnWebCommand { get; set; }

        /// <summary>
        /// Measured from the device clock (DateTime.Now) to a fixed cutoff, not from the
        /// tester-offset day used by the visibility flags; it turns negative after the cutoff.
        /// </summary>
        private TimeSpan CountdownTimeSpan
        {
            get
            {
                var countdown = new DateTime(2020, 1, 1);

                return countdown.Subtract(DateTime.Now);
            }
        }

        public string CountdownTimeSpanDays
        {
            get
            {
                // "D2" pads to at least two digits, so 5 days shows "05"; 100 or more days keeps
                // all digits.
                return CountdownTimeSpan.Days.ToString("D2");
            }
        }

        public string CountdownTimeSpanHours
        {
            get
            {
                return CountdownTimeSpan.Hours.ToString("D2");
            }
        }

        public string CountdownTimeSpanMinutes
        {
            get
            {
                return CountdownTimeSpan.Minutes.ToString("D2");
            }
        }

        public string CountdownTimeSpanTensSeconds
        {
            get
            {
                // Seconds are split into two characters so each digit can be shown separately; 7
                // seconds becomes "07", giving tens "0" and ones "7".
                var seconds = CountdownTimeSpan.Seconds.ToString("D2");

                return seconds[0].ToString();
            }
        }

        public string CountdownTimeSpanOnesSeconds
        {
            get
            {
                var seconds = CountdownTimeSpan.Seconds.ToString("D2");

                return seconds[1].ToString();
            }
        }

        public string CountdownTimeSpanDaysText
        {
            get
            {
                // The Russian branch picks one of three forms from the last digit and the whole
                // value: 2–4 outside the teens (3, 23) takes the "234" form, 1 outside the teens
                // (1, 21) takes the singular, and everything else (0, 5–20, 25) takes the plural.
                // Other languages use the singular only for exactly 1.
                if (_languageConverter.ActualLanguageCode == "ru")
                {
                    var days = CountdownTimeSpan.Days % 10;

                    if (days > 1 && days < 5)
                    {
                        // Values 12–14 end in 2–4 but fall in the teens, so they take the plural;
                        // the test is on the whole value, so 112 passes the "> 20" check and takes
                        // the "234" form.
                        if (CountdownTimeSpan.Days > 20 || CountdownTimeSpan.Days < 10)
                        {
                            return _languageConverter.Convert("countdownDay234");
                        }
                        else
                        {
                            return _languageConverter.Convert("countdownDays");
                        }
                    }
                    else
                    {
                        if (days > 4 || days == 0)
                        {
                            return _languageConverter.Convert("countdownDays");
                        }
                        else
                        {
                            // Reached only when the last digit is 1; 11 is excluded by this test
                            // and gets the plural.
                            if (CountdownTimeSpan.Days > 20 || CountdownTimeSpan.Days < 10)
                            {
                                return _languageConverter.Convert("countdownDay");
                            }
                            else
                            {
                                return _languageConverter.Convert("countdownDays");
                            }
                        }
                    }
                }
                else if (CountdownTimeSpan.Days == 1)
                {
                    return _languageConverter.Convert("countdownDay");
                }

                return _languageConverter.Convert("countdownDays");
            }
        }
        /// <summary>
        /// Same three-form selection as the day label, applied to the hours part (0–23); 2–4 and
        /// 22–23 take the "234" form, 1 and 21 the singular.
        /// </summary>
        public string CountdownTimeSpanHoursText
        {
            get
            {
                if (_languageConverter.ActualLanguageCode == "ru")
                {
                    var hours = CountdownTimeSpan.Hours % 10;

                    if (hours > 1 && hours < 5)
                    {
                        if (CountdownTimeSpan.Hours > 20 || CountdownTimeSpan.Hours < 10)
                        {
                            return _languageConverter.Convert("countdownHour234");
                        }
                        else
                        {
                            return _languageConverter.Convert("countdownHours");
                        }
                    }
                    else
                    {
                        if (hours > 4 || hours == 0)
                        {
                            return _languageConverter.Convert("countdownHours");
                        }
                        else
                        {
                            if (CountdownTimeSpan.Hours > 20 || CountdownTimeSpan.Hours < 10)
                            {
                                return _languageConverter.Convert("countdownHour");
                            }
                            else
                            {
                                return _languageConverter.Convert("countdownHours");
                            }
                        }
                    }
                }
                else if (CountdownTimeSpan.Hours == 1)
                {
                    return _languageConverter.Convert("countdownHour");
                }

                return _languageConverter.Convert("countdownHours");
            }
        }

        /// <summary>
        /// Same selection for minutes (0–59): 1, 21, 31, 41, 51 take the singular, endings 2–4
        /// outside 12–14 take the "234" form, the rest take the plural.
        /// </summary>
        public string CountdownTimeSpanMinutesText
        {
            get
            {
                if (_languageConverter.ActualLanguageCode == "ru")
                {
                    var minutes = CountdownTimeSpan.Minutes % 10;

                    if (minutes > 1 && minutes < 5)
                    {
                        if (CountdownTimeSpan.Minutes > 20 || CountdownTimeSpan.Minutes < 10)
                        {
                            return _languageConverter.Convert("countdownMinute234");
                        }
                        else
                        {
                            return _languageConverter.Convert("countdownMinutes");
                        }
                    }
                    else
                    {
                        if (minutes > 4 || minutes == 0)
                        {
                            return _languageConverter.Convert("countdownMinutes");
                        }
                        else
                        {
                            if (CountdownTimeSpan.Minutes > 20 || CountdownTimeSpan.Minutes < 10)
                            {
                                return _languageConverter.Convert("countdownMinute");
                            }
                            else
                            {
                                return _languageConverter.Convert("countdownMinutes");
                            }
                        }

                    }
                }
                else if (CountdownTimeSpan.Minutes == 1)
                {
                    return _languageConverter.Convert("countdownMinute");
                }

                return _languageConverter.Convert("countdownMinutes");
            }
        }

        /// <summary>
        /// Same selection for the seconds part, re-evaluated on every timer tick so the label
        /// follows the digits.
        /// </summary>
        public string CountdownTimeSpanSecondsText
        {
            get
            {
                if (_languageConverter.ActualLanguageCode == "ru")
                {
                    var seconds = CountdownTimeSpan.Seconds % 10;

                    if (seconds > 1 && seconds < 5)
                    {
                        if (CountdownTimeSpan.Seconds > 20 || CountdownTimeSpan.Seconds < 10)
                        {
                            return _languageConverter.Convert("countdownSecond234");
                        }
                        else
                        {
                            return _languageConverter.Convert("countdownSeconds");
                        }
                    }
                    else
                    {
                        if (seconds > 4 || seconds == 0)
                        {
                            return _languageConverter.Convert("countdownSeconds");
                        }
                        else
                        {
                            if (CountdownTimeSpan.Seconds > 20 || CountdownTimeSpan.Seconds < 10)
                            {
                                return _languageConverter.Convert("countdownSecond");
                            }
                            else
                            {
                                return _languageConverter.Convert("countdownSeconds");
                            }
                        }
                    }
                }
                else if (CountdownTimeSpan.Seconds == 1)
                {
                    return _languageConverter.Convert("countdownSecond");
                }

                return _languageConverter.Convert("countdownSeconds");
            }
        }

        /// <summary>
        /// One-second timer that exists only while a countdown is running; null otherwise.
        /// </summary>
        Timer _countdownTimer;

        /// <summary>
        /// Idempotent in both directions: starting with a timer already present does nothing, and
        /// stopping with no timer does nothing.
        /// </summary>
        void StartStopCountdownTimer(bool start = true)
        {
            if (_countdownTimer == null && start == true)
            {
                _countdownTimer = new System.Timers.Timer(1000);
                _countdownTimer.Elapsed += UpdateCountdown;
                _countdownTimer.AutoReset = true;
                _countdownTimer.Start();
            }
            else if (_countdownTimer != null && !start)
            {
                // Stopped and unsubscribed before being dropped, so no further ticks reach
                // UpdateCountdown; a later start builds a fresh timer.
                _countdownTimer.Stop();
                _countdownTimer.Elapsed -= UpdateCountdown;
                _countdownTimer = null;
            }
        }
        /// <summary>
        /// Runs on every tick of a System.Timers.Timer, which raises Elapsed on a thread-pool
        /// thread.
        /// </summary>
        void UpdateCountdown(Object source, EventArgs e)
        {
            // Once the cutoff passes, Refresh reloads the reading if the repository's day has
            // changed; the timer keeps ticking until the status check below sees a different
            // status.
            if (CountdownTimeSpan.TotalSeconds <= 0)
            {
                Refresh();
            }

            // The timer stops itself on the first tick after the reading leaves the not-in-plan
            // status, which may be one tick after the reload because Init runs asynchronously.
            if (_reading.Status != VerseStatus.NotInReadingPlan)
            {
                StartStopCountdownTimer(false);
            }

            // The countdown properties are computed on each read, so these notifications are the
            // only way bound labels learn that time has passed.
            RaisePropertyChanged(() => CountdownTimeSpanDays);
            RaisePropertyChanged(() => CountdownTimeSpanHours);
            RaisePropertyChanged(() => CountdownTimeSpanMinutes);
            RaisePropertyChanged(() => CountdownTimeSpanTensSeconds);
            RaisePropertyChanged(() => CountdownTimeSpanOnesSeconds);

            RaisePropertyChanged(() => CountdownTimeSpanDaysText);
            RaisePropertyChanged(() => CountdownTimeSpanHoursText);
            RaisePropertyChanged(() => CountdownTimeSpanMinutesText);
            RaisePropertyChanged(() => CountdownTimeSpanSecondsText);

        }
    }
}
