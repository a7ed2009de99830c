/*
 * Adds a two-way bindable RequestPlay flag to the base video player, so a binding can drive
 * playback. Setting it true calls Play. Setting it false calls Stop on NativeRenderer, and does
 * nothing if no renderer is attached yet.
 */
using Xamarin.Forms;

namespace Selsavia.Video
{
    public class FeedVideoPlayer : BaseVideoPlayer
    {
        public static readonly BindableProperty RequestPlayProperty = BindableProperty.Create(
            nameof(RequestPlay),
            typeof(bool),
            typeof(BaseVideoPlayer),
            default(bool),
            BindingMode.TwoWay,
            null,
            OnRequestPlay);

        /// <summary>
        /// When set to true, the video start to play.
        /// When set to false, the video stops.
        /// </summary>
        public bool RequestPlay
        {
            get { return (bool)GetValue(RequestPlayProperty); }
            set { SetValue(RequestPlayProperty, value); }
        }       

        
        /// <summary>
        /// Runs when RequestPlay changes to a new value; newValue is always a bool because the
        /// property is typed bool.
        /// </summary>
        private static void OnRequestPlay(BindableObject bindable, object oldValue, object newValue)
        {
            var requested = (bool)newValue;
            if (requested)
            {
                ((BaseVideoPlayer)bindable).Play();
            }
            else if (((BaseVideoPlayer)bindable).NativeRenderer != null)
            {
                ((BaseVideoPlayer)bindable).NativeRenderer.Stop();
            }
        }

        public FeedVideoPlayer() : base()
        {
            // Only this parameterless constructor sets the 300 height and fill-and-expand layout;
            // the other two constructors leave layout to the base.
            HeightRequest = 300;
            HorizontalOptions = VerticalOptions = LayoutOptions.FillAndExpand;
        }

        public FeedVideoPlayer(string source, bool autoPlay = default(bool)) : base(source, autoPlay)
        {
        }

        public FeedVideoPlayer(VideoSource source, bool autoPlay = default(bool)) : base(source, autoPlay)
        {
        }
    }
}
