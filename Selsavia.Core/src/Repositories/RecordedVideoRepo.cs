using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;
using MvvmCross.Plugin.File;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selsavia.Core.Repositories
{
    /// <summary>
    /// Each recorded video is stored as a metadata .txt file named by its Id, next to its video and
    /// thumbnail files. Only files written today count as today's videos.
    /// </summary>
    public class RecordedVideoRepo : IRecordedVideoRepo
    {
        private IMvxFileStore _fileStore;
        private IMvxFileStoreAsync _fileStoreAsync;

        private string _videosFolderName = Constants.RecordedVideoFolder; //arbitrary folder name we can change

        public RecordedVideoRepo(IMvxFileStore fileStore, IMvxFileStoreAsync fileStoreAsync)
        {
            _fileStore = fileStore;
            _fileStoreAsync = fileStoreAsync;
        }

        public Stream GetRecordedVideoStream(RecordedVideo video)
        {
            MemoryStream ms = new MemoryStream();

            // The caller owns the returned MemoryStream. Its position is left at the end after the
            // copy, which is why the upload code resets it to zero.
            if (_fileStore.TryReadBinaryFile(video.FullPath, stream => { stream.CopyTo(ms); return true; }))
            {
                return ms;
            }
            else
                return null;
        }

        public List<VideoDetail> GetTodaysSavedVideoThumbnails()
        {
            List<VideoDetail> thumbList = new List<VideoDetail>();

            List<RecordedVideo> fullList = GetTodaysSavedVideos();

            foreach (var v in fullList)
            {
                if (v.HasUploaded == true)
                {
                    var vd = v.GetVideoDetail();

                    //let's only add it if the thumbnail is available
                    if (_fileStore.Exists(v.ThumbnailFullPath))
                        thumbList.Add(vd);

                }


            }

            return thumbList;
        }

        public List<RecordedVideo> GetUnUploadedVideos()
        {
            // Newest recordings come first.
            return GetTodaysSavedVideos().Where(vid => vid.HasUploaded == false).OrderByDescending(v=> v.RecordedAt).ToList(); 
        }

        /// <summary>
        /// Deletes every file written before today and ignores the exception argument, so a video
        /// recorded yesterday is deleted even if it was never uploaded.
        /// </summary>
        public void ClearOutSavedVideos(RecordedVideo exception = null)
        {
            _fileStore.EnsureFolderExists(_videosFolderName);

            var files = _fileStore.GetFilesIn(_videosFolderName);
            foreach (var file in files)
            {
                var dt = _fileStore.GetLastWriteTimeUtc(file);
                // The write time is in UTC and DateTime.Today is local, so the write time is
                // converted to local time before comparing.
                if (DateTime.Compare(dt.ToLocalTime(), DateTime.Today) < 0) //file date is before today
                    _fileStore.DeleteFile(file);
            }
        }

        public void SaveVideoData(RecordedVideo videoDetails)
        {
            string serialised = JsonConvert.SerializeObject(videoDetails);
            var metaDataFilePath = GetMetaDataFilePath(videoDetails);
            _fileStore.WriteFile(metaDataFilePath, serialised);
        }

        public void DeleteVideoData(RecordedVideo videoDetails)
        {
            _fileStore.EnsureFolderExists(_videosFolderName);
            if (_fileStore.Exists(videoDetails.FullPath))
                _fileStore.DeleteFile(videoDetails.FullPath);

            if (_fileStore.Exists(videoDetails.ThumbnailFullPath))
                _fileStore.DeleteFile(videoDetails.ThumbnailFullPath);

            var metaDataFilePath = GetMetaDataFilePath(videoDetails);

            if (_fileStore.Exists(metaDataFilePath))
                _fileStore.DeleteFile(metaDataFilePath);
        }

        private List<RecordedVideo> GetTodaysSavedVideos()
        {
            _fileStore.EnsureFolderExists(_videosFolderName);

            var filenames = _fileStore.GetFilesIn(_videosFolderName); // returns the full path if the full folder path has been provided

            List<RecordedVideo> VideoList = new List<RecordedVideo>();

            foreach (var filename in filenames)
            {
                var dt = _fileStore.GetLastWriteTimeUtc(filename);
                //if todays date or later
                if (DateTime.Compare(dt.ToLocalTime(), DateTime.Today) >= 0 && filename.Substring(filename.Length - 3) == "txt") //use only text files as metadata is in text file
                {
                    RecordedVideo rv = GetVideoDataFromTextFile(filename);

                    VideoList.Add(rv);
                }
            }
            return VideoList;
        }

        private string GetMetaDataFilePath(RecordedVideo videoDetails)
        {
            return System.IO.Path.Combine(_videosFolderName, videoDetails.Id + ".txt");
        }


        private RecordedVideo GetVideoDataFromTextFile(string path)
        {

            string result;
            // The read result is not checked; if the read fails, result stays null and
            // deserialisation throws.
            _fileStore.TryReadTextFile(path, out result);
            RecordedVideo video = JsonConvert.DeserializeObject<RecordedVideo>(result);

            //the native path may have changed since it was last saved, so we need to update it (eg: after large app updates or SDK changes)
            video.FolderPath = _fileStore.NativePath(_videosFolderName);
            return video;

        }
    }
}
