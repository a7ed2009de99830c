/*
 * Offers the app's display languages and saves the one chosen. The constructor builds a fixed list
 * of language entries from the platform's cultures. It preselects an entry from the logged user,
 * else from the local setting, else English. The dropdown command changes the selection.
 * SaveChanges writes the code locally, and to the user's cloud row when someone is logged in, then
 * calls ResetStart on the app-start instances. A loading popup is shown through the messenger for
 * the length of the save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Selsavia.Core.Models;
using Selsavia.Core.Messages;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System.Linq;
using Microsoft.Azure.Mobile.Client;
using Selsavia.Core.ViewModels.Cells;
using Selsavia.Core.Interfaces;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Selsavia.Core.Utility;
using MvvmCross.Commands;
using Microsoft.AppCenter.Crashes;

namespace Selsavia.Core.ViewModels.Pages
{
    public class EditAppLangViewModel : BaseViewModel
    {
        private ILocalPropertiesService _localPropService;
        private ILanguageConverter _languageConverter;

        private List<LanguageViewModel> _appLanguages;
        public List<LanguageViewModel> AppLanguages
        {
            get { return _appLanguages; }
            set { SetProperty(ref _appLanguages, value); }
        }

        /// <summary>
        /// Null when no entry's Code equals the code being looked for, since every lookup ends in
        /// FirstOrDefault.
        /// </summary>
        private LanguageViewModel _selectedAppLanguage;
        public LanguageViewModel SelectedAppLanguage
        {
            get { return _selectedAppLanguage; }
            set { SetProperty(ref _selectedAppLanguage, value); }
        }

        private bool _thereIsAnError;
        public bool ThereIsAnError
        {
            get { return _thereIsAnError; }
            set { SetProperty(ref _thereIsAnError, value); }
        }

        private string _errorText = "";
        public string ErrorText
        {
            get { return _errorText; }
            set { SetProperty(ref _errorText, value); }
        }

        public override string AnalyticsScreenName => "EditAppLang";

        public IMvxCommand<IDropDownItemViewModel> AppLanguageSelectedCommand { get; set; }
        public IMvxCommand SaveChangesCommand { get; set; }

        public EditAppLangViewModel(ILocalPropertiesService localPropService, 
                                    ILanguageConverter languageConverter,
                                    ICloudService cloudService,
                                    INavigationController nav,
                                    IMvxLogProvider logProvider,
                                    IMvxNavigationService navigationService)
            : base(cloudService, nav, logProvider, navigationService)
        {
            _localPropService = localPropService;
            _languageConverter = languageConverter;

            AppLanguageSelectedCommand = new MvxCommand<IDropDownItemViewModel>(SetLanguage);
            SaveChangesCommand = new MvxCommand(SaveChanges);

            // Must run before the selection below, which searches this list.
            AppLanguages = AppLanguagesList();
            if (_cloudService.LoggedUser != null)
            {
                // A logged user's stored code wins over the local setting. It matches only if it
                // equals an entry code, which is a bare language code such as "fr" or the one
                // "pt-PT".
                SelectedAppLanguage = AppLanguages.Where(l => l.Code == _cloudService.LoggedUser.AppLanguageCode).FirstOrDefault();
            }
            else if (_localPropService.IsThereLangSelected())
            {
                SelectedAppLanguage = AppLanguages.Where(l => l.Code == _localPropService.GetLanguageSelected()).FirstOrDefault();
            }
            else
            {
                SelectedAppLanguage = AppLanguages.Where(l => l.Code == "en").FirstOrDefault();
            }

            
        }


        /// <summary>
        /// Works in two passes. The first keeps cultures whose name contains one of eleven language
        /// prefixes, skipping blank native names and repeats of a native name. The second collapses
        /// these to one entry per language code. Last, "pt-PT" is added as its own entry, and the
        /// list is sorted by display name.
        /// </summary>
        public List<LanguageViewModel> AppLanguagesList()
        {
            List<LanguageViewModel> _langList = new List<LanguageViewModel>();

            foreach (var culture in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures ))
            {
                // Dedupes on NativeName before filtering, so two cultures sharing a native name
                // yield only the first one enumerated.
                if (!_langList.Select(c => c.Name).Contains(culture.NativeName) && !string.IsNullOrWhiteSpace(culture.NativeName))
                {
                    // Contains rather than StartsWith, so a prefix matches anywhere in the culture
                    // name.
                    if (culture.Name.Contains("en-") || culture.Name.Contains("zh-") || culture.Name.Contains("es-")
                        || culture.Name.Contains("ar-") || culture.Name.Contains("pt-") || culture.Name.Contains("id-")
                        || culture.Name.Contains("fr-") || culture.Name.Contains("ja-") || culture.Name.Contains("ru-")
                        || culture.Name.Contains("de-") || culture.Name.Contains("sv-"))
                    {
                        _langList.Add(new LanguageViewModel(culture.NativeName, culture.Name));
                    }
                }
            }
            List<LanguageViewModel> allOfThem = new List<LanguageViewModel>(_langList);
            _langList = new List<LanguageViewModel>();
            foreach (LanguageViewModel lang in allOfThem)
            {
                // "en-GB" gives code "en", and "fr-FR (France)"-style native names are cut at '('
                // to keep only the language part, trailing space included.
                string firstBit = lang.Code.Split('-').FirstOrDefault();
                string name = lang.Name.Split('(').FirstOrDefault();
                // The first culture enumerated for a code supplies that language's display name;
                // later ones with the same code are dropped.
                if (_langList.Where(l => l.Code == firstBit).Count() == 0)
                {
                    _langList.Add(new LanguageViewModel(name.FirstCharToUpper(), firstBit));
                }
                
            }

            // Portuguese of Portugal is kept beside plain "pt", with its full native name, region
            // part not stripped.
            LanguageViewModel pt_pt = allOfThem.Where(c => c.Code == "pt-PT").FirstOrDefault();
            if (pt_pt != null)
            {
                _langList.Add(new LanguageViewModel(pt_pt.Name.FirstCharToUpper(), pt_pt.Code));
            }

            return _langList.OrderBy(lang => lang.Name).ToList();
        }


        /// <summary>
        /// A null item is ignored. Otherwise the item is looked up in AppLanguages with ==, so an
        /// item that is not a LanguageViewModel, or matches no entry, sets the selection to null.
        /// </summary>
        private void SetLanguage(IDropDownItemViewModel item)
        {
            if (item == null)
                return;

            var lang = item as LanguageViewModel;
            SelectedAppLanguage = AppLanguages.Where(l => l == lang).FirstOrDefault();
        }

        /// <summary>
        /// Async void, so all failures are handled inside. The local write comes first, so a failed
        /// cloud update still leaves the new code stored locally.
        /// </summary>
        public async void SaveChanges()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Clears any error left from an earlier attempt.
            ThereIsAnError = false;
            try
            {
                messenger.Publish(new LoadingPopupMessage(this) { ShowIt = true});
                await _localPropService.SetLanguageSelected(SelectedAppLanguage.Code);
                if (_cloudService.LoggedUser != null)
                {
                    _cloudService.LoggedUser.AppLanguageCode = SelectedAppLanguage.Code;
                    await _cloudService.GetTable<User>().UpdateItemAsync(_cloudService.LoggedUser);
                }

                // Both ResetStart calls run when both instances are set, unlike the login page's
                // reload, which stops at the first.
                if (CustomMvxAppStart<WizardViewModel>.Instance != null)
                {
                    CustomMvxAppStart<WizardViewModel>.Instance.ResetStart();
                }
                if (CustomMvxAppStart<WelcomeViewModel>.Instance != null)
                {
                    CustomMvxAppStart<WelcomeViewModel>.Instance.ResetStart();
                }
            }
            catch(Exception e)
            {
                // Reports the exception to App Center Crashes and shows a localized generic
                // message instead of rethrowing.
                Crashes.TrackError(e);
                ThereIsAnError = true;
                ErrorText = _languageConverter.Convert("_genericRegError");
            }
            // Placed after the try/catch so the loading popup is hidden on success and on failure
            // alike.
            messenger.Publish(new LoadingPopupMessage(this) { ShowIt = false });
        } 
    }
}
