// Stand-in for MvvmCross (not the real library): singletons, the settable main-thread dispatcher, exceptions.
using System;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.Logging;

namespace MvvmCross.Base
{
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }

    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        protected MvxSingleton()
        {
            if (Instance != null)
            {
                throw new MvxException("Only one instance of " + typeof(TInterface).Name + " may exist");
            }
            Instance = this as TInterface;
        }
    }

    public interface IMvxMainThreadAsyncDispatcher
    {
        bool IsOnMainThread { get; }
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }

    /// <summary>
    /// Runs work inline by default. A platform installs its UI-thread dispatcher in Instance,
    /// e.g. a subclass overriding IsOnMainThread and Post.
    /// </summary>
    public class MvxMainThreadDispatcher : IMvxMainThreadAsyncDispatcher
    {
        public static IMvxMainThreadAsyncDispatcher Instance { get; set; } = new MvxMainThreadDispatcher();

        /// <summary>
        /// This is always true here, so Post runs only in a subclass that overrides it. In
        /// MvvmCross each platform's dispatcher decides this.
        /// </summary>
        public virtual bool IsOnMainThread => true;

        protected virtual void Post(Action action) => action();

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            return ExecuteOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            }, maskExceptions);
        }

        public Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                return RunAsync(action, maskExceptions);
            }
            var done = new TaskCompletionSource<bool>();
            Post(async () =>
            {
                try
                {
                    await RunAsync(action, maskExceptions);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        private static async Task RunAsync(Func<Task> action, bool maskExceptions)
        {
            try
            {
                await action();
            }
            catch (Exception e) when (maskExceptions)
            {
                MvxLog.Instance?.Error(e, "Exception masked on the main thread");
            }
        }
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message) : base(message)
        {
        }

        public MvxException(Exception innerException, string message) : base(message, innerException)
        {
        }
    }
}

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }
}
