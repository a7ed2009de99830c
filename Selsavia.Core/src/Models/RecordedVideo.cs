/*
 * Describes a video recorded on the device. The constructors split a file path into folder, id and
 * extension, and computed properties rebuild the file and thumbnail paths from those parts. Upload
 * fields are set separately. VideoMetaData and GetVideoDetail then copy them into a metadata
 * record and a VideoDetail that points at the local files.
 */
using System;
using System.Collections.Generic;

namespace Selsavia.Core.Models
{
    public class RecordedVideo
    {
        public RecordedVideo() { }

        /// <summary>
        /// Expects a path ending in a dot and a three-character extension. For example,
        /// /data/videos/abc123.mp4 gives extension mp4, id abc123 and folder /data/videos. A path
        /// without a slash makes the last Remove receive index -1 and throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public RecordedVideo(string fullPath)
        {
            FileExtension = fullPath.Substring(fullPath.Length - 3);
            fullPath = fullPath.Remove(fullPath.Length - 4);
            Id = fullPath.Substring(fullPath.LastIndexOf("/") + 1);
            FolderPath = fullPath.Remove(fullPath.Length - Id.Length - 1);
        }

        /// <summary>
        /// Runs the one-argument constructor first and sets the same path fields again. It then
        /// stores the frame width and height that GetVideoDetail turns into an aspect ratio.
        /// </summary>
        public RecordedVideo(string fullPath, int videoAspectRatioWidth, int videoAspectRatioHeight)
        :this(fullPath)
        {
            FileExtension = fullPath.Substring(fullPath.Length - 3);
            fullPath = fullPath.Remove(fullPath.Length - 4);
            Id = fullPath.Substring(fullPath.LastIndexOf("/") + 1);
            FolderPath = fullPath.Remove(fullPath.Length - Id.Length - 1);
            VideoAspectRatioWidth = videoAspectRatioWidth;
            VideoAspectRatioHeight = videoAspectRatioHeight;
        }

        public string Id { get; set; }
        public string FileExtension { get; set; }

        public string FolderPath { get; set; }
        public int VideoAspectRatioWidth { get; set; }
        public int VideoAspectRatioHeight { get; set; }

        //  Calculated Properties    
        public string Filename => Id + "." + FileExtension;
        /// <summary>
        /// Path.Combine rejoins folder and file name, so the example path comes back as
        /// /data/videos/abc123.mp4.
        /// </summary>
        public string FullPath => System.IO.Path.Combine(FolderPath, Filename);
        /// <summary>
        /// The thumbnail name is the id with a fixed jpg extension, and ThumbnailFullPath places it
        /// in the video's own folder.
        /// </summary>
        public string ThumbnailFilename => Id + ".jpg";
        public string ThumbnailFullPath => System.IO.Path.Combine(FolderPath, ThumbnailFilename);

        // Save For Upload
        public string UserId { get; set; }
        public string UserName { get; set; }
        public DateTimeOffset RecordedAt { get; set; }
        public string BibleVersionId { get; set; }
        public string LangugeId { get; set; }
        public string Location_Country { get; set; }
        public string Location_CountryCode { get; set; }
        public string Location_LatLong { get; set; }
        public string VerseId { get; set; }
        public string Platform { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OSVersion { get; set; }

        public bool HasUploaded { get; set; }

        /// <summary>
        /// Builds a new VideoMetaData on every read, so changes to the returned object never reach
        /// this recording. VideoId is the file name with its extension, not Id. UserName is left
        /// out, while Location_LatLong is included.
        /// </summary>
        public VideoMetaData VideoMetaData
        {
            get {
                return  new VideoMetaData
                {
                    UserId = UserId,
                    RecordedAt = RecordedAt,
                    BibleVersionId = BibleVersionId,
                    LangugeId = LangugeId,
                    Location_Country = Location_Country,
                    Location_CountryCode = Location_CountryCode,
                    Location_LatLong = Location_LatLong,
                    VerseId = VerseId,
                    VideoId = Filename,
                    Platform = Platform,
                    Manufacturer = Manufacturer,
                    Model = Model,
                    OSVersion = OSVersion
                }; }
        }

        /// <summary>
        /// Gives a local-file view of the recording. Id is the bare id while Filename keeps the
        /// extension, and ThumbUri and LocalFileUri hold local paths. AspectRatio is the long side
        /// over the short side regardless of orientation: 1080 by 1920 gives about 1.78. Two zero
        /// dimensions give NaN, which VideoDetail reports as 1.
        /// </summary>
        public VideoDetail GetVideoDetail()
        {
            return new VideoDetail
            {
                UserId = this.UserId,
                UserName = this.UserName,
                Id = this.Id,
                BibleVersionId = this.BibleVersionId,
                RecordedAt = this.RecordedAt,
                Filename = this.Filename,
                LangugeId = this.LangugeId,
                Location_Country = this.Location_Country,
                Location_CountryCode = this.Location_CountryCode,
                VerseId = this.VerseId,
                ThumbUri = this.ThumbnailFullPath,
                LocalFileUri = this.FullPath,
                AspectRatio = (double)Math.Max(VideoAspectRatioHeight, VideoAspectRatioWidth) / Math.Min(VideoAspectRatioHeight, VideoAspectRatioWidth)
            };
        }
    }
}
