// Stand-in for the Android device itself (not a real library): the main thread's message queue, the activity
// stack with its lifecycle, services, broadcasts, alarms, notifications and the log, run in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidStandIn
{
    // The main thread's queue: messages run in due order on the thread that pumps it.
    public sealed class MainLooper : SynchronizationContext
    {
        private readonly object _gate = new object();
        private readonly PriorityQueue<Action, (long Due, long Seq)> _queue = new PriorityQueue<Action, (long, long)>();
        private long _seq;
        private Thread _thread;

        // Runs after each message, as a frame of the screen would.
        public event Action Frame;

        /// <summary>
        /// Until Run has claimed a thread, every thread counts as the main one, whereas Android's
        /// main thread exists from process start.
        /// </summary>
        public bool IsMainThread => _thread == null || Thread.CurrentThread == _thread;

        public void Post(Action action, TimeSpan delay = default)
        {
            lock (_gate)
            {
                _queue.Enqueue(action, (Environment.TickCount64 + (long)Math.Max(0, delay.TotalMilliseconds), _seq++));
                Monitor.PulseAll(_gate);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }

            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    d(state);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        // Pumps on the calling thread, which becomes the main thread, until stop is set or the condition holds.
        // An exception from a message ends the app, as on a phone.
        public bool Run(CancellationToken stop, Func<bool> until = null)
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            while (!stop.IsCancellationRequested)
            {
                if (until != null && until())
                {
                    return true;
                }

                Action next = null;
                lock (_gate)
                {
                    if (_queue.TryPeek(out var action, out var key))
                    {
                        var wait = key.Due - Environment.TickCount64;
                        if (wait <= 0)
                        {
                            next = _queue.Dequeue();
                        }
                        else
                        {
                            Monitor.Wait(_gate, (int)Math.Min(wait, 50));
                        }
                    }
                    else
                    {
                        Monitor.Wait(_gate, 50);
                    }
                }

                if (next != null)
                {
                    try
                    {
                        next();
                        Frame?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Phone.WriteLog('E', "AndroidRuntime", "FATAL EXCEPTION: main\n" + ex);
                        throw;
                    }
                }
            }

            return until?.Invoke() ?? false;
        }
    }

    public static class Phone
    {
        private static readonly List<Activity> _stack = new List<Activity>();
        private static readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        private static readonly List<(PendingIntent Operation, Timer Timer)> _alarms = new List<(PendingIntent, Timer)>();
        private static readonly Dictionary<int, Notification> _notifications = new Dictionary<int, Notification>();
        /// <summary>
        /// Only these four system services exist here, and GetSystemService gives null for any
        /// other name, where Android returns its service.
        /// </summary>
        private static readonly Dictionary<string, Java.Lang.Object> _systemServices = new Dictionary<string, Java.Lang.Object>
        {
            [Context.AlarmService] = new AlarmManager(),
            [Context.NotificationService] = new NotificationManager(),
            [Context.InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
            [Context.AudioService] = new Android.Media.AudioManager(),
        };
        private static int _startId;

        public static MainLooper Looper { get; } = new MainLooper();
        public static string PackageName => "com.selsavia.droid";
        public static Android.App.Application AppContext { get; private set; }

        // The app's private files folder (Context.FilesDir); SELSAVIA_DATA_DIR names it, set by the host.
        public static string FilesDir { get; private set; }

        public static Type MainLauncher => ActivityTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
        public static IReadOnlyList<Activity> Activities => _stack.ToList();
        public static Activity TopActivity => _stack.LastOrDefault(a => !a.IsFinishing);
        public static IReadOnlyDictionary<int, Notification> Notifications => _notifications;

        // Activities found in the loaded app assemblies, as a manifest would list them.
        public static IEnumerable<Type> ActivityTypes => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetName().Name != "Mono.Android")
            .SelectMany(a => a.GetExportedTypes())
            .Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() != null);

        public static void Boot(string filesDir)
        {
            FilesDir = System.IO.Path.GetFullPath(filesDir);
            System.IO.Directory.CreateDirectory(FilesDir);
            Environment.SetEnvironmentVariable("SELSAVIA_DATA_DIR", FilesDir);
            AppContext ??= new Android.App.Application();
            System.Net.Http.HttpClient.DefaultProxy = new Radio();
        }

        // The phone's network: while Connectivity reports no Internet, connections go to a closed port and fail.
        private sealed class Radio : System.Net.IWebProxy
        {
            public System.Net.ICredentials Credentials { get; set; }

            public System.Uri GetProxy(System.Uri destination) => new System.Uri("http://127.0.0.1:9/");

            public bool IsBypassed(System.Uri host) => Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
        }

        // What tapping the launcher icon does.
        public static void Launch() => StartActivity(new Intent(Intent.ActionMain).SetComponent(MainLauncher));

        // What opening a link elsewhere on the phone does: the app's matching activity, or else the browser.
        public static void OpenLink(string uri) => StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));

        public static void StartActivity(Intent intent)
        {
            var type = intent.Component ?? ResolveView(intent);
            if (type == null)
            {
                // An intent that no app activity matches is only written to the console, whereas
                // Android would hand it to another app such as the browser, or throw
                // ActivityNotFoundException when none can take it.
                Console.WriteLine("Browser opened: " + intent.DataString);
                return;
            }

            Looper.Post(() => LaunchActivity(type, intent));
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
            {
                return;
            }

            activity.IsFinishing = true;
            Looper.Post(() => Destroy(activity));
        }

        private static Type ResolveView(Intent intent)
        {
            if (intent.Action != Intent.ActionView || !System.Uri.TryCreate(intent.DataString, UriKind.Absolute, out var uri))
            {
                return null;
            }

            // Only the VIEW action, the scheme, the host (with an optional leading "*." wildcard)
            // and an exact path are compared, and the first matching activity wins; categories,
            // ports and path prefixes or patterns, which Android also checks, are ignored.
            return ActivityTypes.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionView)
                && string.Equals(f.DataScheme, uri.Scheme, StringComparison.OrdinalIgnoreCase)
                && (f.DataHost == null || (f.DataHost.StartsWith("*.") ? uri.Host.EndsWith(f.DataHost.Substring(1), StringComparison.OrdinalIgnoreCase) : string.Equals(f.DataHost, uri.Host, StringComparison.OrdinalIgnoreCase)))
                && (f.DataPath == null || f.DataPath == uri.AbsolutePath)));
        }

        private static void LaunchActivity(Type type, Intent intent)
        {
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var previous = TopActivity;
            var existing = _stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && (attribute?.LaunchMode == LaunchMode.SingleTask || (attribute?.LaunchMode == LaunchMode.SingleTop && existing == previous)))
            {
                foreach (var above in _stack.SkipWhile(a => a != existing).Skip(1).ToList())
                {
                    above.IsFinishing = true;
                    Destroy(above);
                }

                existing.OnNewIntent(intent);
                Resume(existing);
                return;
            }

            Pause(previous);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _stack.Add(activity);
            activity.OnCreate(null);
            if (activity.IsFinishing)
            {
                Destroy(activity);
                return;
            }

            Resume(activity);
            if (previous != null)
            {
                Stop(previous);
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    previous.Finish();
                }
            }
        }

        private static void Pause(Activity activity)
        {
            if (activity?.IsResumed == true)
            {
                activity.IsResumed = false;
                activity.OnPause();
            }
        }

        private static void Stop(Activity activity)
        {
            Pause(activity);
            if (activity.IsStarted)
            {
                activity.IsStarted = false;
                activity.OnStop();
            }
        }

        private static void Resume(Activity activity)
        {
            if (!activity.IsStarted)
            {
                activity.IsStarted = true;
                activity.OnStart();
            }

            if (!activity.IsResumed)
            {
                activity.IsResumed = true;
                activity.OnResume();
            }
        }

        private static void Destroy(Activity activity)
        {
            if (activity.IsDestroyed)
            {
                return;
            }

            var wasTop = _stack.LastOrDefault() == activity;
            Stop(activity);
            _stack.Remove(activity);
            activity.IsDestroyed = true;
            activity.OnDestroy();
            if (wasTop && TopActivity != null)
            {
                Resume(TopActivity);
            }
        }

        public static ComponentName StartService(Intent intent)
        {
            Looper.Post(() =>
            {
                if (!_services.TryGetValue(intent.Component, out var service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    _services[intent.Component] = service;
                    service.OnCreate();
                }

                // Flags are always 0 and the returned StartCommandResult is not acted on, so there
                // is none of the restart or redelivery that Android offers.
                service.OnStartCommand(intent, 0, ++_startId);
            });
            return new ComponentName(intent.Component.FullName);
        }

        internal static void StopService(Service service)
        {
            Looper.Post(() =>
            {
                if (_services.Remove(service.GetType()))
                {
                    service.OnDestroy();
                }
            });
        }

        public static void SendBroadcast(Intent intent)
        {
            // Only explicit intents are delivered here, to a new instance of intent.Component;
            // Android also matches action-only broadcasts against receivers declared in the
            // manifest or registered at run time.
            Looper.Post(() => ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(AppContext, intent));
        }

        // An alarm sends its broadcast on the main thread when due, then again every interval.
        internal static void SetAlarm(PendingIntent operation, long triggerAtMillis, long intervalMillis)
        {
            CancelAlarm(operation);
            var due = Math.Max(0, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis());
            var timer = new Timer(_ => Looper.Post(operation.Send), null, due, intervalMillis > 0 ? intervalMillis : Timeout.Infinite);
            lock (_alarms)
            {
                _alarms.Add((operation, timer));
            }
        }

        internal static void CancelAlarm(PendingIntent operation)
        {
            lock (_alarms)
            {
                foreach (var alarm in _alarms.Where(a => a.Operation.SameAs(operation)).ToList())
                {
                    alarm.Timer.Dispose();
                    _alarms.Remove(alarm);
                }
            }
        }

        public static int PendingAlarms
        {
            get
            {
                lock (_alarms)
                {
                    return _alarms.Count;
                }
            }
        }

        internal static void Notify(int id, Notification notification)
        {
            _notifications[id] = notification;
            Console.WriteLine($"Notification {id} [{notification.ChannelId}]: {notification.Title} - {notification.Text}");
        }

        internal static void CancelNotification(int? id)
        {
            if (id == null)
            {
                _notifications.Clear();
            }
            else
            {
                _notifications.Remove(id.Value);
            }
        }

        // What tapping a posted notification does.
        public static void TapNotification(int id)
        {
            if (_notifications.TryGetValue(id, out var notification))
            {
                if (notification.AutoCancel)
                {
                    _notifications.Remove(id);
                }

                notification.ContentIntent?.Send();
            }
        }

        internal static Java.Lang.Object GetSystemService(string name) => _systemServices.TryGetValue(name, out var service) ? service : null;

        public static int WriteLog(char level, string tag, string message)
        {
            // Always returns 0, whereas Android's Log methods return the number of bytes written.
            Console.Error.WriteLine($"{level}/{tag}: {message}");
            return 0;
        }
    }
}
