/*
 * Opens the given absolute URL outside the app through Xamarin.Forms Device.OpenUri.
 */
using System;
using Selsavia.Core.Interfaces;
using Xamarin.Forms;

namespace Selsavia.Services
{
    public class WebNavigationService : IWebNavigationService
    {
        public void Navigate(string url)
        {
            Device.OpenUri(new Uri(url));
        }
    }
}
