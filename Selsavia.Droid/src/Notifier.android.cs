/*
 * Posts a local notification on the channel named by CHANNEL_ID, creating that channel first on
 * Android 8.0 and later, then logs a notification_local_receive analytics event. Tapping the
 * notification opens MainActivity. Every post uses the NotificatioId property as its id, so a new
 * post replaces one still shown with that id. Value keeps the last title sent.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Selsavia.Droid.ExtensionMethods;
using System.Collections.Generic;

namespace Selsavia.Droid
{
    public class Notifier
    {
        private Context _context;
        private int _drawableIcon;

        public string Value { get; private set; }

        public int NotificatioId { get; set; } = 1012020;

        public string CHANNEL_ID { get; set; } = "location_notification";
        public string Key { get; set; } = "NotificationKey";

        public Notifier(Context context, int drawableIcon)
        {
            this._context = context;
            this._drawableIcon = drawableIcon;
        }

        public void SendNotification(string title, string message)
        {
            CreateNotificationChannel(_context);

            this.Value = title;

            var bundle = new Bundle();
            bundle.PutString(Key, Value);

            // Instantiate the builder and set notification elements:
            var myIntent = new Intent(_context, typeof(MainActivity));
            myIntent.PutExtra("notificationSource", "local");
            // CancelCurrent drops an existing pending intent with request code 0 before creating
            // this one, so the launched activity receives the current extras.
            var pendingIntent = PendingIntent.GetActivity(_context, 0, myIntent, PendingIntentFlags.CancelCurrent);

            var builder = new NotificationCompat.Builder(_context, CHANNEL_ID);
            // Auto-cancel removes the notification once the user taps it.
            builder.SetAutoCancel(true);
            builder.SetContentIntent(pendingIntent);
            builder.SetContentTitle(title);
            builder.SetSmallIcon(_drawableIcon);
            builder.SetContentText(message);

            // Build the notification:
            var notification = builder.Build();

            // Get the notification manager:
            var notificationManager = NotificationManagerCompat.From(_context);

            // Publish the notification:
            notificationManager.Notify(NotificatioId, notification);

            // This calls the object extension from FirebaseAnalyticsServiceStatic, which ignores
            // this and logs through the current application context.
            this.LogEvent("notification_local_receive", new Dictionary<string, string>()
            {
                { "title", title },
                { "message", message },
                { "channelid", CHANNEL_ID },
            });
        }

        private void CreateNotificationChannel(Context context)
        {
            // Channels exist only from API 26. On older versions the builder ignores the channel
            // id, so no channel is needed.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O) return;

            var id = CHANNEL_ID;
            var name = "daily_reminder";
            var description = "Reminder_to_record_bible_verse";
            var channel = new NotificationChannel(id, name, NotificationImportance.Default)
            {
                Description = description
            };

            // A null sound and null attributes make the channel silent. Android keeps a channel's
            // sound and importance from its first creation, so changing these lines does not alter
            // a channel already on the device.
            channel.SetSound(null, null);
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Creating a channel whose id already exists does not add a second one, so calling
            // this before every send is allowed.
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
