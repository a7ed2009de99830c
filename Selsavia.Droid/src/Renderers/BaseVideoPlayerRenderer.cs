/*
 * Connects a BaseVideoPlayer element to a native VideoView. The element calls Play, Pause and Stop
 * through its NativeRenderer. The renderer then reports each state to the element through
 * OnPlayerStateChanged, along with the current position. A Source is turned into a file path
 * through VideoSourceHandler and is loaded both on attach and whenever Source changes.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Selsavia.Droid.Constants;
using Selsavia.Droid.SourceHandlers;
using Selsavia.Video;
using Xamarin.Forms.Platform.Android;
using VideoView = Selsavia.Droid.Widget.VideoView;

namespace Selsavia.Droid.Renderers
{
    /// <summary>
    /// Shows a BaseVideoPlayer in a native VideoView: loads its Source, plays, pauses and stops on the
    /// player's request, and reports each state change and the play time back to the player.
    /// </summary>
    public class BaseVideoPlayerRenderer : ViewRenderer<BaseVideoPlayer, VideoView>, IVideoPlayerRenderer
    {
        public BaseVideoPlayerRenderer(Context context) : base(context)
        {
        }

        protected override async void OnElementChanged(ElementChangedEventArgs<BaseVideoPlayer> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                // The old element's link is cleared, so it can no longer drive this renderer's
                // view.
                e.OldElement.NativeRenderer = null;
            }

            if (e.NewElement == null)
            {
                return;
            }

            // The native view is created and its Completion handler attached only once, even when
            // the element is swapped.
            if (Control == null)
            {
                SetNativeControl(new VideoView(Context));
                Control.Completion += OnCompleted;
            }

            // The link is set before loading, so an AutoPlay source can already call back through
            // it.
            e.NewElement.NativeRenderer = this;
            await LoadSourceAsync();
        }

        protected override async void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == BaseVideoPlayer.SourceProperty.PropertyName)
            {
                await LoadSourceAsync();
            }
        }

        private async System.Threading.Tasks.Task LoadSourceAsync()
        {
            var source = Element?.Source;
            // A null source, or a handler that gives back no path, leaves the view unchanged and
            // reports nothing.
            var path = source == null ? null : await VideoSourceHandler.Create(source).LoadVideoAsync(source);
            // Element is checked again after the await, because it can be detached while the
            // source is loading.
            if (!string.IsNullOrEmpty(path) && Element != null)
            {
                Control.SetVideoPath(path);
                Element.OnPlayerStateChanged(CreateVideoPlayerStateChangedEventArgs(PlayerState.Loaded));
                if (Element.AutoPlay)
                {
                    Play();
                }
            }
        }

        protected virtual void OnCompleted(object sender, EventArgs eventArgs)
        {
            // The end position is written to CurrentTime before Completed is reported, so handlers
            // see where playback stopped.
            Element?.SetValue(BaseVideoPlayer.CurrentTimePropertyKey, TimeSpan.FromMilliseconds(Control.CurrentPosition));
            Element?.OnPlayerStateChanged(CreateVideoPlayerStateChangedEventArgs(PlayerState.Completed));
        }

        public virtual void Play()
        {
            Control.Start();
            // Playing is reported only when the view has actually started, so a Start call that
            // has no effect raises no state change.
            if (Control.IsPlaying)
            {
                Element.OnPlayerStateChanged(CreateVideoPlayerStateChangedEventArgs(PlayerState.Playing));
            }
        }

        public virtual void Pause()
        {
            // Pausing a view that is not playing does nothing: CurrentTime is not written and no
            // state is reported.
            if (Control.IsPlaying)
            {
                Control.Pause();
                Element.SetValue(BaseVideoPlayer.CurrentTimePropertyKey, TimeSpan.FromMilliseconds(Control.CurrentPosition));
                Element.OnPlayerStateChanged(CreateVideoPlayerStateChangedEventArgs(PlayerState.Paused));
            }
        }

        public virtual void Stop()
        {
            var path = Control.VideoPath;
            Control.StopPlayback();
            if (path != null)
            {
                // The saved path is set again after StopPlayback, so a later Play has a source to
                // start from.
                Control.SetVideoPath(path);
            }

            // After a stop, CurrentTime is reset to zero and the state becomes Idle.
            Element.SetValue(BaseVideoPlayer.CurrentTimePropertyKey, TimeSpan.Zero);
            Element.OnPlayerStateChanged(CreateVideoPlayerStateChangedEventArgs(PlayerState.Idle));
        }

        /// <summary>
        /// The player can be stopped only while it is playing or paused, and never before the
        /// native view exists.
        /// </summary>
        public virtual bool CanStop() => Control != null && (Control.IsPlaying || Control.Status == MediaPlayerStatus.Paused);

        /// <summary>
        /// Without a native view, the reported position is zero.
        /// </summary>
        protected VideoPlayerStateChangedEventArgs CreateVideoPlayerStateChangedEventArgs(PlayerState state) =>
            new VideoPlayerStateChangedEventArgs(state, TimeSpan.FromMilliseconds(Control?.CurrentPosition ?? 0));
    }
}
