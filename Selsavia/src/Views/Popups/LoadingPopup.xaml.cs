/*
 * Shows a loading overlay the size of the main page: Show scales the indicator in, with or without
 * animation, and Close removes the overlay from its parent Grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : Grid
    {
        public bool Animated { get; set; } = true;

        public LoadingPopup()
        {
            InitializeComponent();

            // The size is read once here, so the overlay does not follow later page resizes.
            HeightRequest = Application.Current.MainPage.Height;
            WidthRequest = Application.Current.MainPage.Width;
        }

        public void Show()
        {
            // The target scale is 1 on Android and 2 on other platforms.
            double scale = Device.RuntimePlatform == "Android" ? 1.0 : 2.0;
            if (Animated)
            {
                var PopupAnimation = new Animation((v) => _indicator.Scale = v, 0d, scale, Easing.SinOut);

                // Runs from scale 0 to the target over 500 ms, in 24 ms steps.
                PopupAnimation.Commit(this, "ShowPopup", 24, 500, Easing.Linear, async (d, b) =>
                {
                }, null);
            }
            else
            {
                _indicator.Scale = scale;
                IsVisible = true;
            }
        }

        public void Close()
        {
            // The parent must be a Grid for the cast below to work.
            _indicator.Scale = 0;
            ((Grid)Parent).Children.Remove(this);
        }
    }
}
