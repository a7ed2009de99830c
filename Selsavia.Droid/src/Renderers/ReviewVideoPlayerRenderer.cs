/*
 * Registers the renderer for ReviewVideoPlayer, which keeps the video parked at its start. After
 * the element changes, when playback completes and on Stop, it seeks the control to 1. After
 * completion and on Stop it also reloads the source, resets CurrentTime to zero and reports
 * Loaded. Play resumes a paused video in place instead of going through the base.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Selsavia.Droid.Constants;
using Selsavia.Droid.Renderers;
using Selsavia.Droid.SourceHandlers;
using Selsavia.Video;
using Plugin.CurrentActivity;
using Serilog.Sinks.Droid;
using Xamarin.Forms.Platform.Android;
using VideoView = Selsavia.Droid.Widget.VideoView;


[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(Selsavia.Video.ReviewVideoPlayer), typeof(ReviewVideoPlayerRenderer))]
namespace Selsavia.Droid.Renderers
{
    using log = Serilog.Log;

    /// <summary>
    /// Video renderer for android for PlayerMode.Review
    /// </summary>
    public class ReviewVideoPlayerRenderer : BaseVideoPlayerRenderer
    {
        public ReviewVideoPlayerRenderer(Context context) : base(context)
        {
        }

        protected override async void OnElementChanged(ElementChangedEventArgs<BaseVideoPlayer> e)
        {
            base.OnElementChanged(e);
            Control.SeekTo(1);
        }

        protected override void OnCompleted(object sender, EventArgs eventArgs)
        {
            base.OnCompleted(sender, eventArgs);
            UpdatePath();
            Control.SeekTo(1);
        }

        /// <summary>
        /// Picks a handler for the element's current source and loads a path from it. Only a
        /// non-empty path resets CurrentTime, sets the control's path and raises Loaded. A null or
        /// empty path leaves the player unchanged.
        /// </summary>
        async Task UpdatePath()
        {
            var mediaView = Element;
            var source = mediaView?.Source;
            var handler = VideoSourceHandler.Create(source);
            var path = await handler.LoadVideoAsync(source);
            if (!string.IsNullOrEmpty(path))
            {
                mediaView.SetValue(BaseVideoPlayer.CurrentTimePropertyKey, TimeSpan.Zero);
                Control.SetVideoPath(path);
                Element.OnPlayerStateChanged(CreateVideoPlayerStateChangedEventArgs(PlayerState.Loaded));
            }
        }

        public override async void Play()
        {
            // A paused control is resumed with Start, so playback continues from where it stopped.
            // Any other status uses the base Play.
            if (Control.Status == MediaPlayerStatus.Paused)
            {
                Control.Start();
            }
            else
            {
                base.Play();
            }
        }

        public override void Stop()
        {
            // StopPlayback runs only in the states CanStop accepts, but the source is reloaded
            // either way.
            if (CanStop())
            {
                Control?.StopPlayback();
            }

            UpdatePath();
            Control.SeekTo(1);
        }

        /// <summary>
        /// Stopping is allowed when a control exists and is playing or in the Playing, Prepared,
        /// Paused or PlaybackCompleted status. A null control gives false.
        /// </summary>
        public override bool CanStop()
        {
            var video = Control;
            if (video == null)
                return false;
            return video.IsPlaying
                   || video.Status == MediaPlayerStatus.Playing
                   || video.Status == MediaPlayerStatus.Prepared
                   || video.Status == MediaPlayerStatus.Paused
                   || video.Status == MediaPlayerStatus.PlaybackCompleted;
        }
    }
}
