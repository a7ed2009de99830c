/*
 * Declares controls that platform renderers draw: two subclasses that add nothing to their bases,
 * a web view that wraps passage HTML in a styled page, and a camera view whose aspect ratio and
 * camera choice are bindable properties.
 */
using Xamarin.Forms;

namespace Selsavia.CustomControls
{
    public class CustomCollectionView : CollectionView
    {
    }

    public class CustomSearchBar : SearchBar
    {
    }

    public enum WebViewFormatMode
    {
        HomePageMode,
        RecordPageMode
    }

    public class CustomWebView : WebView
    {
        public WebViewFormatMode WebViewFormatMode { get; set; }

        /// <summary>
        /// Shows the passage HTML; fontSizeAdjust is added to the base size of the mode.
        /// </summary>
        public void SetHTML(string html, int fontSizeAdjust = 0)
        {
            // Record pages start from 22 px and others from 18 px, e.g. RecordPageMode with
            // fontSizeAdjust -2 gives 20 px.
            var size = (WebViewFormatMode == WebViewFormatMode.RecordPageMode ? 22 : 18) + fontSizeAdjust;
            // The HTML is inserted as is inside the styled body; each call replaces Source.
            Source = new HtmlWebViewSource { Html = $"<html><body style=\"font-family:sans-serif;font-size:{size}px\">{html}</body></html>" };
        }
    }

    public enum CameraOptions
    {
        Front,
        Rear
    }

    /// <summary>
    /// The camera preview; the platform renderer shows the chosen camera and records.
    /// </summary>
    public class CameraView : View
    {
        /// <summary>
        /// Defaults to a 4:3 ratio, about 1.333, and the front camera.
        /// </summary>
        public static readonly BindableProperty AspectRatioProperty = BindableProperty.Create(nameof(AspectRatio), typeof(double), typeof(CameraView), 4d / 3);
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(nameof(Camera), typeof(CameraOptions), typeof(CameraView), CameraOptions.Front);

        public double AspectRatio
        {
            get => (double)GetValue(AspectRatioProperty);
            set => SetValue(AspectRatioProperty, value);
        }

        public CameraOptions Camera
        {
            get => (CameraOptions)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }
    }
}
