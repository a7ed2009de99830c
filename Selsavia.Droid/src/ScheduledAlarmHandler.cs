/*
 * Posts the daily reminder when a broadcast arrives. The alarm intents from
 * LocalNotificationService target this receiver by class, and the filter also admits
 * boot-completed broadcasts. OnReceive does not check the action, so either kind shows the
 * localized reminder through Notifier.
 */
using Android.App;
using Android.Content;
using Selsavia.Converters;
using Selsavia.Droid.ExtensionMethods;

namespace Selsavia.Droid
{
    /// <summary>
    /// Scheduled alarm handler.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver")]
    [IntentFilter(new[] { Intent.ActionBootCompleted }, Priority = (int)IntentFilterPriority.LowPriority)]
    public class ScheduledAlarmHandler : BroadcastReceiver
    {

        public override void OnReceive(Context context, Intent intent)
        {
            var languageConverter = new LanguageConverter();
            var title = languageConverter.Convert("notTitleDailyRemind") as string;
            var message = languageConverter.Convert("notContentDailyRemind") as string;

            var notifier = new Notifier(context, Resource.Drawable.logo);
            notifier.SendNotification(title, message);
        }
    }
}
