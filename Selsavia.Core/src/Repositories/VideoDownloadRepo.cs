/*
 * Fetches a video's file into one local download folder and reports progress by publishing
 * VideoDownloadMessage instances on the messenger. DownloadVideo first refuses a second request
 * for an id already in progress, then asks GetDownloadUrl for a URL. GetDownloadUrl uses the
 * branded URI when it is present, or polls the cloud table until the video becomes available. With
 * a URL, DownloadVideo either reuses a file already in the folder or empties the folder and
 * fetches the bytes over HTTP. It returns the native path, or null on any failure.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Interfaces;
using Selsavia.CommonDatas;
using Selsavia.Core.Messages;
using MvvmCross.Plugin.File;
using Microsoft.WindowsAzure.MobileServices;
using Selsavia.Core.Models;

namespace Selsavia.Core.Repositories
{
    public class VideoDownloadRepo : IVideoDownloadRepo
    {
        IMvxMessenger _messenger;
        IMvxFileStore _fileStore;
        IMvxFileStoreAsync _fileStoreAsync;
        ICloudService _cloudService;
        string _downloadFolder;
        /// <summary>
        /// Ids of videos whose download is under way; a repeated call for one of them returns null
        /// at once instead of starting a parallel download.
        /// </summary>
        System.Collections.Generic.List<string> _currentlyAwaitingVideos;

        public VideoDownloadRepo(IMvxFileStore fileStore, IMvxFileStoreAsync fileStoreAsync, ICloudService cloudService, IMvxMessenger messenger)
        {
            _messenger = messenger;
            _fileStore = fileStore;
            _fileStoreAsync = fileStoreAsync;
            _cloudService = cloudService;

            _downloadFolder = Constants.DownloadedVideoFolder;
            _currentlyAwaitingVideos = new System.Collections.Generic.List<string>();
        }


        // This uses GIFs until videos are properly generated per verse.
        public async Task<string> DownloadVideo(VideoDetail video, int numberOfRetries, string downloadId)
        {
            // A duplicate request gets null and no message, so the caller only sees the first
            // request's progress messages.
            if (_currentlyAwaitingVideos.Contains(video.Id))
                return null;

            _currentlyAwaitingVideos.Add(video.Id);

            // This can take about numberOfRetries times two seconds while the cloud record is
            // still being processed.
            var videoUrl = await GetDownloadUrl(video, numberOfRetries, downloadId);
            if (string.IsNullOrEmpty(videoUrl))
            {
                _currentlyAwaitingVideos.Remove(video.Id);
                return null;
            }

            var myUri = new Uri(videoUrl);
            // The file name comes from the URL path only, so the query string is dropped: a URL
            // whose path ends in /videos/abc.mp4 gives abc.mp4.
            string Filename = System.IO.Path.GetFileName(myUri.LocalPath);
            var filePath = System.IO.Path.Combine(_downloadFolder, Filename);

            _fileStore.EnsureFolderExists(_downloadFolder);

            // File already downloaded
            if (_fileStore.Exists(filePath))
            {
                var publishMessage = new VideoDownloadMessage(this, video, downloadId)
                {
                    DownloadStatus = DownloadStatus.Complete,
                    DownloadedFileLocation = _fileStore.NativePath(filePath)
                };
                _messenger.Publish(publishMessage);
                _currentlyAwaitingVideos.Remove(video.Id);
                return _fileStore.NativePath(filePath);
            }

            // Emptying the folder before each new download keeps at most the latest video on disk,
            // so files cached for other videos are removed here.
            DeleteAll();
            using (var client = new HttpClient())
            {
                try
                {
                    var publishMessage = new VideoDownloadMessage(this, video, downloadId)
                    {
                        DownloadStatus = DownloadStatus.Downloading
                    };
                    _messenger.Publish(publishMessage);
                    // GetByteArrayAsync throws on a non-success HTTP status, which sends control
                    // to the catch block rather than the empty-result branch.
                    var result = await client.GetByteArrayAsync(videoUrl);

                    // A null or zero-length body counts as a failed download and nothing is
                    // written.
                    if (result != null && result.Length > 0)
                    {
                        await _fileStoreAsync.WriteFileAsync(filePath, result);

                        var success_message = new VideoDownloadMessage(this, video, downloadId)
                        {
                            DownloadStatus = DownloadStatus.Complete,
                            DownloadedFileLocation = _fileStore.NativePath(filePath)
                        };

                        _messenger.Publish(success_message);
                        _currentlyAwaitingVideos.Remove(video.Id);
                        return _fileStore.NativePath(filePath);
                    }

                    var fail_message = new VideoDownloadMessage(this, video, downloadId)
                    {
                        DownloadStatus = DownloadStatus.DownloadingFailed
                    };

                    _messenger.Publish(fail_message);
                    _currentlyAwaitingVideos.Remove(video.Id);
                    return null;
                }
                catch(Exception e)
                {
                    // For a 200-character URL, Substring(80) keeps the last 120 characters;
                    // Math.Max keeps a URL shorter than 120 characters whole instead of passing a
                    // negative start.
                    var properties = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "Video Download Fail URL (last 120 characters)",
                            "..." + videoUrl.Substring(Math.Max(0, videoUrl.Length - 120)) }
                    };  //second half of url file pointer holds important code

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e, properties);
                    var error_message = new VideoDownloadMessage(this, video, downloadId)
                    {
                        DownloadStatus = DownloadStatus.DownloadingFailed
                    };
                    _messenger.Publish(error_message);
                    _currentlyAwaitingVideos.Remove(video.Id);
                    return null;
                }

            }
        }


        /// <summary>
        /// Deletes every file in the download folder, creating the folder first so that listing it
        /// cannot fail on first use.
        /// </summary>
        void DeleteAll()
        {
            _fileStore.EnsureFolderExists(_downloadFolder);
            var files = _fileStore.GetFilesIn(_downloadFolder);

            foreach (var path in files)
            {
                _fileStore.DeleteFile(path);
            }
        }


        /// <summary>
        /// Returns the branded URI when the caller's detail already has one, and otherwise re-reads
        /// the record up to numberOfRetries times.
        /// </summary>
        async Task<string> GetDownloadUrl(VideoDetail video, int numberOfRetries, string downloadId)
        {
            if (!string.IsNullOrEmpty(video.BrandedVideoFileUri))
                return video.BrandedVideoFileUri;

            var videoTable = _cloudService.GetTable<VideoDetail>();
            var timeBetweenRetries = new TimeSpan(0, 0, 2);


            // With zero or a negative retry count the loop never runs and ProcessingFailed is
            // published straight away.
            for (var retryCount = 0; retryCount < numberOfRetries; retryCount++)
            {
                VideoDetail refreshedVideoDetail = null;
                try
                {
                    refreshedVideoDetail = await videoTable.ReadDownloadableItemAsync(video.Id);
                }
                catch (MobileServiceInvalidOperationException e)
                {
                    // The "not found / 404" message is not an error, so don't report it. Forms will catch this instead
                    if (!e.Message.Contains("Not Found"))
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }
                catch(Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }

                // A failed read and a missing record are treated alike: Processing is published
                // and the next attempt waits two seconds.
                if (refreshedVideoDetail == null)
                {
                    var publishMessage = new VideoDownloadMessage(this, video, downloadId)
                    {
                        DownloadStatus = DownloadStatus.Processing
                    };

                    _messenger.Publish(publishMessage);
                    await Task.Delay(timeBetweenRetries);
                }
                else
                {
                    // A record that comes back with neither URI set falls through to the next
                    // attempt without the two-second delay.
                    if (!string.IsNullOrEmpty(refreshedVideoDetail.BrandedVideoFileUri))
                        return refreshedVideoDetail.BrandedVideoFileUri;
                    // Only the GIF address is stored here, so the MP4 address is built by
                    // replacing every ".gif" in the string with ".mp4".
                    if (!string.IsNullOrEmpty(refreshedVideoDetail.GifUri))
                        return refreshedVideoDetail.GifUri.Replace(".gif", ".mp4");
                }
                refreshedVideoDetail = null;
            }

            // Reached only when every attempt produced no usable URI.
            var fail_message = new VideoDownloadMessage(this, video, downloadId)
            {
                DownloadStatus = DownloadStatus.ProcessingFailed
            };
            _messenger.Publish(fail_message);

            return null;
        }
    }
}
