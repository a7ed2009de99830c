/*
 * Display-side video row. It has the Video fields except the lat-long location, plus user name,
 * like count, country code, a branded file URI, a local file path and an aspect ratio that never
 * reads back below 0.1 or as NaN.
 */
using Selsavia.Core.Interfaces;
using System;

namespace Selsavia.Core.Models
{
    public class VideoDetail : TableData
    {
        /// <summary>
        /// Raw stored ratio; only the AspectRatio getter applies the fallback to 1.
        /// </summary>
        private double _aspectRatio;

        public string UserId { get; set; }
        public string UserName { get; set; }
        public int Likes { get; set; }

        public string LangugeId { get; set; }
        public string VerseId { get; set; }
        public string BibleVersionId { get; set; }
        public string Location_Country { get; set; }
        public string Location_CountryCode { get; set; }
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
        public string BrandedVideoFileUri { get; set; }

        public string LocalFileUri { get; set; }

        public double AspectRatio
        {
            get
            {
                // if is nul or 0 set to 1
                if (_aspectRatio < 0.1 || double.IsNaN(_aspectRatio))
                    return 1;
                return _aspectRatio;
            }
            // The setter stores the raw value, so a stored 0.05 or any negative value reads back
            // as 1, while 1.5 reads back unchanged.
            set => _aspectRatio = value;
        }
    }
}
