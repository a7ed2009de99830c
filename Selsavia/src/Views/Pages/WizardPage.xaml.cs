/*
 * Shows a wizard page without a navigation bar and reveals the finish button only while the
 * carousel rests on its last item, re-checking each time the carousel's position changes.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CarouselView.FormsPlugin.Abstractions;


using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Base;
using MvvmCross.Binding.Extensions;
using Xamarin.Essentials;

namespace Selsavia.Views.Pages
{
    [MvxContentPagePresentation(NoHistory = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardPage : MvxContentPage
    {
        public Grid MainGrid
        {
            get { return _mainGrid; }
        }

        public WizardPage()
        {
            // Mirrors the device's layout direction, so right-to-left devices get a mirrored page.
            FlowDirection = Device.FlowDirection;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Must follow InitializeComponent, which creates _carousel from the XAML.
            _carousel.PropertyChanged += _carousel_PropertyChanged;
        }
		
        private void _carousel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_carousel.Position))
            {
                // Positions are zero-based, so with four items only position 3 shows the button.
                if (_carousel.Position == _carousel.ItemsSource.Count() - 1)
                {
                    _finishBtn.IsVisible = true;
                }
                else
                {
                    _finishBtn.IsVisible = false;
                }
            }
        }
    }
}
