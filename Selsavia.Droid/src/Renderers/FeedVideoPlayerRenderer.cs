/*
 * Registers the Android renderer for FeedVideoPlayer. It only forwards the context to
 * BaseVideoPlayerRenderer and adds no behaviour of its own.
 */
using Android.Content;
using Selsavia.Droid.Renderers;


[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(Selsavia.Video.FeedVideoPlayer), typeof(FeedVideoPlayerRenderer))]
namespace Selsavia.Droid.Renderers
{
    using log = Serilog.Log;

    /// <summary>
    /// Video renderer for android for PlayerMode.Feed
    /// </summary>
    public class FeedVideoPlayerRenderer : BaseVideoPlayerRenderer
    {
        public FeedVideoPlayerRenderer(Context context) : base(context)
        {
        }
    }
}
