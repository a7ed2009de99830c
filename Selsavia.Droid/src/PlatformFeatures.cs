/*
 * Android implementation of IPlatformFeatures. It gives the app's package name and a lowercase hex
 * SHA-1 of a UTF-8 string, and it can close the app's activities.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Selsavia.Video;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selsavia.Droid
{
    public class PlatformFeatures : IPlatformFeatures
    {
        #region IPlatformFeatures

        public string PackageName => Android.App.Application.Context.PackageName;

        public string HashSha1(string value)
        {
            var hash = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(value));
            // Each byte becomes two lowercase hex digits, so byte 10 gives "0a". The 20-byte SHA-1
            // result therefore becomes a 40-character string.
            return string.Join(string.Empty, hash.Select(b => b.ToString("x2")).ToArray());
        }

        public void Exit()
        {
            // When Forms.Context is not an Activity, Exit does nothing. Otherwise FinishAffinity
            // closes this activity and those below it in the task that share its affinity.
            if (Forms.Context is Activity activity)
            {
                activity.FinishAffinity();
            }
        }
        #endregion
    }
}
