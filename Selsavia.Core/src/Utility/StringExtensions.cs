/*
 * Extension helpers that capitalize a string's first character or split a URI at its first '?'.
 */
namespace Selsavia.Core.Utility
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Only the first character changes, and ToUpper uses the current culture.
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// "https://host/path?id=42" gives "https://host/path".
        /// </summary>
        public static string RemoveQueryStringFromUri(this string uri)
        {
            var index = uri.IndexOf('?');
            // Only the first '?' counts. A null uri throws here.
            return index < 0 ? uri : uri.Substring(0, index);
        }

        /// <summary>
        /// "https://host/path?id=42" gives "id=42"; a URI without a query gives "".
        /// </summary>
        public static string ExtractQueryStringFromUri(this string uri)
        {
            var index = uri.IndexOf('?');
            // Anything after the query, such as "#frag" in "a?b#frag", stays in the result
            // ("b#frag").
            return index < 0 ? "" : uri.Substring(index + 1);
        }
    }
}
