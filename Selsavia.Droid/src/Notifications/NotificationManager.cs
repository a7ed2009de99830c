/*
 * Android implementation of the app's notification interface. Daily reminders go through
 * LocalNotificationService with one fixed id, so setting and cancelling refer to the same alarm.
 * Language registration uses an Azure Notification Hub. Android asks for no permission here, so
 * RequestPermission always reports true. Registration reads the stored push token first and
 * returns false when none exists or when any step throws.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;
using Selsavia.Core.Interfaces;
using WindowsAzure.Messaging;

using Xamarin.Forms;

namespace Selsavia.Droid.Notifications
{
    public class NotificationManager : INotificationManager
    {
        private const int id = 1012020;
        public async Task<bool> RequestPermission()
        {
            return true;
        }

        public void SetDailyReminder(DateTimeOffset datetimeoffset)
        {
            var lns = new LocalNotificationService();
            // Combines today's UTC date with the offset's time of day. LocalNotificationService
            // moves a time that has already passed to the next day: 07:30 requested at 09:00 UTC
            // first fires tomorrow at 07:30, then repeats every 24 hours.
            lns.LocalNotification(id, DateTime.UtcNow.Date.Add(datetimeoffset.TimeOfDay));
        }

        public void CancelDailyReminder()
        {
            LocalNotificationService.Cancel(id);
        }

        public async Task<bool> RegisterForAppLanguage(string[] tags)
        {
            var hub = new NotificationHub(Core.Constants.NotificationHubName,
                                          Core.Constants.NotificationHubEndpoint, global::Android.App.Application.Context);
            try
            {

                if (!MvvmCross.Mvx.IoCProvider.Resolve<ILocalPropertiesService>().IsThereNotificationToken())
                    return false;

                var token = MvvmCross.Mvx.IoCProvider.Resolve<ILocalPropertiesService>().GetNotificationToken();

                // In the template body, the hub fills $(message) and $(type) into the data payload
                // from the values sent with each notification.
                var templateBodyGCM = "{\"data\":{\"message\":\"$(message)\",\"type\":\"$(type)\"}}";

                await Task.Run(() =>
                {
                    try
                    {
                        var pnsHandle = hub.Register(token, tags).PNSHandle;
                        // Register yields the platform handle for the token. UnregisterAll then
                        // drops every registration on that handle, including the native one just
                        // made, before the template registration is added with the same tags.
                        hub.UnregisterAll(pnsHandle);

                        hub.RegisterTemplate(pnsHandle, "defaultTemplate", templateBodyGCM, tags);
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the task are written to the console and passed on, so the
                        // method returns false.
                        System.Console.WriteLine(ex.Message);
                        throw;
                    }
                });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return false;
            }
            System.Console.WriteLine("Registered for notifications, tag:" + tags);
            return true;
        }

      
    }
}
