/*
 * Turns a duration into two analytics properties named after the event: the raw milliseconds and a
 * bucket label built from fixed limits.
 */
using System.Collections.Generic;

namespace Selsavia.Core.Utility
{
    /// <summary>
    /// Turns a measured load time into analytics event properties: the milliseconds and a range
    /// that events can be grouped by.
    /// </summary>
    public static class AnalyticTimeConverter
    {
        /// <summary>
        /// The limits must stay ascending, because Convert stops at the first limit above the
        /// value.
        /// </summary>
        private static readonly long[] _rangeLimits = { 250, 500, 1000, 2000, 5000, 10000, 30000 };

        public static IDictionary<string, string> GifPlayConvertIntoEventDictionary(long milliseconds) => Convert("Gif", milliseconds);

        public static IDictionary<string, string> PullLikesConvertIntoEventDictionary(long milliseconds) => Convert("Likes", milliseconds);

        public static IDictionary<string, string> AudioPlayConvertIntoEventDictionary(long milliseconds) => Convert("Audio", milliseconds);

        private static IDictionary<string, string> Convert(string name, long milliseconds)
        {
            string range = "> " + _rangeLimits[_rangeLimits.Length - 1] + " ms";
            long lower = 0;
            foreach (var limit in _rangeLimits)
            {
                // The lower bound is inclusive and the upper exclusive. For example, 750 passes
                // 250 and 500 and stops at 1000, giving "500-1000 ms". Exactly 500 also gives
                // "500-1000 ms". 30000 or more keeps "> 30000 ms", and a negative value gives
                // "0-250 ms".
                if (milliseconds < limit)
                {
                    range = lower + "-" + limit + " ms";
                    break;
                }
                lower = limit;
            }
            return new Dictionary<string, string>
            {
                { name + " Load Time", range },
                { name + " Load Milliseconds", milliseconds.ToString() }
            };
        }
    }
}
