/*
 * Starts AndroidLongRunningTaskService with an explicit intent on the application context. The
 * method awaits nothing and completes once StartService returns, not when the upload ends.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Util;
using Selsavia.Core.Interfaces;
using MedleyEditor.Droid.Service;
using System.Threading.Tasks;

namespace Selsavia.Droid.Services
{
    public class LongRunningTaskService : ILongRunningTaskService
    {
        public async Task StartVideoUpload()
        {
            var intent = new Intent(global::Android.App.Application.Context, typeof(AndroidLongRunningTaskService));
            global::Android.App.Application.Context.StartService(intent);
        }
    }
}
