/*
 * Lets the logged-in user switch the daily reminder on or off and pick its time from a list of
 * quarter-hour slots. The constructor builds the slot list, preselects the slot matching the
 * user's stored UTC time, reads the enabled flag and wires the commands. SaveChanges cancels the
 * current reminder and schedules a new one when enabled. It then writes both settings to
 * LoggedUser, pushes that record to the users table and closes the page. A loading-popup message
 * is shown for the duration, and any exception is tracked and shown as a localized generic error.
 */
using Selsavia.Core.ViewModels.Cells;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selsavia.Core.Messages;
using Selsavia.Core.Interfaces;
using Microsoft.AppCenter.Crashes;


namespace Selsavia.Core.ViewModels.Pages
{
    public class EditNotificationsViewModel : BaseViewModel
    {
        INotificationManager _notificationManager;
        ILanguageConverter _languageConverter;
        bool _isDailyNotificationEnabled = true;
        public bool IsDailyNotificationEnabled
        {
            get { return _isDailyNotificationEnabled; }
            set { SetProperty(ref _isDailyNotificationEnabled, value); }
        }

        List<HourViewModel> _hours;
        public List<HourViewModel> Hours
        {
            get { return _hours; }
            set { SetProperty(ref _hours, value); }
        }

        HourViewModel _selectedHour;
        public HourViewModel SelectedHour
        {
            get { return _selectedHour; }
            set { SetProperty(ref _selectedHour, value); }
        }

        public MvxCommand<IDropDownItemViewModel> HourSelectedCommand { get; private set; }

        bool _thereIsAnError = false;
        public bool ThereIsAnError
        {
            get { return _thereIsAnError; }
            set { SetProperty(ref _thereIsAnError, value); }
        }

        string _errorText = "";
        public string ErrorText
        {
            get { return _errorText; }
            set { SetProperty(ref _errorText, value); }
        }

        public override string AnalyticsScreenName => "EditNotifications";

        public IMvxCommand ResetPassCommand { get; set; }
        public IMvxCommand SaveChangesCommand { get; set; }

        public EditNotificationsViewModel(INotificationManager notificationManager, ILanguageConverter languageConverter, ICloudService cloudService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(cloudService, nav, logProvider, navigationService)
        {
            _notificationManager = notificationManager;
            _languageConverter = languageConverter;
            PopulateHours();
            // Matches the hour and minute of the stored time read in UTC, which replaces the 09:00
            // default set by PopulateHours. First throws when no slot matches, for example a
            // stored minute of 10, since slots exist only at minutes 0, 15, 30 and 45.
            SelectedHour = Hours.Where(h => h.Hour.Hours == _cloudService.LoggedUser.DailyNotificationTime.UtcDateTime.Hour && h.Hour.Minutes == _cloudService.LoggedUser.DailyNotificationTime.UtcDateTime.Minute).First();
            IsDailyNotificationEnabled = cloudService.LoggedUser.IsDailyNotificationEnabled;
            HourSelectedCommand = new MvxCommand<IDropDownItemViewModel>(OnHourSelected);
            SaveChangesCommand = new MvxCommand(SaveChanges);
        }

        void OnHourSelected(IDropDownItemViewModel item)
        {
            // Finds the slot equal to the picked item cast to HourViewModel; an item matching no
            // slot makes First throw.
            SelectedHour = Hours.Where(h => h == (item as HourViewModel)).First();
        }

        void PopulateHours()
        {
            List<HourViewModel> hours = new List<HourViewModel>();
            // Produces 24 × 4 = 96 slots in time order; for i = 7 the second entry has label
            // "07:15", code "7q" and a time of 7 h 15 min.
            for(int i = 0; i < 24; i++)
            {
                TimeSpan hour = new TimeSpan(i, 0, 0);
                TimeSpan quarter = new TimeSpan(i, 15, 0);
                TimeSpan half = new TimeSpan(i, 30, 0);
                TimeSpan threeQuarter = new TimeSpan(i, 45, 0);

                // Pads single-digit hours so every label reads as two-digit hours, while the codes
                // stay unpadded ("7", not "07").
                if(i < 10)
                {
                    hours.Add(new HourViewModel("0" + i.ToString() + ":00", i.ToString(), hour));
                    hours.Add(new HourViewModel("0" + i.ToString() + ":15", i.ToString() + "q", quarter));
                    hours.Add(new HourViewModel("0" + i.ToString() + ":30", i.ToString() + "h", half));
                    hours.Add(new HourViewModel("0" + i.ToString() + ":45", i.ToString() + "2q", threeQuarter));
                }
                else
                {
                    hours.Add(new HourViewModel(i.ToString() + ":00", i.ToString(), hour));
                    hours.Add(new HourViewModel(i.ToString() + ":15", i.ToString() + "q", quarter));
                    hours.Add(new HourViewModel(i.ToString() + ":30", i.ToString() + "h", half));
                    hours.Add(new HourViewModel(i.ToString() + ":45", i.ToString() + "2q", threeQuarter));
                }

            }
            Hours = hours;
            // Default is 09:00, whose code is "9"; the constructor overwrites this with the user's
            // stored slot.
            SelectedHour = Hours.Where(h => h.Code == "9").First();
        }

        public async void SaveChanges()
        {
            // The messenger is resolved from the IoC container on each save rather than injected.
            var _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            ThereIsAnError = false;
            try
            {
                _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = true });
                // Cancelling before anything else means disabling removes the reminder, and
                // enabling replaces it with the newly chosen time.
                _notificationManager.CancelDailyReminder();
                if (_isDailyNotificationEnabled)
                {
                    // Only the time of day matters: the slot is added to DateTime.MinValue with
                    // zero offset, so the 07:15 slot becomes 07:15 UTC on the minimum date.
                    _notificationManager.SetDailyReminder(new DateTimeOffset(DateTime.MinValue.Add(SelectedHour.Hour), TimeSpan.Zero));
                }
                _cloudService.LoggedUser.IsDailyNotificationEnabled = IsDailyNotificationEnabled;
                // The chosen slot is stored even when reminders are disabled, so the same slot is
                // preselected on the next visit.
                _cloudService.LoggedUser.DailyNotificationTime = new DateTimeOffset(DateTime.MinValue.Add(SelectedHour.Hour), TimeSpan.Zero);
                await _cloudService.GetTable<Models.User>().UpdateItemAsync(_cloudService.LoggedUser);
                // Closing happens only after the server update succeeds; on failure the page stays
                // open showing ErrorText.
                Close();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ThereIsAnError = true;
                ErrorText = _languageConverter.Convert("_genericRegError");
            }
            // Runs after both the success and failure paths, so the loading popup is always hidden
            // again.
            _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = false });

        }
    }
}
