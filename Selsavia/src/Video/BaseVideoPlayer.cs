/*
 * A shared video player element with a bindable source, controls flag, fill mode and read-only
 * current time; a platform renderer registered as NativeRenderer does the actual playback. Play is
 * forwarded to that renderer, and the renderer reports back through OnPlayerStateChanged, which
 * stores State and raises Playing, Paused or Completed. Until a renderer has set itself, Play does
 * nothing.
 */
using System;
using Xamarin.Forms;

namespace Selsavia.Video
{
    /// <summary>
    /// What a platform renderer offers the player; the renderer sets itself as NativeRenderer.
    /// </summary>
    public interface IVideoPlayerRenderer
    {
        void Play();
        void Pause();
        void Stop();
        bool CanStop();
    }

    public enum FillMode
    {
        Resize,
        ResizeAspect,
        ResizeAspectFill
    }

    public class BaseVideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(BaseVideoPlayer));
        /// <summary>
        /// Controls are shown by default; the fill mode defaults to ResizeAspect.
        /// </summary>
        public static readonly BindableProperty DisplayControlsProperty = BindableProperty.Create(nameof(DisplayControls), typeof(bool), typeof(BaseVideoPlayer), true);
        public static readonly BindableProperty FillModeProperty = BindableProperty.Create(nameof(FillMode), typeof(FillMode), typeof(BaseVideoPlayer), FillMode.ResizeAspect);
        /// <summary>
        /// CurrentTime has no setter; it changes only through this key passed to SetValue.
        /// </summary>
        public static readonly BindablePropertyKey CurrentTimePropertyKey = BindableProperty.CreateReadOnly(nameof(CurrentTime), typeof(TimeSpan), typeof(BaseVideoPlayer), TimeSpan.Zero);
        public static readonly BindableProperty CurrentTimeProperty = CurrentTimePropertyKey.BindableProperty;

        public event EventHandler<VideoPlayerEventArgs> Playing;
        public event EventHandler<VideoPlayerEventArgs> Paused;
        public event EventHandler<VideoPlayerEventArgs> Completed;

        public BaseVideoPlayer()
        {
        }

        /// <summary>
        /// The string becomes a VideoSource through the implicit conversion, so a null or blank
        /// string gives a null Source.
        /// </summary>
        public BaseVideoPlayer(string source, bool autoPlay = false) : this((VideoSource)source, autoPlay)
        {
        }

        public BaseVideoPlayer(VideoSource source, bool autoPlay = false)
        {
            Source = source;
            // AutoPlay is a plain property, not bindable, and is only stored here.
            AutoPlay = autoPlay;
        }

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool DisplayControls
        {
            get => (bool)GetValue(DisplayControlsProperty);
            set => SetValue(DisplayControlsProperty, value);
        }

        public FillMode FillMode
        {
            get => (FillMode)GetValue(FillModeProperty);
            set => SetValue(FillModeProperty, value);
        }

        public TimeSpan CurrentTime => (TimeSpan)GetValue(CurrentTimeProperty);

        public bool AutoPlay { get; set; }

        /// <summary>
        /// Idle, the enum's default, until the renderer reports a state.
        /// </summary>
        public PlayerState State { get; private set; }

        public IVideoPlayerRenderer NativeRenderer { get; set; }

        public void Play()
        {
            NativeRenderer?.Play();
        }

        /// <summary>
        /// Called by the renderer on each state change; raises the matching event.
        /// </summary>
        public void OnPlayerStateChanged(VideoPlayerStateChangedEventArgs e)
        {
            State = e.CurrentState;
            // Loaded, Failed and Idle update State without raising any event.
            var handler = e.CurrentState == PlayerState.Playing ? Playing
                : e.CurrentState == PlayerState.Paused ? Paused
                : e.CurrentState == PlayerState.Completed ? Completed : null;
            // The state-change args are passed as they are, so handlers also receive the reported
            // current time.
            handler?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The feed cell's player: a feed player under the name the cell's XAML uses.
    /// </summary>
    public class VideoPlayer : FeedVideoPlayer
    {
    }
}
