using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Plugin.CurrentActivity;
using Selsavia.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(Selsavia.Droid.Helpers.AndroidKeyboardHelper))]

namespace Selsavia.Droid.Helpers
{
    public class AndroidKeyboardHelper : IKeyboardHelper
    {
        /// <summary>
        /// Hides the soft keyboard and clears focus in the current activity. Does nothing unless the
        /// input method manager is available and an activity is current.
        /// </summary>
        public void HideKeyboard()
        {
            var context = (Context)CrossCurrentActivity.Current.Activity ?? Application.Context;
            var inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;

            if (inputMethodManager != null && context is Activity)
            {
                var activity = context as Activity;
                // The token is null when no view has focus.
                var token = (context as Activity).CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                activity.Window.DecorView.ClearFocus();
            }
        }
    }
}
