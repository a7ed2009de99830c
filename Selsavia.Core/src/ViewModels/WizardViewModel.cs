/*
 * Runs the setup wizard in which the user picks a Bible. The catalogue is loaded from the Bible
 * repo in the background at construction and again on every connectivity change. Init turns it
 * into a de-duplicated language list, builds the Bible list and selects the English entry by
 * default. Picking a language filters the catalogue and auto-selects one Bible of that language;
 * picking a Bible enables continuing, and SaveAndExit stores the chosen Bible's code and opens
 * home. The connectivity handler is detached when the view disappears.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.ViewModels.Bible;
using Selsavia.Core.ViewModels.Cells;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Selsavia.Core.ViewModels
{
    public class WizardViewModel : MvxNavigationViewModel
    {
        private IBibleRepo _bibleRepo;
        private ILanguageConverter _converter;
        private ILocalPropertiesService _localPropertiesService;
        private INavigationController _navigationController;

        public IMvxCommand PlayVideoCommand { get; private set; }
        public IMvxCommand SaveAndExitCommand { get; private set; }

        // App language
        public IMvxCommand<IDropDownItemViewModel> AppLanguageSelectedCommand { get; set; }

        // Bible language
        private List<LanguageViewModel> _bibleLanguages;
        public List<LanguageViewModel> BibleLanguages { get => _bibleLanguages; set => SetProperty(ref _bibleLanguages, value);  }

        private LanguageViewModel _selectedBibleLanguage;
        public LanguageViewModel SelectedBibleLanguage { get => _selectedBibleLanguage; set => SetProperty(ref _selectedBibleLanguage, value); }

        public IMvxCommand<IDropDownItemViewModel> BibleLanguageSelectedCommand { get; set; }

        // Bibles
        private List<BibleViewModel> _bibles;
        public List<BibleViewModel> Bibles { get => _bibles; set => SetProperty(ref _bibles, value); }
        private BibleViewModel _selectedBible;
        public BibleViewModel SelectedBible
        {
            get => _selectedBible;
            set
            {
                // Any selection, including one made automatically when a language is chosen, sets
                // the closing text and refreshes CanContinue.
                SetProperty(ref _selectedBible, value);
                WizardEndText = _converter.Convert("lblAugUpdateAllSetUp");
                RaisePropertyChanged(() => CanContinue);
            }
        }

        /// <summary>
        /// The unfiltered catalogue from the repo; BibleLibrary holds the subset for the selected
        /// language.
        /// </summary>
        public Bible.Bible[] FullBibleLibrary { get; set; }

        private Bible.Bible[] _bibleLibrary;
        public Bible.Bible[] BibleLibrary { 
            get => _bibleLibrary;
            set {
                // Every assignment rebuilds Bibles from the new subset, so the selectable list
                // follows the latest language filter.
                SetProperty(ref _bibleLibrary, value);
                var bibles = new List<BibleViewModel>();
                foreach (var bible in _bibleLibrary)
                {
                    bibles.Add(new BibleViewModel(bible.NameLocal, bible.Id));
                }
                Bibles = bibles;
            } 
        }

        private bool _scrollEnabled = true;
        public bool CanScroll
        {
            // Both flags read the live network state, and the connectivity handler raises them on
            // each change.
            get => _scrollEnabled && Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public bool NoConnection
        {
            get => !(Connectivity.NetworkAccess == NetworkAccess.Internet);
        }

        private bool _isLoading = true;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        public bool CanContinue
        {
            get => _selectedBible != null;
        }

        private string _wizardEndText;
        public string WizardEndText
        {
            get => _wizardEndText;
            set => SetProperty(ref _wizardEndText, value);
        }

        public IMvxCommand<IDropDownItemViewModel> BibleSelectedCommand { get; set; }

        public WizardViewModel(ILocalPropertiesService localPropertiesService, ILanguageConverter converter, INavigationController navigationController, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IBibleRepo bibleRepo, IGetPlatformService getPlatformService) : base(logProvider, navigationService)
        {
            _bibleRepo = bibleRepo;
            _converter = converter;
            _localPropertiesService = localPropertiesService;
            _navigationController = navigationController;

            BibleLanguageSelectedCommand = new MvxCommand<IDropDownItemViewModel>(SetBibleLanguage);
            BibleSelectedCommand = new MvxCommand<IDropDownItemViewModel>(SetBible);

            PlayVideoCommand = new MvxCommand(PlayVideo);
            SaveAndExitCommand = new MvxCommand(SaveAndExit);

            // The static event holds this view model until ViewDisappeared removes the handler.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // Loading starts at once on a worker thread; Init is not awaited here.
            Task.Run(async () => { Init(); });
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Any connectivity change, whether a connection is gained or lost, reloads the
            // catalogue.
            Task.Run(async () => { Init(); });

            RaisePropertyChanged(() => CanScroll);
            RaisePropertyChanged(() => NoConnection);
        }

        public override void ViewDisappeared()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            base.ViewDisappeared();
        }

        public override void ViewAppearing()
        {
            this.LogSetCurrentScreen("Wizard");
            base.ViewAppearing();
        }

        private void PlayVideo()
        {
            _navigationController.PlayVideo();
        }

        private void SaveAndExit()
        {
            // Without a selected Bible there is nothing to store, so the command does nothing.
            if (SelectedBible == null) return;
            _localPropertiesService.SetBibleSelected(SelectedBible.Code);
            _navigationController.ShowHome();
        }

        private void SetBibleLanguage(IDropDownItemViewModel item)
        {
            if (item == null) return;
            var lang = item as LanguageViewModel;
            // The list entry is found by equality with the passed item, and its code then filters
            // the full catalogue by language id. Assigning BibleLibrary also rebuilds Bibles,
            // which the lookups below search.
            SelectedBibleLanguage = BibleLanguages.Where(l => l == lang).FirstOrDefault();
            BibleLibrary = (from b in FullBibleLibrary where b.Language.Id == _selectedBibleLanguage.Code select b).ToArray();

            // For the "eng" code the first English Bible is the default, but the Bible with the
            // fixed id below is chosen instead whenever the filtered library contains it.
            if (_selectedBibleLanguage.Code == "eng")
            {
                var bibleEng = (from b in FullBibleLibrary where b.Language.Id == SelectedBibleLanguage.Code select b).FirstOrDefault();
                if (BibleLibrary.Where(b => b.Id == "71c6eab17ae5b667-01").FirstOrDefault() != null)
                {
                    bibleEng = BibleLibrary.Where(b => b.Id == "71c6eab17ae5b667-01").FirstOrDefault();
                }
                
                if (bibleEng == null) return;
                SetBible(Bibles.Where(b => b.Code == bibleEng.Id).FirstOrDefault());
            }
            else
            {
                // Other languages get the first Bible of that language in catalogue order; when
                // there is none, nothing is selected.
                var bible = (from b in FullBibleLibrary where b.Language.Id == SelectedBibleLanguage.Code select b).FirstOrDefault();
                if (bible == null) return;
                SetBible(Bibles.Where(b => b.Code == bible.Id).FirstOrDefault());
            }
        }

        private void SetBible(IDropDownItemViewModel item)
        {
            if (item == null) return;
            var bible = item as BibleViewModel;
            // The selection is looked up in Bibles by equality, so an item that is not in the
            // current list selects null and turns CanContinue off.
            SelectedBible = Bibles.Where(b => b == bible).FirstOrDefault();
        }

        private async void Init()
        {
            // IsLoading brackets the load so that the view can show progress.
            IsLoading = true;
            try
            {
                var dataBibles = await _bibleRepo.GetBibles();
                this.FullBibleLibrary = dataBibles;
                BibleLanguages = APILanguageList();

                if (this.FullBibleLibrary == null || BibleLanguages == null)
                {
                    this.Init();
                    return;
                }

                var bibles = new List<BibleViewModel>();
                foreach (var bible in FullBibleLibrary)
                {
                    bibles.Add(new BibleViewModel(bible.NameLocal, bible.Id));
                }
                // Bibles starts as the whole catalogue and is narrowed at once by selecting
                // English below.
                Bibles = bibles;

                // The default language is matched by its display name "English"; with no such
                // entry, SetBibleLanguage receives null and returns.
                SetBibleLanguage(BibleLanguages.Where(l => l.Name == "English").FirstOrDefault());
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, and IsLoading is still cleared below.
                Log.Error(e, "Loading the Bible catalogue failed");
            }
            IsLoading = false;
        }

        public List<LanguageViewModel> APILanguageList()
        {
            // Languages are taken from every Bible, so each one appears once per Bible before
            // de-duplication, sorted by local name.
            var languages = FullBibleLibrary.Select(b => b.Language).OrderBy(l => l.NameLocal).ToList();

            var distinctLangs = new List<Language>();

            var lowerCaseNames = languages.Select(l => l.NameLocal.ToLowerInvariant());
            // Keeps the first language for each name, ignoring case. For example, the sorted names
            // "English", "english", "Español" give two entries, "English" and "Español" in that
            // order, and the English entry carries the first one's id.
            foreach (var lang in lowerCaseNames)
            {
                var matchCount = distinctLangs.Where(l => l.NameLocal.ToLowerInvariant() == lang).Count();
                if (matchCount == 0)
                {
                    distinctLangs.Add(languages.Where(l => l.NameLocal.ToLowerInvariant() == lang).First());
                }
            }

            var languageViewModels = new List<LanguageViewModel>();
            foreach (var lang in distinctLangs)
            {
                // Each view model carries the local name for display and the language id as the
                // code that SetBibleLanguage filters on.
                languageViewModels.Add(new LanguageViewModel(lang.NameLocal, lang.Id));
            }

            return languageViewModels;
        }
    }
}
