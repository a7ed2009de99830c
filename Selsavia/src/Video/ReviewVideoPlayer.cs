/*
 * A video player whose two-way RequestPlay flag plays on true and pauses, rather than stops, on
 * false. Stopping goes through StopCommand. The parameterless constructor builds that command
 * around NativeRenderer, so it can run only once a renderer is attached and reports CanStop. The
 * other constructors leave the command null, and Stop then calls the renderer directly.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Selsavia.Video
{
    public class ReviewVideoPlayer : BaseVideoPlayer
    {
        public static new readonly BindableProperty RequestPlayProperty = BindableProperty.Create(
            nameof(RequestPlay),
            typeof(bool),
            typeof(BaseVideoPlayer),
            default(bool),
            BindingMode.TwoWay,
            null,
            OnRequestPlay);

        public static readonly BindableProperty StopCommandProperty = BindableProperty.Create(
            nameof(StopCommand),
            typeof(ICommand),
            typeof(BaseVideoPlayer),
            default(ICommand),
            BindingMode.TwoWay,
            null,
            null);

        /// <summary>
        /// When set to true, the video start to play.
        /// When set to false, the video pause.
        /// </summary>
        public bool RequestPlay
        {
            get { return (bool)GetValue(RequestPlayProperty); }
            set { SetValue(RequestPlayProperty, value); }
        }
       
        
        private static void OnRequestPlay(BindableObject bindable, object oldValue, object newValue)
        {
            // A false value with no renderer attached has no effect, so a pause requested before
            // rendering does nothing.
            var requested = (bool)newValue;
            if (requested)
            {
                ((ReviewVideoPlayer)bindable).Play();
            }
            else if (((ReviewVideoPlayer)bindable).NativeRenderer != null)
            {
                ((ReviewVideoPlayer)bindable).NativeRenderer.Pause();
            }
        }
        public ReviewVideoPlayer() : base()
        {
            // The execute action keeps its own null check because calling Execute directly, as
            // Stop does, does not consult canExecute.
            StopCommand = new Command(execute: () =>
            {
                NativeRenderer?.Stop();
            },
            canExecute: () =>
            {
                // This is false until a renderer exists, so bound controls stay disabled before
                // rendering or while the renderer reports it cannot stop.
                return NativeRenderer != null && NativeRenderer.CanStop();
            });
        }

        public ReviewVideoPlayer(string source, bool autoPlay = default(bool)) : base(source, autoPlay)
        {
        }

        public ReviewVideoPlayer(VideoSource source, bool autoPlay = default(bool)) : base(source, autoPlay)
        {
        }

        public void Stop()
        {
            // StopCommand is non-null only after the parameterless constructor, so the fallback
            // covers instances built with a source.
            if (StopCommand != null)
                StopCommand.Execute(null);
            else
                NativeRenderer?.Stop();
        }

        public ICommand StopCommand
        {
            get => (ICommand)GetValue(StopCommandProperty);
            // The setter is private, so despite the two-way mode only this class assigns the
            // command and bindings can only read it.
            private set => SetValue(StopCommandProperty, value);
        }
    }
}
