/*
 * Declares async permission and tag registration calls, both returning bool, plus setting and
 * cancelling a daily reminder.
 */
using System;
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface INotificationManager
    {
        Task<bool> RequestPermission();
        void SetDailyReminder(DateTimeOffset datetimeoffset);
        void CancelDailyReminder();
        Task<bool> RegisterForAppLanguage(string[] tags);
    }
}
