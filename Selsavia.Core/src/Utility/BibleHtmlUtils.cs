using System.Net;
using System.Text.RegularExpressions;

namespace Selsavia.Core.Utility
{
    public static class BibleHtmlUtils
    {
        private static readonly Regex _leadingHeader = new Regex(@"^\s*<h\d[^>]*>(.*?)</h\d>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex _tags = new Regex("<[^>]+>");

        /// <summary>
        /// The section heading the passage HTML opens with, as plain text, or null when the passage
        /// starts straight with verse text.
        /// </summary>
        public static string GetHeaderFirstVerse(string passageHtml)
        {
            if (string.IsNullOrEmpty(passageHtml))
            {
                return null;
            }
            var match = _leadingHeader.Match(passageHtml);
            if (!match.Success)
            {
                return null;
            }
            return WebUtility.HtmlDecode(_tags.Replace(match.Groups[1].Value, "")).Trim();
        }
    }
}
