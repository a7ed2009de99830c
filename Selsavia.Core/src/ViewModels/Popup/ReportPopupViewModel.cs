/*
 * Drives the report dialog for one video. It builds one reason entry per ReportReason enum value
 * and tracks which entry is selected; the report command can only execute once a reason is set.
 * Running the report first removes the video from the four wall and feed view models whose static
 * Instance is set. It then inserts a Report row with the video id and reason code into the cloud
 * table, and finally clears saved videos in the recorded-video repository.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.CommonDatas.Enums;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Cells;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Core.ViewModels.Pages.Tabs.VideoWall;
using Microsoft.WindowsAzure.MobileServices;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Popup
{
    public class ReportPopupViewModel : MvxViewModel
    {
        private readonly ICloudService _cloudService;
        private readonly ILanguageConverter _languageConverter;
        private readonly IRecordedVideoRepo _recordedVideoRepo;

        /// <summary>
        /// Fixed at construction; it is used both for the local removals and for the uploaded
        /// Report row.
        /// </summary>
        private readonly string _videoId;
        #region Public Properties
        public IMvxAsyncCommand ReportCommand { get; set; }

        private List<ReportReasonViewModel> _reportReasons;
        public List<ReportReasonViewModel> ReportReasons
        {
            get { return _reportReasons; }
            set
            {
                SetProperty(ref _reportReasons, value);
            }
        }

        private ReportReasonViewModel _reportReasonSelected = null;
        /// <summary>
        /// Setting this also raises IsReportBtnEnabled, which ReportCommand's can-execute check
        /// reads.
        /// </summary>
        public ReportReasonViewModel ReportReasonSelected
        {
            get { return _reportReasonSelected; }
            set
            {
                SetProperty(ref _reportReasonSelected, value);
                RaisePropertyChanged(() => IsReportBtnEnabled);
            }
        }

        public IMvxCommand<IDropDownItemViewModel> ReportReasonSelectedCommand { get; set; }

        public bool IsReportBtnEnabled => (ReportReasonSelected != null);
        #endregion
        #region Constructors
        public ReportPopupViewModel(ICloudService cloudService, ILanguageConverter languageConverter, IRecordedVideoRepo recordedVideoRepo, string videoId)
        {
            _cloudService = cloudService;
            _languageConverter = languageConverter;
            _recordedVideoRepo = recordedVideoRepo;
            _videoId = videoId;

            ReportReasons = GetReasons();
            ReportReasonSelectedCommand = new MvxCommand<IDropDownItemViewModel>(SetSelectedReportReason);
            ReportCommand = new MvxAsyncCommand(Report, () => IsReportBtnEnabled);
        }
        #endregion

        #region Methods
        private async Task Report()
        {
            // The local removals happen before the upload is awaited, so the video leaves these
            // lists even if CreateItemAsync then fails.
            if (VideoWallListViewModel.Instance != null)
                VideoWallListViewModel.Instance.RemoveReportedVideo(_videoId);

            if (CommunityGroupVideoFeedViewModel.Instance != null)
                CommunityGroupVideoFeedViewModel.Instance.RemoveReportedVideo(_videoId);

            if (VideoWallTabViewModel.Instance != null)
                VideoWallTabViewModel.Instance.RemoveReportedVideo(_videoId);

            if (CommunityGroupVideoWallViewModel.Instance != null)
                CommunityGroupVideoWallViewModel.Instance.RemoveReportedVideo(_videoId);

            await _cloudService.GetTable<Report>().CreateItemAsync(new Report()
            {
                VideoId = _videoId,
                ReasonCode = ReportReasonSelected.Code
            });

            _recordedVideoRepo.ClearOutSavedVideos(null);
        }

        private void SetSelectedReportReason(IDropDownItemViewModel item)
        {
            // An item of any other type becomes null, finds no match below, and clears the
            // selection, which disables reporting.
            ReportReasonViewModel reportReason = item as ReportReasonViewModel;

            // The match is by reference, so only an instance taken from ReportReasons can become
            // the selection.
            ReportReasonSelected = ReportReasons.Where(rr => rr == reportReason).FirstOrDefault();
            RaisePropertyChanged(() => IsReportBtnEnabled);
        }

        private List<ReportReasonViewModel> GetReasons()
        {
            List<ReportReasonViewModel> reasons = new List<ReportReasonViewModel>();

            // Only the number of enum values is used: entry i gets the label key "lblReportReason"
            // plus i and the code i. With three values the keys end in 0, 1 and 2 and the codes
            // are 0 to 2.
            System.Array reportReasons = System.Enum.GetValues(typeof(ReportReason));
            int reportReasonsLength = reportReasons.Length;
            for (var i = 0; i < reportReasonsLength; i++)
                reasons.Add(new ReportReasonViewModel(_languageConverter.Convert("lblReportReason" + i.ToString()), i));

            return reasons;
        }
        #endregion
    }
}
