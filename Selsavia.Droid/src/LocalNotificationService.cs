using Android.App;
using Android.Content;
using Android.Support.V4.App;
using System;

namespace Selsavia.Droid
{
    /// <summary>
    /// Schedules and cancels the repeating daily reminder alarm that fires ScheduledAlarmHandler.
    /// </summary>
    public class LocalNotificationService
    {

        /// <summary>
        /// Request code for the alarm PendingIntent. Scheduling and cancelling must both use this
        /// value, with the same action, or Cancel won't match the scheduled alarm.
        /// </summary>
        internal const string _alarmRequestCode = "1012020";

        public LocalNotificationService()
        {
            
        }

        public void LocalNotification(int id, DateTime notifyTime)
        {
            // A time already past is moved one day ahead so the first trigger is in the future.
            if (notifyTime < DateTime.UtcNow)
            {
                notifyTime = notifyTime.ToUniversalTime().AddDays(1);
            }

            // Repeat interval of one day: 1000 * 60 * 60 * 24 = 86,400,000 ms. This fits in an
            // int, so the product doesn't overflow before it is widened to long.
            long DAY_IN_MS = 1000 * 60 * 60 * 24;

            // how many miiliseconda has left for trigger alarm.
            var triggerTime = (long)(notifyTime - DateTime.UtcNow).TotalMilliseconds;

            // Create an intent to the BroadCastReceiver. We will use the intent
            // to carry the notification information.
            var alarmIntent = CreateIntent(id);
            // The request code and the action from CreateIntent identify this PendingIntent. The
            // id only changes the action.
            var pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, Convert.ToInt32(_alarmRequestCode), alarmIntent, PendingIntentFlags.Immutable);

            // Use the Alarm service.
            var alarmManager = GetAlarmManager();
            // Set the alarm so that the notification is triggered even if the phone is sleeping.
            alarmManager.SetRepeating(AlarmType.RtcWakeup, Java.Lang.JavaSystem.CurrentTimeMillis() + triggerTime, DAY_IN_MS, pendingIntent);
        }

        readonly DateTime _jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Cancels by rebuilding an equal PendingIntent (same receiver, action and request code),
        /// then clears the app's shown notifications.
        /// </summary>
        public static void Cancel(int id)
        {
            var alarmIntent = CreateIntent(id);
            var pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, Convert.ToInt32(_alarmRequestCode), alarmIntent, PendingIntentFlags.Immutable);

            var alarmManager = GetAlarmManager();
            alarmManager.Cancel(pendingIntent);

            var manager = NotificationManagerCompat.From(Android.App.Application.Context);
            // CancelAll removes every notification this app has posted, not only the one with this
            // id.
            manager.CancelAll();
            manager.Cancel(id);
        }

        /// <summary>
        /// Get the main activity of the Application. It detects the launch activity
        /// by querying the package manager,
        /// </summary>
        /// <returns></returns>
        public static Intent GetLauncherActivity()
        {
            var packageName = Application.Context.PackageName;
            return Application.Context.PackageManager.GetLaunchIntentForPackage(packageName);
        }

        /// <summary>
        /// Creates the intent for talking to the broadcast receiver
        /// </summary>
        /// <returns>The intent.</returns>
        /// <param name="id">The identifier.</param>
        public static Intent CreateIntent(int id)
        {
            // Putting the id in the action makes alarms for different ids distinct intents,
            // because intent matching compares the action and ignores extras.
            return new Intent(Application.Context, typeof(ScheduledAlarmHandler))
                .SetAction("LocalNotifierIntent" + id);
        }

        /// <summary>
        /// Returns an instance of the Android Alarm Manager.
        /// </summary>
        /// <returns>The alarm manager.</returns>
        static AlarmManager GetAlarmManager()
        {
            return Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
        }
    }
}
