using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross;
using Selsavia.Core.Interfaces;
using System.Threading.Tasks;

namespace MedleyEditor.Droid.Service
{
    /// <summary>
    /// Runs the prepared video upload off the main thread and stops once it is done.
    /// </summary>
    public class AndroidLongRunningTaskService : Android.App.Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Task.Run(async () =>
            {
                try
                {
                    await Mvx.IoCProvider.Resolve<IBlobStorageRepo>().UploadVideoAsync();
                }
                finally
                {
                    StopSelf();
                }
            });
            return StartCommandResult.NotSticky;
        }
    }
}
