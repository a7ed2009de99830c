/*
 * Reports the current Xamarin.Forms main page's height and width as the device size. Each is 0
 * while there is no application or main page, and the status bar height is always 0.
 */
using Android.OS;
using Selsavia.Interfaces;
using MvvmCross;
using Xamarin.Forms;

namespace Selsavia.Droid
{
    public class DeviceSizes : IDeviceSizes
    {
        public double DeviceHeight => Application.Current?.MainPage == null
                      ? 0
                      : Application.Current.MainPage.Height;

        public double DeviceWidth => Application.Current?.MainPage == null
                      ? 0
                      : Application.Current.MainPage.Width;

        public int StatusBarHeight => 0;
    }
}
