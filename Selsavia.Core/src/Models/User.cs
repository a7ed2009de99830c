/*
 * Cloud table row for an app user. It holds separate ids for each sign-in identity source, country
 * and app language codes, the chosen Bible, names and email, daily notification and contact
 * settings, and a tester flag.
 */
using System;
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.Models
{
    public class User : TableData
    {
        public string B2CId { get; set; }
        public string B2CEmail { get; set; }
        public string GoogleId { get; set; }
        public string FacebookId { get; set; }

        public string CountryCode { get; set; }
        public string AppLanguageCode { get; set; }

        public string BibleId { get; set; }

        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }

        public bool IsDailyNotificationEnabled { get; set; }
        public DateTimeOffset DailyNotificationTime { get; set; }
        public bool IsContactEnabled { get; set; }

        public bool IsTester { get; set; }
    }
}
