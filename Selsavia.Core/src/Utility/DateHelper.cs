using System;

namespace Selsavia.Core.Utility
{
    public static class DateHelper
    {
        /// <summary>
        /// Short age of a post: "now", "5m", "3h", "2d", then the date itself after a week.
        /// </summary>
        public static string GetStringDateRelative(DateTimeOffset date)
        {
            var age = DateTimeOffset.Now - date;
            if (age.TotalMinutes < 1)
            {
                return "now";
            }
            if (age.TotalHours < 1)
            {
                return (int)age.TotalMinutes + "m";
            }
            if (age.TotalDays < 1)
            {
                return (int)age.TotalHours + "h";
            }
            if (age.TotalDays < 7)
            {
                return (int)age.TotalDays + "d";
            }
            return date.ToLocalTime().ToString("d MMM yyyy");
        }
    }
}
