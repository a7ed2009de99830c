/*
 * Table row logging one user action by integer code. It stores its time, a separately kept year
 * and day of year, a textual time zone offset, and location fields.
 */
using Selsavia.Core.Interfaces;
using System;

namespace Selsavia.Core.Models
{
    public class UserActivity : TableData
    {
        public string UserId { get; set; }
        public int ActionCode { get; set; }
        public DateTimeOffset OccurredAt { get; set; }
        public int Year { get; set; }
        public int DayOfYear { get; set; }
        public string TimeZoneOffset { get; set; }
        public string Location_LatLong { get; set; }
        public string Location_Country { get; set; }
    }
}
