// Stand-in for the plug-in's older CarouselView (not the real library): a Forms view that keeps the settings the
// app gives it; it shows nothing.
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselView : View
    {
        public int ItemWidth { get; set; }

        public int ItemHeight { get; set; }

        public bool EnableSwipe { get; set; }

        public int InterPageSpacing { get; set; }

        public bool ShowArrows { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }
}
