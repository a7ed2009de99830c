/*
 * Declares synchronous storage for recorded videos: saving and deleting their data, opening a
 * Stream to one, and listing unuploaded videos and today's thumbnails.
 */
using Selsavia.Core.Models;
using System.Collections.Generic;
using System.IO;

namespace Selsavia.Core.Interfaces
{
    public interface IRecordedVideoRepo
    {
        void SaveVideoData(RecordedVideo videoDetails);

        Stream GetRecordedVideoStream(RecordedVideo video);
        void ClearOutSavedVideos(RecordedVideo exception = null);
        List<VideoDetail> GetTodaysSavedVideoThumbnails();
        List<RecordedVideo> GetUnUploadedVideos();
        void DeleteVideoData(RecordedVideo videoDetails);
    }
}
