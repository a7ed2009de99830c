/*
 * Declares gradient settings for a platform renderer to draw: start and end colors, both
 * transparent by default, and a direction that defaults to Horizontal. Also declares two layouts
 * that add nothing to RelativeLayout.
 */
using Xamarin.Forms;

namespace Selsavia.Views
{
    public enum ShadeOrientation
    {
        Horizontal,
        Vertical,
        BottomLeftTopRight
    }

    /// <summary>
    /// A box filled with a gradient from StartColor to EndColor; a platform renderer draws it.
    /// </summary>
    public class ShadeBoxView : BoxView
    {
        /// <summary>
        /// With neither color set, both ends of the gradient are transparent.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(ShadeBoxView), Color.Transparent);
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(ShadeBoxView), Color.Transparent);
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ShadeOrientation), typeof(ShadeBoxView), ShadeOrientation.Horizontal);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        public ShadeOrientation Orientation
        {
            get => (ShadeOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }

    public class WallTodayRelativeLayout : RelativeLayout
    {
    }

    public class WallYesterdayRelativeLayout : RelativeLayout
    {
    }
}
