using System.Threading.Tasks;
using Selsavia.Core.Services;

namespace Selsavia.Droid.Services
{
    /// <summary>
    /// Actions from links run at once, unless the app was opened by the link: then they wait until
    /// the splash screen has handed over to the main screen.
    /// </summary>
    public class ExternalActionProcessorAndroid : ExternalActionProcessorBase
    {
        private TaskCompletionSource<bool> _started = Started();

        public static ExternalActionProcessorAndroid Instance { get; set; }

        public void MustWaitForStartup()
        {
            if (_started.Task.IsCompleted)
            {
                _started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        public void AppHasStarted() => _started.TrySetResult(true);

        public override Task WaitForAppStarted() => _started.Task;

        private static TaskCompletionSource<bool> Started()
        {
            var started = new TaskCompletionSource<bool>();
            started.SetResult(true);
            return started;
        }
    }
}
