/*
 * Wraps a UserActivity to expose its action code and a calendar date rebuilt from the year and
 * day-of-year fields.
 */
using Selsavia.Core.Models;
using System;

namespace Selsavia.Core.ViewModels.Pages.Profile
{
    public class UserActivityViewModel
    {
        public UserActivity UserActivity;

        public UserActivityViewModel(UserActivity userActivity)
        {
            UserActivity = userActivity; 
        }

        public DateTime Date
        {
            get
            {
                // DayOfYear is 1-based: 1 gives January 1 of Year, and 32 gives February 1.
                return new DateTime(UserActivity.Year, 1, 1).AddDays(UserActivity.DayOfYear - 1);
            }
        }

        public int ActionCode
        {
            get
            {
                return UserActivity.ActionCode;
            }
        }
    }
}
