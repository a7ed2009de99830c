/*
 * Flat record of a recording's upload metadata, built fresh by RecordedVideo.VideoMetaData.
 * VideoId carries the file name with its extension, and RecordedAt is a non-nullable
 * DateTimeOffset, unlike in Video and VideoDetail.
 */
using System;

namespace Selsavia.Core.Models
{
    public class VideoMetaData
    {
        public VideoMetaData()
        {
        }

        public string UserId { get; set; }
        public DateTimeOffset RecordedAt { get; set; }
        public string BibleVersionId { get; set; }
        public string LangugeId { get; set; }
        public string Location_Country { get; set; }
        public string Location_CountryCode { get; set; }
        public string Location_LatLong { get; set; }
        public string VerseId { get; set; }

        public string VideoId { get; set; }
        public string Platform { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OSVersion { get; set; }
    }
}
