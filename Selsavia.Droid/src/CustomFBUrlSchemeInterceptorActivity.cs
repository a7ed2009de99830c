/*
 * Handles the browser redirect that ends a Facebook sign-in. Android sends a URI with the filtered
 * scheme here, and the activity brings MainActivity forward. It then passes the URI to the shared
 * Facebook authenticator's OnPageLoading so that object can finish the login, and closes itself.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;

namespace Selsavia.Droid
{
    /// <summary>
    /// Only VIEW intents whose URI scheme equals DataScheme reach this activity. NoHistory keeps it
    /// out of the back stack once it finishes.
    /// </summary>
    [Activity(Label = "CustomFBUrlSchemeInterceptorActivity", NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
    DataScheme = "fb000000000000000",
    AutoVerify = true)]
    public class CustomFBUrlSchemeInterceptorActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CustomTabsConfiguration.CustomTabsClosingMessage = null;
            // Intent.Data must be set. The Android URI is rebuilt as a System.Uri because that is
            // what OnPageLoading is given below.
            var uri_netfx = new System.Uri(Intent.Data.ToString());


            var intent = new Intent(this, typeof(MainActivity));

            StartActivity(intent);

            Repositories.FacebookAuthRepository.Auth.OnPageLoading(uri_netfx);

            Finish();
        }
    }
}
