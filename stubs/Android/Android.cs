// Stand-in for Mono.Android and the Android Support libraries (not the real library): the Android types the app
// uses. What a phone does (activities, services, broadcasts, alarms, notifications, log) is done by
// AndroidStandIn.Phone on this machine.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android
{
    public class Resource
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool NoHistory { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPath { get; set; }
        public bool AutoVerify { get; set; }
        public int Priority { get; set; }
    }

    public class Activity : ContextThemeWrapper
    {
        internal bool IsResumed;
        internal bool IsStarted;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        /// <summary>
        /// Always null in this stub; on Android it is the view that has focus in the activity, or
        /// null when none has.
        /// </summary>
        public View CurrentFocus => null;
        public Window Window { get; } = new Window();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void Finish() => Phone.Finish(this);

        /// <summary>
        /// Finishes every activity in Phone.Activities, unlike Android, which finishes this
        /// activity and only those below it in the same task that share its affinity.
        /// </summary>
        public void FinishAffinity()
        {
            foreach (var activity in Phone.Activities)
            {
                activity.Finish();
            }
        }
    }

    public class Application : ContextWrapper
    {
        public static Context Context => Phone.AppContext;
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// The default here is NotSticky, unlike Android's Service, whose default returns
        /// START_STICKY.
        /// </summary>
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public void StopSelf() => Phone.StopService(this);
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }

        /// <summary>
        /// The sound and audio attributes are ignored in this stub; on Android they become the
        /// channel's sound.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already kept is ignored here, while Android updates the
            // existing channel's name and description from it.
            Channels.TryAdd(channel.Id, channel);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        Immutable = 0x4000000,
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, int requestCode, Intent intent, bool broadcast)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            IsBroadcast = broadcast;
        }

        internal Context Context { get; }
        internal int RequestCode { get; }
        internal Intent Intent { get; }
        internal bool IsBroadcast { get; }

        /// <summary>
        /// The flags are ignored for both kinds and a new object is made on each call; on Android
        /// CancelCurrent first cancels a matching PendingIntent that already exists.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, true);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, false);

        // Two pending intents are the same when kind, request code, action, data and target class agree.
        internal bool SameAs(PendingIntent other) => other != null && IsBroadcast == other.IsBroadcast && RequestCode == other.RequestCode
            && Intent.Action == other.Intent.Action && Intent.DataString == other.Intent.DataString && Intent.Component == other.Intent.Component;

        public void Send()
        {
            if (IsBroadcast)
            {
                Phone.SendBroadcast(Intent);
            }
            else
            {
                Phone.StartActivity(Intent);
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
    }

    public class AlarmManager : Java.Lang.Object
    {
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Phone.SetAlarm(operation, triggerAtMillis, intervalMillis);

        public void Cancel(PendingIntent operation) => Phone.CancelAlarm(operation);
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string AudioService = "audio";

        public string PackageName => Phone.PackageName;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Context ApplicationContext => Phone.AppContext;

        public Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);

        public ComponentName StartService(Intent service) => Phone.StartService(service);

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent);

        public void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent);
    }

    public class ContextWrapper : Context
    {
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Type Component { get; private set; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetComponent(Type type)
        {
            Component = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }

    public enum IntentFilterPriority
    {
        LowPriority = -1000,
        HighPriority = 1000,
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
    }

    public class PackageManager : Java.Lang.Object
    {
        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == Phone.PackageName && Phone.MainLauncher != null ? new Intent(Intent.ActionMain).SetComponent(Phone.MainLauncher) : null;
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public IEnumerable<string> KeySet() => _values.Keys;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29,
    }

    public static class Build
    {
        /// <summary>
        /// Fixed values: every run reports this model and API level 29 with release 10, whatever
        /// the host, while Android reports the device's own.
        /// </summary>
        public static string Model => "Android stand-in";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    public class Parcel : Java.Lang.Object
    {
        private readonly Queue<int> _ints = new Queue<int>();

        public int ReadInt() => _ints.Dequeue();

        public void WriteInt(int value) => _ints.Enqueue(value);
    }

    public interface IParcelable : IJavaObject
    {
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
    }

    public interface IBinder : IJavaObject
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
    }

    // The device log (logcat) goes to standard error, one line per entry.
    public static class Log
    {
        public static int Debug(string tag, string msg) => Phone.WriteLog('D', tag, msg);

        public static int Info(string tag, string msg) => Phone.WriteLog('I', tag, msg);

        public static int Warn(string tag, string msg) => Phone.WriteLog('W', tag, msg);

        public static int Error(string tag, string msg) => Phone.WriteLog('E', tag, msg);
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Music = 3,
    }

    public class AudioManager : Java.Lang.Object
    {
        private readonly Dictionary<Stream, int> _volumes = new Dictionary<Stream, int> { [Stream.Music] = 8 };

        public int GetStreamVolume(Stream streamType) => _volumes.TryGetValue(streamType, out var volume) ? volume : 0;

        /// <summary>
        /// The maximum is fixed at 15, and SetStreamVolume below clamps to 0..15 and ignores its
        /// flags, so ShowUi shows nothing; on Android the maximum depends on the device and ShowUi
        /// shows the volume panel.
        /// </summary>
        public int GetStreamMaxVolume(Stream streamType) => 15;

        // What the volume keys set.
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags) => _volumes[streamType] = Math.Max(0, Math.Min(index, GetStreamMaxVolume(streamType)));
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
    }

    public class AudioAttributes : Java.Lang.Object
    {
    }

    // Records from the stand-in camera: the output file holds a placeholder clip.
    public class MediaRecorder : Java.Lang.Object
    {
        private string _outputFile;
        private DateTime _started;

        public void SetOutputFile(string path) => _outputFile = path;

        public void Prepare()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_outputFile)));
        }

        public void Start()
        {
            _started = DateTime.UtcNow;
            System.IO.File.WriteAllText(_outputFile, "placeholder video recorded " + _started.ToString("o") + "\n");
        }

        public void Stop()
        {
            System.IO.File.AppendAllText(_outputFile, "length " + (DateTime.UtcNow - _started).TotalSeconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " s\n");
        }

        public void Release()
        {
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }
        /// <summary>
        /// Always null in this stub, so HideSoftInputFromWindow returns false for this token and
        /// hides nothing; on Android a view that is attached to a window has that window's token.
        /// </summary>
        public IBinder WindowToken => null;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public void ClearFocus()
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Takes the size from each spec whatever its mode, unlike Android's default, which
            // uses the suggested minimum size when the mode is UNSPECIFIED.
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public virtual void RequestLayout()
        {
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;

            public static int MakeMeasureSpec(int size, int mode) => (size & 0x3FFFFFFF) | (mode & unchecked((int)0xC0000000));
        }

        public class BaseSavedState : Java.Lang.Object, IParcelable
        {
            protected BaseSavedState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            /// <summary>
            /// The Parcel and superState arguments are ignored and WriteToParcel writes nothing, so
            /// no base view state is saved or restored here, unlike Android.
            /// </summary>
            public BaseSavedState(Parcel source)
            {
            }

            public BaseSavedState(IParcelable superState)
            {
            }

            public virtual void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
            {
            }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class TextureView : View
    {
        public TextureView(Context context) : base(context)
        {
        }

        public TextureView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public TextureView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context)
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View(null);
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class Button : TextView
    {
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class CompoundButton : Button
    {
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Enum
        {
            private Mode(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        protected Drawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual void GetHotspotBounds(Android.Graphics.Rect outRect)
        {
        }

        public abstract class ConstantState : Java.Lang.Object
        {
            protected ConstantState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public abstract ConfigChanges ChangingConfigurations { get; }

            public abstract Drawable NewDrawable();
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.Notification _notification = new Android.App.Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(Android.App.PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            /// <summary>
            /// Returns the same Notification on every call, so setters called after Build still
            /// change it; Android's builder makes a new Notification on each Build.
            /// </summary>
            public Android.App.Notification Build() => _notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Android.App.Notification notification) => Phone.Notify(id, notification);

        public void Cancel(int id) => Phone.CancelNotification(id);

        public void CancelAll() => Phone.CancelNotification(null);
    }

    public class FragmentActivity : Android.App.Activity
    {
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private LayoutManager _layoutManager;

        public RecyclerView(Context context) : base(context)
        {
        }

        public Adapter GetAdapter() => _adapter;

        public void SetAdapter(Adapter adapter) => _adapter = adapter;

        public LayoutManager GetLayoutManager() => _layoutManager;

        public void SetLayoutManager(LayoutManager layout) => _layoutManager = layout;

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
        }

        public int Orientation { get; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        private SpanSizeLookup _spanSizeLookup;

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; }

        public virtual bool SupportsPredictiveItemAnimations() => true;

        /// <summary>
        /// GetSpanSizeLookup gives null until a lookup is set, unlike Android, whose
        /// GridLayoutManager starts with a DefaultSpanSizeLookup that gives every item one span.
        /// </summary>
        public virtual void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => _spanSizeLookup = spanSizeLookup;

        public SpanSizeLookup GetSpanSizeLookup() => _spanSizeLookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }
}
