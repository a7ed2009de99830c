/*
 * Handles the redirect that ends a Google sign-in. A URI whose scheme matches the intent filter
 * arrives here, and MainActivity is started. The URI then goes to
 * GoogleAuthRepository.Auth.OnPageLoading so the shared authenticator can complete the flow, and
 * the activity finishes straight away.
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
    /// With SingleTop, an instance already on top of the task is reused and OnCreate below does not
    /// run for it. NoHistory drops the activity from the back stack.
    /// </summary>
    [Activity(Label = "CustomGoogleUrlSchemeInterceptorActivity", NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
    DataScheme = "com.googleusercontent.apps.your-google-client-id",
    AutoVerify = true)]
    public class CustomGoogleUrlSchemeInterceptorActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var uri_netfx = new System.Uri(Intent.Data.ToString());


            var intent = new Intent(this, typeof(MainActivity));

            StartActivity(intent);

            CustomTabsConfiguration.CustomTabsClosingMessage = null;

            Repositories.GoogleAuthRepository.Auth.OnPageLoading(uri_netfx);

            Finish();
        }
    }
}
