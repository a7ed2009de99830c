/*
 * Page whose back action is routed to the bound download view model's close command.
 */
using System;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using MvvmCross.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs.Profile
{
    public partial class DownloadPage : BasePage
    {
        public DownloadPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the data context is not a DownloadViewModel, the cast yields null and back does
        /// nothing.
        /// </summary>
        protected override void Back(object sender, EventArgs e)
        {
            (BindingContext.DataContext as Core.ViewModels.Pages.DownloadViewModel)?.CloseCommand.Execute();
        }
    }
}
