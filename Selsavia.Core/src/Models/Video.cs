/*
 * Cloud table row for an uploaded video. It holds the recorder, verse, Bible version, language and
 * location, a flagged state, the file name, and several URI strings for playback, preview,
 * thumbnail and audio. RecordedAt is nullable here, unlike in VideoMetaData.
 */
using Selsavia.Core.Interfaces;
using System;

namespace Selsavia.Core.Models
{
    public class Video : TableData
    {
        public string UserId { get; set; }
        public string LangugeId { get; set; }
        public string VerseId { get; set; }
        public string BibleVersionId { get; set; }
        public string Location_LatLong { get; set; }
        public string Location_Country { get; set; }
        public DateTimeOffset? RecordedAt { get; set; }

        public bool Flagged { get; set; }
        public string Filename { get; set; }
        public string PlayerUri { get; set; }
        public string SmoothUri { get; set; }
        public string PathUri { get; set; }
        public string HslUri { get; set; }
        public string HslV3Uri { get; set; }
        public string DashUri { get; set; }
        public string GifUri { get; set; }
        public string ThumbUri { get; set; }
        public string AudioUri { get; set; }
    }
}
