/*
 * Full-screen overlay whose bottom panel slides up when Show is called and slides back down on
 * Close or Dismiss, after which the overlay takes itself out of its parent Grid. The constructor
 * sizes it to the main page, so that page must already be laid out.
 */
using System;
using Xamarin.Forms;

namespace Selsavia.Views.Popups
{
    public partial class DismissPopup : Grid
    {
        public Button DismissButton => this._dismissBtn;

        public DismissPopup()
        {
            InitializeComponent();

            HeightRequest = Application.Current.MainPage.Height;
            WidthRequest = Application.Current.MainPage.Width;
            // Starts the panel two thirds of the page height below its resting place, so it begins
            // hidden.
            _bottomPopup.TranslationY = (Application.Current.MainPage.Height * 2 / 3);
        }

        public void Dismiss(object sender, EventArgs e)
        {
            Close(sender, e);
        }
        
        public void Show()
        {
            new Animation(v => _bottomPopup.TranslationY = v, _bottomPopup.Height, 0 , Easing.SinOut).Commit(
                this,
                "ShowPopup",
                length: 500,
                easing: Easing.Linear,
                finished: async (d, b) =>
                {
                }
            );
        }

        public void Close(object sender, EventArgs e)
        {
            // Reuses the "ShowPopup" name, so committing this stops a Show animation that is still
            // running.
            new Animation(v => _bottomPopup.TranslationY = v, 0, _bottomPopup.Height, Easing.SinIn).Commit(
                this,
                "ShowPopup",
                length: 200,
                easing: Easing.Linear,
                finished: async (d, b) =>
                {
                    // Removal waits until the slide-out ends, so the panel stays visible while it
                    // moves down.
                    if (Parent != null) ((Grid)Parent).Children.Remove(this);
                }
            );
        }
    }
}
