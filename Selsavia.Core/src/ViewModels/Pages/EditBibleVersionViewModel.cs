/*
 * Lets the user pick a Bible translation in two steps, language then version, and saves the
 * choice. When the view appears, Init loads every Bible from the repository, builds a
 * de-duplicated language list, and preselects the signed-in user's Bible, else the locally stored
 * one, else English. Picking a language filters FullBibleLibrary into BibleLibrary, whose setter
 * rebuilds Bibles, and then selects a default version, so SetBibleLanguage has to run before
 * SetBible. SaveChanges stores the chosen id locally and, for a signed-in user, in the cloud user
 * record, then re-runs the home tab's Init and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Bible;
using Selsavia.Core.ViewModels.Cells;
using Selsavia.Core.ViewModels.Pages.Tabs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.ViewModels.Pages
{
    public class EditBibleVersionViewModel : BaseViewModel
    {
        private readonly IBibleRepo _bibleRepo;
        private readonly ILocalPropertiesService _localPropService;
        private readonly ILanguageConverter _languageConverter;
        private string _errorText = "";

        private List<LanguageViewModel> _bibleLanguages;
        public List<LanguageViewModel> BibleLanguages
        {
            get => this._bibleLanguages;
            set => this.SetProperty(ref this._bibleLanguages, value);
        }

        private LanguageViewModel _selectedBibleLanguage;
        public LanguageViewModel SelectedBibleLanguage
        {
            get => _selectedBibleLanguage;
            set => this.SetProperty(ref this._selectedBibleLanguage, value);
        }

        public IMvxCommand<IDropDownItemViewModel> BibleLanguageSelectedCommand { get; set; }


        private List<BibleViewModel> _bibles;
        public List<BibleViewModel> Bibles
        {
            get => this._bibles;
            set => this.SetProperty(ref this._bibles, value);
        }


        private BibleViewModel _selectedBible;
        public BibleViewModel SelectedBible
        {
            get => _selectedBible;
            set => this.SetProperty(ref this._selectedBible, value);
        }

        /// <summary>
        /// Every Bible returned by the repository. The language list and the per-language
        /// BibleLibrary are derived from it, and it stays null until Init has loaded it.
        /// </summary>
        public Bible.Bible[] FullBibleLibrary { get; set; }

        private Bible.Bible[] _bibleLibrary;
        public Bible.Bible[] BibleLibrary
        {
            get => _bibleLibrary;
            // Assigning the filtered array also replaces Bibles with a new list of view models
            // built from it, so a BibleViewModel taken from the previous list is no longer an
            // element of Bibles when SetBible looks it up.
            set
            {
                this.SetProperty(ref this._bibleLibrary, value);
                List <BibleViewModel> b = new List<BibleViewModel>();
                foreach (Bible.Bible bibleItem in this._bibleLibrary)
                {
                    b.Add(new BibleViewModel(bibleItem.NameLocal, bibleItem.Id));
                }
                Bibles = b;
            }
        }

        public IMvxCommand<IDropDownItemViewModel> BibleSelectedCommand { get; set; }

        private bool _thereIsAnError;
        public bool ThereIsAnError
        {
            get => this._thereIsAnError;
            set => this.SetProperty(ref this._thereIsAnError, value);
        }
        public string ErrorText
        {
            get => this._errorText;
            set { this.SetProperty(ref this._errorText, value); }
        }

        public override string AnalyticsScreenName => "EditBibleVersion";

        public MvxAsyncCommand SaveChangesCommand { get; set; }

        public EditBibleVersionViewModel(IBibleRepo bibleRepo, ILocalPropertiesService localPropService, ILanguageConverter languageConverter,
            ICloudService cloudService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(cloudService, nav, logProvider, navigationService)
        {
            this._bibleRepo = bibleRepo;
            this._localPropService = localPropService;
            this._languageConverter = languageConverter;

            this.BibleLanguageSelectedCommand = new MvxCommand<IDropDownItemViewModel>(this.SetBibleLanguage);

            this.BibleSelectedCommand = new MvxCommand<IDropDownItemViewModel>(this.SetBible);

            this.SaveChangesCommand = new MvxAsyncCommand(this.SaveChanges);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Init runs on a thread-pool task so loading does not block the appearance callback;
            // its own finally hides the loading popup again.
            Task.Run(() => Init());
        }

        private async void Init()
        {
            IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _messenger.Publish(new Messages.LoadingPopupMessage(this) { ShowIt = true });

            try
            {
                Bible.Bible[] bibles = await this._bibleRepo.GetBibles();
                this.FullBibleLibrary = bibles;

                this.BibleLanguages = this.APILanguageList();

                // Bibles first holds every version; the SetBibleLanguage calls below narrow it to
                // one language.
                List<BibleViewModel> bibleViewModels = new List<BibleViewModel>();
                foreach (Bible.Bible bibleItem in this.FullBibleLibrary)
                {
                    bibleViewModels.Add(new BibleViewModel(bibleItem.NameLocal, bibleItem.Id));
                }
                this.Bibles = bibleViewModels;

                // Preference order: the signed-in user's BibleId, then the locally stored id, then
                // English with its default version.
                if (_cloudService.LoggedUser != null)
                {
                    //Get bible name
                    Bible.Bible bible = this.FullBibleLibrary.Where(b => b.Id == _cloudService.LoggedUser.BibleId).FirstOrDefault();

                    if (bible != null)
                    {
                        // Language is set before the version because SetBibleLanguage rebuilds
                        // Bibles and selects a default; SetBible then replaces that default with
                        // the saved version found in the new list. The language is matched by
                        // display name, so an unmatched name makes SetBibleLanguage return without
                        // selecting anything.
                        SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == bible.Language.NameLocal).FirstOrDefault());
                        SetBible(this.Bibles.Where(b => b.Code == bible.Id).FirstOrDefault());
                    }
                    else
                    {
                        // The saved id is not in the library, so English is used instead.
                        SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == "English").FirstOrDefault());
                    }
                }
                else
                {
                    if (this._localPropService.IsThereBibleSelected())
                    {
                        //Get Bible
                        Bible.Bible bible = this.FullBibleLibrary.Where(b => b.Id == this._localPropService.GetBibleSelected()).FirstOrDefault();

                        if (bible != null)
                        {
                            SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == bible.Language.NameLocal).FirstOrDefault());
                            SetBible(this.Bibles.Where(b => b.Code == bible.Id).FirstOrDefault());
                        }
                        else
                        {
                            SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == "English").FirstOrDefault());
                        }
                    }
                    else
                    {
                        SetBibleLanguage(this.BibleLanguages.Where(l => l.Name == "English").FirstOrDefault());
                    }
                }

            }
            catch (Exception ex)
            {
                // A failed load leaves the lists as far as they were filled and the selection
                // unchanged; finally still hides the popup.
                return;
            }
            finally 
            {
                _messenger.Publish(new Messages.LoadingPopupMessage(this) { ShowIt = false });
            }
        }

        /// <summary>
        /// Builds one language entry per display name, compared case-insensitively, sorted by
        /// NameLocal. Walking the sorted names, the first Language with each lowercase name is
        /// kept; for example Français, English and english give two entries, Français and whichever
        /// English spelling sorts first. Only the name is compared, so a second Language Id sharing
        /// a name gets no entry of its own. Each entry carries the language Id, which
        /// SetBibleLanguage matches against Bible.Language.Id.
        /// </summary>
        public List<LanguageViewModel> APILanguageList()
        {
            List<Language> langs = this.FullBibleLibrary.Select(b => b.Language).OrderBy(l => l.NameLocal).ToList();
            List<Language> distinctLangs = new List<Language>();

            foreach (string lang in langs.Select(l => l.NameLocal.ToLowerInvariant()))
            {
                if (distinctLangs.Where(l => l.NameLocal.ToLowerInvariant() == lang).Count() == 0)
                {
                    distinctLangs.Add(langs.Where(l => l.NameLocal.ToLowerInvariant() == lang).First());
                }
            }

            List<LanguageViewModel> list = new List<LanguageViewModel>();

            foreach (Language l in distinctLangs)
            {
                list.Add(new LanguageViewModel(l.NameLocal, l.Id));
            }

            return list;
        }

        /// <summary>
        /// Handles a language pick from the drop-down or from Init. Null items, non-language items
        /// and items not found in BibleLanguages are ignored. Otherwise BibleLibrary, and with it
        /// Bibles, is narrowed to that language and a default version is chosen: for code "eng" a
        /// fixed version id when it is in the filtered library, else the first matching Bible. If
        /// the language has no Bibles, SelectedBible is not touched.
        /// </summary>
        private void SetBibleLanguage(IDropDownItemViewModel item)
        {
            if (item == null)
                return;

            LanguageViewModel lang = item as LanguageViewModel;
            if (lang == null || this.BibleLanguages == null)
                return;

            this.SelectedBibleLanguage = this.BibleLanguages.Where(l => l == lang)
                .FirstOrDefault();

            if (_selectedBibleLanguage == null)
                return;


            this.BibleLibrary = this.FullBibleLibrary.Where(b => b.Language.Id == this._selectedBibleLanguage.Code)
                .ToArray();

            if (this._selectedBibleLanguage.Code == "eng")
            {
                //1st available
                Bible.Bible bible = this.FullBibleLibrary.Where(b => b.Language.Id == this.SelectedBibleLanguage.Code)
                .FirstOrDefault();

                //see if NET bible exists and set it as displayed
                if (this.BibleLibrary.Where(b => b.Id == "71c6eab17ae5b667-01").FirstOrDefault() != null)
                {
                    // The fixed id overrides the first-available choice only when it exists in
                    // this language's list.
                    bible = this.BibleLibrary.Where(b => b.Id == "71c6eab17ae5b667-01").FirstOrDefault();
                }

                if (bible == null)
                    return;

                // Looked up in the freshly rebuilt Bibles, so SetBible receives an element of the
                // current list.
                SetBible(this.Bibles.Where(b => b.Code == bible.Id)
                .FirstOrDefault());
            }
            else
            {
                //1st available
                Bible.Bible bible = this.FullBibleLibrary.Where(b => b.Language.Id == this.SelectedBibleLanguage.Code)
                .FirstOrDefault();

                if (bible == null)
                    return;

                SetBible(this.Bibles.Where(b => b.Code == bible.Id)
                .FirstOrDefault());
            }
        }

        /// <summary>
        /// Selects the given version only if it is an element of the current Bibles list, compared
        /// with ==. A non-BibleViewModel or unmatched item sets SelectedBible to null, while a null
        /// item leaves it unchanged.
        /// </summary>
        private void SetBible(IDropDownItemViewModel item)
        {
            if (item == null)
                return;

            BibleViewModel bible = item as BibleViewModel;
            this.SelectedBible = this.Bibles.Where(b => b == bible)
                .FirstOrDefault();
        }

        /// <summary>
        /// Without a selected version, the generic error is shown and nothing is saved. Otherwise
        /// the id is stored locally first, then written to the signed-in user's cloud record if
        /// there is one. If the cloud update throws, the local choice is already stored, the error
        /// is shown and the page stays open. The loading popup is hidden on every path.
        /// </summary>
        public async Task SaveChanges()
        {
            IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            ThereIsAnError = false;

            try
            {
                if (this.SelectedBible == null)
                {
                    ThereIsAnError = true;
                    ErrorText = _languageConverter.Convert("_genericRegError");
                    _messenger.Publish(new Messages.LoadingPopupMessage(this) { ShowIt = false });
                    return;
                }

                _messenger.Publish(new Messages.LoadingPopupMessage(this) { ShowIt = true });

                await this._localPropService.SetBibleSelected(this.SelectedBible.Code);

                if (_cloudService.LoggedUser != null)
                {
                    _cloudService.LoggedUser.BibleId = this.SelectedBible.Code;
                    await _cloudService.GetTable<User>().UpdateItemAsync(_cloudService.LoggedUser);
                }

                // Re-runs the home tab's Init only after the new id has been stored locally and in
                // the cloud.
                HomeTabViewModel.Instance.Init();

                Close();

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                ThereIsAnError = true;
                ErrorText = _languageConverter.Convert("_genericRegError");
            }

            _messenger.Publish(new Messages.LoadingPopupMessage(this) { ShowIt = false });
        }

        public void ResetPassword()
        {
            _navigationController.ChangePassword();
        }
    }
}
