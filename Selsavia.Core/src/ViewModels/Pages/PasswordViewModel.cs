using System;

using Selsavia.Core.Interfaces;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Logging;

namespace Selsavia.Core.ViewModels.Pages
{
    /// <summary>
    /// Web page for changing the password. It closes once the browser reaches the redirect address.
    /// </summary>
    public class PasswordViewModel:BaseViewModel
    {        
        private string _uri = "";
        public string Uri
        {
            get { return _uri; }
            set 
            { 
                // A prefix match, so a redirect carrying a query string or fragment still closes
                // the page; only on a new address, as the web view hands the bound one back.
                if(SetProperty(ref _uri, value) && _uri.StartsWith(Constants.AzureRedirectUrl))
                {
                    Close();
                }
            }
        }
            

        public PasswordViewModel(ICloudService cloudService,
                                 INavigationController navigationController,
                                 IMvxLogProvider logProvider,
                                 IMvxNavigationService navigationService)
                                 : base(cloudService, navigationController, logProvider, navigationService)
        {
            // Assigned through the property, so the redirect check also runs on the starting
            // address.
            Uri = Constants.ChangePasswordLink;
        }
    }
}
