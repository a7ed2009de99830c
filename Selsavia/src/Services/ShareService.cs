/*
 * Shares a video either as a web link or as a local file through the Xamarin.Essentials share
 * sheet, with a localized "shareVideoTitle" as the title. After the share request completes, each
 * path logs a Video_Shared event and records a SharedVideo activity through a repository resolved
 * from the MvvmCross IoC container. The message overload delegates to the file path and skips a
 * message whose Id matches the previous one.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using MvvmCross;
using Selsavia.Converters;
using Selsavia.CommonDatas.Enums;
using Selsavia.Core;
using Selsavia.Core.ViewModels;
using Selsavia.Core.Messages;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;

namespace Selsavia.Services
{
    public class ShareService : IShareService
    {
        /// <summary>
        /// Holds the Id of the last download message passed to ShareFile(VideoDownloadMessage). A
        /// repeat of the same message opens the share sheet only once. It is never cleared.
        /// </summary>
        private string _previousMessageId;
        public async Task ShareUri(string videoId)
        {
            if (!string.IsNullOrEmpty(videoId))
            {
                // The id is appended with no separator. For example, videoId "abc" produces
                // SharingWebPageUrl immediately followed by "abc".
                string uri = Selsavia.Core.Constants.SharingWebPageUrl + videoId;

                LanguageConverter languageConverter = new LanguageConverter();
                string title = languageConverter.Convert("shareVideoTitle");

                // Logging and the activity update run only after RequestAsync returns, so if the
                // share request throws, neither is recorded.
                await Share.RequestAsync(new ShareTextRequest(uri, title));
                this.LogEvent("Video_Shared", "ShareService", "Uri");
                await Mvx.IoCProvider.Resolve<IUserActivityRepository>().UpdateUserActivity(UserActivityAction.SharedVideo);
            }
        }

        public async Task ShareFile(VideoDownloadMessage message)
        {
            if (string.IsNullOrEmpty(_previousMessageId) || _previousMessageId != message.Id)
            {
                // The Id is recorded only after the share completes, so a throwing share leaves
                // the message eligible to be retried. An empty file location does nothing, yet its
                // Id is still recorded.
                await ShareFile(message.DownloadedFileLocation);
                _previousMessageId = message.Id;
            }
        }

        public async Task ShareFile(string videoPath)
        {
            if (!string.IsNullOrEmpty(videoPath))
            {
                LanguageConverter languageConverter = new LanguageConverter();
                string title = languageConverter.Convert("shareVideoTitle");

                ShareFile file = new ShareFile(videoPath);
                await Share.RequestAsync(new ShareFileRequest(title, file));
                this.LogEvent("Video_Shared", "ShareService", "File");
                await Mvx.IoCProvider.Resolve<IUserActivityRepository>().UpdateUserActivity(UserActivityAction.SharedVideo);
            }
        }
    }
}
