/*
 * Declares app navigation: opening login, signup, settings, profile, recording, review and group
 * pages, and closing pages by count, by type, by instance or back to the root. Every call returns
 * void except ShowRecord, which returns Task and so can be awaited.
 */
using System.Threading.Tasks;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels;
using MvvmCross.ViewModels;

namespace Selsavia.Core.Interfaces
{
    public interface INavigationController
    {
        void ShowLogin();

        void ShowSignup();

        void ChangePassword();

        void GoToChangeNotifications();

        void GoToEditProfile();

        void GoToEditAppLanguage();

        void GoToEditBibleVersion();

        void GoToEditContactPreference();
        void GoToDownloadPage(VideoDetail video);

        void GoToWebsite();
        void GoToBibleOnWeb(string url);
        void PlayVideo();

        void CompleteProfileCreation(User user);

        /// <summary>
        /// socialUser defaults to null, so callers without a social user can leave it out.
        /// </summary>
        void GoToUserProfileCreation(string countryCode, string appLang, string bibleCode, User socialUser = null);

        void ShowHome();

        Task ShowRecord();

        void ShowReview(RecordedVideo recordedVideo);

        void GoToNewCommunityGroup();

        void CloseMultiple(int pagesToClose, bool animated);

        void CloseToRoot(bool animated);

        void Close<T>() where T : MvxViewModel;

        void Close(MvxViewModel viewModel);

        void ResetStart();
    }
}
