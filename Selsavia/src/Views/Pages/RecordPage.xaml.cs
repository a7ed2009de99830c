/*
 * Shows text in a web view over a camera preview. It sizes the preview, top bar and scroll
 * container from the main page width, and animates the page into and out of a recording layout as
 * the view model's RecordingStatus changes. The constructor wires the buttons, the binding context
 * and camera events. OnDataContextChanged then subscribes to the view model, so a Verses change
 * re-renders the HTML and a status change calls EnterRecordingMode or LeaveRecordingMode. While
 * the page is idle, scrolling slides and fades the top bar. Layer order comes from repeated
 * RaiseChild calls, and the child raised last ends up on top.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.CustomControls;
using Selsavia.Helpers;
using Selsavia.Interfaces;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Logging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selsavia.Views.Pages
{
    [MvxContentPagePresentation(NoHistory = false)]
    public partial class RecordPage : MvxContentPage
    {
        /// <summary>
        /// Reads the binding context's DataContext on every access and yields null when it is not a
        /// RecordViewModel.
        /// </summary>
        RecordViewModel Vm => BindingContext.DataContext as RecordViewModel;
        /// <summary>
        /// Font size offset passed to SetHTML in steps of 2; the handlers keep it between -4 and
        /// 20.
        /// </summary>
        int _fontSizeAdjust;
        /// <summary>
        /// Set and cleared by the enter and leave transitions so that repeated status changes don't
        /// start the same transition twice.
        /// </summary>
        bool _isInRecordingMode;
        double _initialScrollContainerOffset;

        public RecordPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            _fontSizeIncrease.Clicked += IncrementFontSize;
            _fontSizeDecrease.Clicked += DecrementFontSize;
            BindingContextChanged += OnDataContextChanged;

            // Example for a width of 360: the offset is 360 - 120 - 25 = 215, so the container
            // starts 215 lower, with a top margin of 120 and matching bottom margin and padding.
            _initialScrollContainerOffset = Application.Current.MainPage.Width - Application.Current.MainPage.Width / 3 - 25;
            _scrollContainer.TranslationY = _initialScrollContainerOffset;
            _scrollContainer.Margin = new Thickness(10, Application.Current.MainPage.Width / 3, 10, _initialScrollContainerOffset);
            _scrollContainer.Padding = new Thickness(0, 0, 0, _initialScrollContainerOffset);

            // Uses _cameraView and _topBar, so it has to run after InitializeComponent.
            UpdateCameraAspectRatio();
            _cameraView.PropertyChanged += OnCameraPropertyChanged;

            if (Device.RuntimePlatform == Device.iOS)
            {
                var statusBarHeight = Mvx.IoCProvider.Resolve<IDeviceSizes>().StatusBarHeight;
                _backButton.Padding = new Thickness(0, statusBarHeight, 0, 0);
                _switchButton.Margin = new Thickness(0, 5 + statusBarHeight, 10, 0);
            }

            _switchButton.Clicked += Button_Clicked;
            // Anchoring at the top-right corner makes the ScaleTo(0.33) in EnterRecordingMode
            // shrink the bar toward that corner.
            _topBar.AnchorX = 1;
            _topBar.AnchorY = 0;
        }

        void OnCameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On a new aspect ratio the camera is resized, then the switch button is raised again
            // so it stays above the preview.
            if(e.PropertyName == nameof(_cameraView.AspectRatio))
            {
                UpdateCameraAspectRatio();
                _mainGrid.RaiseChild(_switchButton);
            }
        }

        protected override void OnAppearing()
        {
            // Analytics errors are sent to App Center and don't stop the page from appearing.
            try
            {
                this.LogSetCurrentScreen("RecordView");
                this.LogEvent("RecordViewShown");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // Only when idle; in recording mode the layer order set by EnterRecordingMode is left
            // in place.
            if (!_isInRecordingMode)
            {
                _mainGrid.RaiseChild(_switchButton);
            }
        }

        void UpdateCameraAspectRatio()
        {
            // Height beyond a square, split above and below. For width 360 and ratio 4/3 this is
            // 360 × (1/3) / 2 = 60, so the camera is 480 tall and shifted up by 60. On Android the
            // top bar grows to 420; on iOS it stays 360.
            var topBarBottomMargin = Application.Current.MainPage.Width * (_cameraView.AspectRatio - 1) / 2;

            if (Device.RuntimePlatform == Device.iOS)
            {
                _topBar.HeightRequest = Application.Current.MainPage.Width;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                _topBar.HeightRequest = Application.Current.MainPage.Width + topBarBottomMargin;
            }

            _cameraView.HeightRequest = Application.Current.MainPage.Width * _cameraView.AspectRatio;
            _cameraView.TranslationY = -topBarBottomMargin;
        }

        void IncrementFontSize(object sender, EventArgs e)
        {
            // Upper limit of 20, which allows ten increments from 0.
            if (_fontSizeAdjust < 20)
            {
                _fontSizeAdjust += 2;
                _webView.SetHTML(Vm.Verses, _fontSizeAdjust);
            }
        }

        void DecrementFontSize(object sender, EventArgs e)
        {
            // Lower limit of -4, which allows two decrements from 0.
            if (_fontSizeAdjust > -4)
            {
                _fontSizeAdjust -= 2;
                _webView.SetHTML(Vm.Verses, _fontSizeAdjust);
            }
        }

        void OnDataContextChanged(object sender, EventArgs e)
        {
            if (BindingContext.DataContext != null)
            {
                // The first render uses offset 0, and the subscription that follows keeps the HTML
                // and layout in step with later view model changes.
                _webView.SetHTML(Vm.Verses, 0);
                ((INotifyPropertyChanged)DataContext).PropertyChanged += OnVmPropertyChanged;
            }
        }

        void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Vm.Verses))
            {
                _webView.SetHTML(Vm.Verses, 0);
            }

            if (e.PropertyName == nameof(Vm.RecordingStatus))
            {
                // Any status other than Inactive enters recording mode, but only once, thanks to
                // the flag.
                if (Vm.RecordingStatus != RecordingStatus.Inactive && !_isInRecordingMode)
                {
                    EnterRecordingMode();
                }

                if (Vm.RecordingStatus == RecordingStatus.Inactive && _isInRecordingMode)
                {
                    LeaveRecordingMode();
                }
            }
        }

        /// <summary>
        /// Jumps to the top at once. The bar and container then translate while the awaited 750 ms
        /// scale runs, and only after that are the layers reordered with the top bar above the
        /// scroll view.
        /// </summary>
        async Task EnterRecordingMode()
        {
            _isInRecordingMode = true;
            _topBar.Opacity = 1;
            _cameraView.Opacity = 1;
            await _scrollView.ScrollToAsync(0, 0, false);
            _topBar.TranslateTo(0, 0, 750, Easing.CubicOut);
            _scrollContainer.TranslateTo(0, 0, 750, Easing.CubicInOut);
            await _topBar.ScaleTo(0.33, 750, Easing.CubicInOut);
            _mainGrid.RaiseChild(_scrollView);
            _mainGrid.RaiseChild(_topBar);
            _mainGrid.RaiseChild(_buttonLayout);
            _mainGrid.RaiseChild(_countdownLayout);
            _mainGrid.RaiseChild(_backButton);
            _switchButton.IsVisible = false;
        }

        /// <summary>
        /// Reorders the layers first without raising the top bar, then slides the container back to
        /// its initial offset and scales the bar to 1 over 1000 ms.
        /// </summary>
        async Task LeaveRecordingMode()
        {
            _isInRecordingMode = false;
            _mainGrid.RaiseChild(_scrollView);
            _mainGrid.RaiseChild(_countdownLayout);
            _mainGrid.RaiseChild(_buttonLayout);
            _mainGrid.RaiseChild(_backButton);
            _switchButton.IsVisible = true;
            await _scrollView.ScrollToAsync(0, 0, false);
            _scrollContainer.TranslateTo(0, _initialScrollContainerOffset, 1000, Easing.CubicInOut);
            await _topBar.ScaleTo(1, 1000, Easing.CubicInOut);
        }

        void Handle_Scrolled(object sender, ScrolledEventArgs e)
        {
            // While scrolling is disabled, offsets are ignored.
            if (!_scrollView.IsScrollEnabled)
            {
                return;
            }

            Scroll(sender, e);
        }

        protected virtual void Scroll(object sender, ScrolledEventArgs e)
        {
            // A negative offset or an active recording snaps back to the top at full opacity.
            if (e.ScrollY < 0 || Vm.RecordingStatus == RecordingStatus.Starting || Vm.RecordingStatus == RecordingStatus.Recording)
            {
                _topBar.Opacity = 1;
                _switchButton.Opacity = 1;
                _scrollView.ScrollToAsync(0, 0, false);
                return;
            }

            // Largest allowed offset. For example, 360 - 20 + 900 - 800 = 440.
            var max = _topBar.Height - 20 + _mainFrame.Height - _scrollView.Height;

            // Overscroll.
            if (e.ScrollY > max)
            {
                // When the content is no taller than the view, max is 0 or less, so the view
                // returns to 0.
                if (max > 0)
                {
                    _scrollView.ScrollToAsync(0, _topBar.Height - 20 + _mainFrame.Height - _scrollView.Height, false);
                }
                else
                {
                    _scrollView.ScrollToAsync(0, 0, false);
                }

                return;
            }

            if (Vm.RecordingStatus == RecordingStatus.Inactive)
            {
                var height = _topBar.Height;
                var factor = MathHelper.ReMap(e.ScrollY, 0, height, 1, 0);
                // A factor of 1 gives a translation of 0, and a factor of 0 gives minus half the
                // bar height.
                _topBar.TranslationY = (factor - 1) * 0.5 * height;
                _mainGrid.RaiseChild(_scrollView);
                _mainGrid.RaiseChild(_countdownLayout);
                _mainGrid.RaiseChild(_buttonLayout);
                _mainGrid.RaiseChild(_backButton);
                _mainGrid.RaiseChild(_switchButton);

                // Opacity is the factor plus 0.25, capped at 1. For example, a factor of 0.5 gives
                // 0.75.
                factor = 0.25 + factor;
                if (factor > 1)
                {
                    factor = 1;
                }

                _topBar.Opacity = factor;
                _switchButton.Opacity = factor;
                return;
            }

            // Any other status shows the bar at full opacity, untranslated and above the scroll
            // view.
            _topBar.Opacity = 1;
            _switchButton.Opacity = 1;
            _cameraView.Opacity = 1;
            _topBar.TranslationY = 0;
            _mainGrid.RaiseChild(_scrollView);
            _mainGrid.RaiseChild(_topBar);
            _mainGrid.RaiseChild(_countdownLayout);
            _mainGrid.RaiseChild(_buttonLayout);
            _mainGrid.RaiseChild(_backButton);
            _mainGrid.RaiseChild(_switchButton);
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Front becomes Rear, and any other value becomes Front.
            if (_cameraView.Camera == CameraOptions.Front)
            {
                _cameraView.Camera = CameraOptions.Rear;
            }
            else
            {
                _cameraView.Camera = CameraOptions.Front;
            }
        }
    }
}
