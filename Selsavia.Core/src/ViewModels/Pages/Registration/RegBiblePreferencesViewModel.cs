/*
 * Drives a registration page where the user picks a country, an app language, a Bible language and
 * a Bible, then hands the chosen codes on to profile creation. Bundle initialization starts
 * LoadAll on a background task. LoadAll fills the country and app-language lists, preselects a
 * country from the current culture, fetches the Bible catalog, derives the Bible languages from
 * it, and restores a saved Bible or falls back to English. Each dropdown command goes through a
 * Set method that looks the picked item up in the current list. Choosing a Bible language narrows
 * BibleLibrary, which rebuilds Bibles.
 */
using Selsavia.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Messages;
using MvvmCross.Navigation;
using Selsavia.Core.ViewModels.Cells;
using Selsavia.Core.ViewModels.Bible;
using Selsavia.Core.Utility;

namespace Selsavia.Core.ViewModels.Pages.Registration
{
	public class RegBiblePreferencesViewModel : BaseViewModel
	{
		private IBibleRepo _bibleRepo;
		private ICloudService _cloudService;
		private ILocalPropertiesService _localPropertiesService;

		/// <summary>
		/// socialUser is optional and is passed on unchanged in ContinueRegistration. Each dropdown
		/// command is bound to the Set method that resolves the picked item against its matching
		/// list.
		/// </summary>
		public RegBiblePreferencesViewModel(IBibleRepo bibleRepo, ICloudService cloudService, ILocalPropertiesService localPropertiesService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, Models.User socialUser = null) : base(cloudService, nav, logProvider, navigationService)
		{
			_cloudService = cloudService;
			_socialUser = socialUser;
			_bibleRepo = bibleRepo;
			_localPropertiesService = localPropertiesService;		
			this.CountrySelectedCommand = new MvxCommand<IDropDownItemViewModel>(this.SetSelectedCountry);
			this.AppLanguageSelectedCommand = new MvxCommand<IDropDownItemViewModel>(this.SetLanguage);
			this.BibleLanguageSelectedCommand = new MvxCommand<IDropDownItemViewModel>(this.SetBibleLanguage);
			this.BibleSelectedCommand = new MvxCommand<IDropDownItemViewModel>(this.SetBible);
			this.ContinueCommand = new MvxCommand(this.ContinueRegistration);
		}

		public bool Initialized { get; set; }

		protected override void InitFromBundle(IMvxBundle parameters)
		{
			base.InitFromBundle(parameters);
			// Task.Run with an async lambda returns a task that finishes only when LoadAll,
			// including its awaited repository call, has finished. The continuation runs however
			// that task ends, so Initialized is set and the loading popup is hidden either way.
			Task.Run(() => LoadAll()).ContinueWith((r) =>
			{
				this.Initialized = true;
				Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new LoadingPopupMessage(this) { ShowIt = false });            
			});
		}

		private List<CountryViewModel> _countries = null;
		public List<CountryViewModel> Countries
		{
			get { return _countries; }
			set { SetProperty(ref _countries, value); }
		}

		private CountryViewModel _selectedCountry = null;
		public CountryViewModel SelectedCountry
		{
			get { return _selectedCountry; }
			set { SetProperty(ref _selectedCountry, value); }
		}

		public IMvxCommand<IDropDownItemViewModel> CountrySelectedCommand { get; set; }
		public void CloseFromView() { this.Close(); }
		protected override void Close()
		{
			_navigationController.Close(this);
		}
		/// <summary>
		/// Holds the full region-specific list that AppLanguagesList builds before collapsing it to
		/// one entry per language; the pt-PT entry is taken from it.
		/// </summary>
		private List<LanguageViewModel> _bigAppLanguages = null;

		private List<LanguageViewModel> _appLanguages = null;
		public List<LanguageViewModel> AppLanguages
		{
			get { return _appLanguages; }
			set { SetProperty(ref _appLanguages, value); }
		}

		private LanguageViewModel _selectedAppLanguage = null;
		public LanguageViewModel SelectedAppLanguage
		{
			get { return _selectedAppLanguage; }
			set { SetProperty(ref _selectedAppLanguage, value); }
		}

		public IMvxCommand<IDropDownItemViewModel> AppLanguageSelectedCommand { get; set; }

		private List<LanguageViewModel> _bibleLanguages = null;
		public List<LanguageViewModel> BibleLanguages
		{
			get { return _bibleLanguages; }
			set { SetProperty(ref _bibleLanguages, value); }
		}

		private LanguageViewModel _selectedBibleLanguage = null;
		public LanguageViewModel SelectedBibleLanguage
		{
			get { return _selectedBibleLanguage; }
			set { SetProperty(ref _selectedBibleLanguage, value); }
		}

		public IMvxCommand<IDropDownItemViewModel> BibleLanguageSelectedCommand { get; set; }


		private List<BibleViewModel> _bibles = null;

		public List<BibleViewModel> Bibles
		{
			get { return _bibles; }
			set { SetProperty(ref _bibles, value); }
		}

		private BibleViewModel _selectedBible = null;
		public BibleViewModel SelectedBible
		{
			get { return _selectedBible; }
			set { SetProperty(ref _selectedBible, value); }
		}

		/// <summary>
		/// Holds the whole catalog from the repository, while BibleLibrary holds only the subset
		/// for the selected Bible language.
		/// </summary>
		public Bible.Bible[] FullBibleLibrary { get; set; }

		private Bible.Bible[] _bibleLibrary = null;

		public Bible.Bible[] BibleLibrary
		{
			get { return _bibleLibrary; }
			set
			{
				// Setting this also rebuilds Bibles from the new array, so the Bible dropdown
				// follows the current subset. The value must not be null, because the loop walks
				// it.
				SetProperty(ref _bibleLibrary, value);
				var bibleVMs = new List<BibleViewModel>();
				foreach (var bible in _bibleLibrary)
				{
					bibleVMs.Add(new BibleViewModel(bible.NameLocal, bible.Id));
				}
				this.Bibles = bibleVMs;
			}
		}

		public IMvxCommand<IDropDownItemViewModel> BibleSelectedCommand { get; set; }

		public IMvxCommand ContinueCommand { get; set; }
		public bool RegCompleted
		{
			get
			{
				// True once the cloud service reports a logged-in user.
				return _cloudService.LoggedUser != null;
			}
		}

		private Models.User _socialUser = null;

		private void ContinueRegistration()
		{
			// Nothing happens until a country, an app language and a Bible are all chosen. Only
			// the Bible's code is passed on, not the Bible language.
			if (this.SelectedCountry != null && this.SelectedAppLanguage != null && this.SelectedBible != null)
			{
				_navigationController.GoToUserProfileCreation(this.SelectedCountry.Code, this.SelectedAppLanguage.Code, this.SelectedBible.Code, _socialUser);
			}
		}
		private void SetSelectedCountry(IDropDownItemViewModel item)
		{
			var country = item as CountryViewModel;
			// The app language comes from the part of the country code before the first hyphen.
			// For "fr-CA", the code "fr" is looked up in AppLanguages, and when no entry has it,
			// the "en" entry is taken instead.
			this.SelectedCountry = this.Countries.Where(c => c == country).FirstOrDefault();
			if (!string.IsNullOrEmpty(this.SelectedCountry.Code))
			{
				var lang = SelectedCountry.Code.Split('-').First();
				if (this.AppLanguages.Where(l=> l.Code == lang).Count() > 0)
					this.SelectedAppLanguage = this.AppLanguages.Where(l => l.Code == lang).FirstOrDefault();
				else
					this.SelectedAppLanguage = this.AppLanguages.Where(l => l.Code == "en").First();//English by default
			}
		}
		private void SetLanguage(IDropDownItemViewModel item)
		{
			var lang = item as LanguageViewModel;
			// The picked item is compared with == against AppLanguages; an item not found there
			// sets the selection to null.
			this.SelectedAppLanguage = this.AppLanguages.Where(l => l == lang).FirstOrDefault();
		}

		private void SetBibleLanguage(IDropDownItemViewModel item)
		{
			var lang = item as LanguageViewModel;
			this.SelectedBibleLanguage = this.BibleLanguages.Where(l => l == lang).FirstOrDefault();
			// BibleLibrary gets the catalog entries whose language id equals the chosen code, and
			// its setter rebuilds Bibles before a default Bible is chosen below. If the language
			// has no Bibles, the method returns and SelectedBible keeps its previous value.
			this.BibleLibrary = this.FullBibleLibrary.Where(b => b.Language.Id == _selectedBibleLanguage.Code).ToArray();

			// For "eng", one specific Bible id is preferred when it is in the subset; otherwise
			// the first catalog entry in that language is used.
			if (_selectedBibleLanguage.Code == "eng")
			{
				var bible = FullBibleLibrary.Where(b => b.Language.Id == this.SelectedBibleLanguage.Code).FirstOrDefault();
				if (this.BibleLibrary.FirstOrDefault(b => b.Id == "71c6eab17ae5b667-01") != null)
					bible = this.BibleLibrary.FirstOrDefault(b => b.Id == "71c6eab17ae5b667-01");

				if (bible == null)
					return;

				this.SetBible(this.Bibles.Where(b => b.Code == bible.Id).FirstOrDefault());
			}
			else
			{
				// Other languages take the first catalog entry with that language id, in catalog
				// order.
				var bible = FullBibleLibrary.Where(b => b.Language.Id == this.SelectedBibleLanguage.Code).FirstOrDefault();
				if (bible == null)
					return;
				this.SetBible(this.Bibles.Where(b => b.Code == bible.Id).FirstOrDefault());
			}
		}

		private void SetBible(IDropDownItemViewModel item)
		{
			var bible = item as BibleViewModel;
			this.SelectedBible = this.Bibles.Where(b => b == bible).FirstOrDefault();
		}
		// Load all our data and mangage the logic
		private async Task LoadAll()
		{
			try
			{
				//Countries
				this.Countries = this.CountryList();
				// A name like "pt-BR" splits into "pt" and "BR"; a name with no hyphen gives a
				// single part.
				var cultureNameParts = CultureInfo.CurrentCulture.Name.Split('-');
				var codeToFind = "";
				this.AppLanguages = this.AppLanguagesList();
				
				// Country preselection happens in three steps. An exact culture-name match such as
				// "de-AT" is tried first, then the region alone, searched as "-AT" inside any
				// country code, then "en-GB". The en-GB fallback assigns SelectedCountry directly,
				// so it neither sets IsSelected nor changes the app language.
				if (Countries.Where(c => c.Code == CultureInfo.CurrentCulture.Name).Count() > 0)
				{
					var selCountry = Countries.Where(c => c.Code == CultureInfo.CurrentCulture.Name);
					selCountry.First().IsSelected = true;
					this.SetSelectedCountry(selCountry.First());
				}
				else if (cultureNameParts.Length > 1)
				{
					codeToFind = cultureNameParts[1];
					var selCountry = Countries.Where(c => c.Code.Contains("-"+codeToFind)).FirstOrDefault();

					// When no country has the region, the selection falls back to "en-GB".
					if (selCountry != null)
					{
						selCountry.IsSelected = true;
						this.SetSelectedCountry(selCountry);
					}
					else
						this.SelectedCountry = Countries.Where(c => c.Code == "en-GB").First();
				}
				else 
				{
					this.SelectedCountry = Countries.Where(c => c.Code == "en-GB").First();
				}

				// The catalog has to be stored before APILanguageList runs, because that method
				// reads FullBibleLibrary. Bibles first holds the whole catalog, and
				// SetBibleLanguage below narrows it.
				var bibles = await this._bibleRepo.GetBibles();
				this.FullBibleLibrary = bibles;
				this.BibleLanguages = this.APILanguageList();
				var bibleVMs = new List<BibleViewModel>();

				foreach (var bible in FullBibleLibrary)
				{
					bibleVMs.Add(new BibleViewModel(bible.NameLocal, bible.Id));
				}

                this.Bibles = bibleVMs;

				// A saved Bible id restores its language by matching the language's NameLocal
				// against BibleLanguages names. That Bible is then reselected, overriding the
				// default SetBibleLanguage picked. An unknown id, or no saved Bible, falls back to
				// the language named "English".
				if (_localPropertiesService.IsThereBibleSelected())
				{
					var bibleToSearch = FullBibleLibrary.Where(b => b.Id == _localPropertiesService.GetBibleSelected()).FirstOrDefault();
					if (bibleToSearch != null)
					{
						this.SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == bibleToSearch.Language.NameLocal).FirstOrDefault());
						this.SetBible(this.Bibles.Where(b => b.Code == bibleToSearch.Id).FirstOrDefault());
					}
					else
						this.SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == "English").FirstOrDefault());					
				}
				else
					this.SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == "English").FirstOrDefault());					
			}
			catch (Exception e)
			{
				// A failure is logged and the lists stay as far as they had been filled; the
				// continuation in InitFromBundle still hides the popup.
				Log.Error(e, "Loading the Bible preferences failed");
			}
		}
		
		public List<LanguageViewModel> APILanguageList()
        {
            // Languages are sorted by NameLocal and then deduplicated case-insensitively on that
            // name, keeping the first in sorted order. So "English" and "english" give one entry
            // carrying the first one's id. That id becomes the entry's code, which
            // SetBibleLanguage filters on.
            var languages = FullBibleLibrary.Select(b => b.Language).OrderBy(l => l.NameLocal).ToList();
            
            var finalLang = new List<Bible.Language>();
            foreach (var lang in languages.Select(l => l.NameLocal.ToLowerInvariant()))
            {
                if (finalLang.Where(l => l.NameLocal.ToLowerInvariant() == lang).Count() == 0)
                    finalLang.Add(languages.Where(l => l.NameLocal.ToLowerInvariant() == lang).First());
            }

			var langVMs = new List<LanguageViewModel>();

			foreach (var lang in finalLang)
			{
				langVMs.Add(new LanguageViewModel(lang.NameLocal, lang.Id));
			}
            return langVMs;
        }
		public List<CountryViewModel> CountryList()
        {
            // The globalization manager is resolved from the IoC container on every call.
            var globalizationManager = Mvx.IoCProvider.Resolve<IBibleGlobalizationManager>();
			return globalizationManager.GetCountries();
            
        }   
		public List<LanguageViewModel> AppLanguagesList()
        {
            //Get all cultures first
            var retVals = new List<LanguageViewModel>();
            // Only specific installed cultures whose names contain one of eleven prefixes, such as
            // "en-" or "zh-", are kept. Blank native names and repeated native names are skipped.
            foreach (var cult in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.InstalledWin32Cultures | System.Globalization.CultureTypes.SpecificCultures))
            {
                if (!retVals.Select(c => c.Name).Contains(cult.NativeName) && !string.IsNullOrWhiteSpace(cult.NativeName))
                {
                    if (cult.Name.Contains("en-") || cult.Name.Contains("zh-") || cult.Name.Contains("es-") ||
                        cult.Name.Contains("ar-") || cult.Name.Contains("pt-") || cult.Name.Contains("id-") ||
                        cult.Name.Contains("fr-") || cult.Name.Contains("ja-") || cult.Name.Contains("ru-") ||
                        cult.Name.Contains("de-") || cult.Name.Contains("sv-"))
                    {
						retVals.Add(new LanguageViewModel(cult.NativeName, cult.Name));
                    }                    
                }
            }
            //Check for the first symbol "-" and create cultures that don't have regions.
            _bigAppLanguages = new List<LanguageViewModel>(retVals);
            retVals = new List<LanguageViewModel>();
            // Keeps one entry per language code before the hyphen, named with the native name up
            // to its first "(" and passed through FirstCharToUpper. For example, "fr-FR"
            // contributes code "fr", and later "fr-" cultures are skipped.
            foreach (var lang in _bigAppLanguages)
            {
                var firstBit = lang.Code.Split('-').FirstOrDefault();
                var localCult = lang.Name.Split('(').FirstOrDefault();
                if (retVals.Where(l => l.Code == firstBit).Count() == 0)
                    retVals.Add(new LanguageViewModel(localCult.FirstCharToUpper(), firstBit));
            }
            // pt-PT is added back as its own entry with its full code, next to the plain "pt"
            // entry. This relies on a pt-PT culture being among those collected above. The
            // combined list is then sorted by name.
            var portugues = _bigAppLanguages.Where(c => c.Code == "pt-PT").FirstOrDefault();
            retVals.Add(new LanguageViewModel(portugues.Name.FirstCharToUpper(), portugues.Code));

            return retVals.OrderBy(lang => lang.Name).ToList();
        }
    }
}
