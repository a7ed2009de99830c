/*
 * Provides a shared page frame for MvvmCross Xamarin.Forms pages: a top bar with a gradient shade,
 * an optional image, titles, icons and a back button, above a scrolling content area that can be
 * switched to a list layout. Each bindable property's change callback writes its value straight
 * into named elements created by InitializeComponent, so the callbacks rely on those elements
 * existing. Several callbacks reorder the main grid's children with RaiseChild so that the scroll
 * view, the recording button layout, the back button and any BooleanChoosePopup keep that stacking
 * order. The scroll handler moves and fades the top bar as content scrolls, gated by MaxScroll,
 * which comes from the top bar height. On iOS the status bar height from the IoC container sets a
 * minimum bar height and pads the back button.
 */
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Helpers;
using Selsavia.Interfaces;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Forms.Views;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages
{
    [ContentProperty("BaseContent")]
    public partial class BasePage : MvxContentPage
    {
        public static readonly BindableProperty IsListProperty = BindableProperty.Create(nameof(IsList), typeof(bool), typeof(BasePage), false, 
            propertyChanged: OnIsListChanged);

        /// <summary>
        /// Only a change to true acts, and it moves the page into list layout; setting the value
        /// back to false does not restore the scroll layout.
        /// </summary>
        static void OnIsListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var b = (bool)newValue;
            if (b)
            {
                basePage.SwitchToListContent();
            }
        }

        public bool IsList
        {
            get { return (bool)GetValue(IsListProperty); }
            set { SetValue(IsListProperty, value); }
        }

        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.Create("HasBackButton", typeof(bool), typeof(BasePage), false,
            propertyChanged:HasBackButtonChanged);

        /// <summary>
        /// Only true is acted on, and false leaves the button's visibility unchanged. On iOS the
        /// top padding equals the status bar height, so a status bar of 20 gives padding
        /// (0,20,0,0).
        /// </summary>
        static void HasBackButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var b = (bool)newValue;
            if (b)
            {
                basePage._backButton.IsVisible = true;
                if(Device.RuntimePlatform == Device.iOS)
                {
                    var deviceSizes = Mvx.IoCProvider.Resolve<IDeviceSizes>();
                    int statusBar = deviceSizes.StatusBarHeight;
                    basePage._backButton.Padding = new Thickness(0, statusBar, 0, 0);
                }
            }
        }

        public bool HasBackButton
        {
            get { return (bool)GetValue(HasBackButtonProperty); }
            set { SetValue(HasBackButtonProperty, value); }
        }

        public static readonly BindableProperty MainTitleProperty = BindableProperty.Create("MainTitle", typeof(string), typeof(BasePage), "", 
            propertyChanged: OnMainTitleChanged);
        public static readonly BindableProperty SecondaryTitleProperty = BindableProperty.Create("SecondaryTitle", typeof(string), typeof(BasePage), "",
            propertyChanged: OnSecondaryTitleChanged);

        /// <summary>
        /// MainTitle is shown in _bottomTitle and SecondaryTitle in _topTitle. A null or empty
        /// value leaves the label as it was rather than hiding it.
        /// </summary>
        static void OnMainTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var s = (string)newValue;
            if (!string.IsNullOrEmpty(s))
            {
                basePage._bottomTitle.IsVisible = true;
                basePage._bottomTitle.Text = s;
                // Moves the shade view to the top of the top bar's stacking order after the label
                // becomes visible.
                basePage._topBar.RaiseChild(basePage._shadeView);
            }
        }

        public string MainTitle
        {
            get { return (string)GetValue(MainTitleProperty); }
            set { SetValue(MainTitleProperty, value); }
        }

        static void OnSecondaryTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var s = (string)newValue;
            if (!string.IsNullOrEmpty(s))
            {
                basePage._topTitle.IsVisible = true;
                basePage._topTitle.Text = s;
                basePage._topBar.RaiseChild(basePage._shadeView);
            }
        }

        public string SecondaryTitle
        {
            get { return (string)GetValue(SecondaryTitleProperty); }
            set { SetValue(SecondaryTitleProperty, value); }
        }

        /// <summary>
        /// Pulls the scroll container up so content starts beneath the titles. With TopBarHeight
        /// 100, a 20-high bottom title and a 15-high top title, the top margin is 100 - 30 - 20 -
        /// 15 = 35. This margin is also set by HasTopIconsChanged and OnTopBarHeightChanged, and
        /// whichever runs last wins.
        /// </summary>
        void TitlesSizeChanged(object sender, System.EventArgs e)
        {
            _scrollContainer.Margin = new Thickness(10, TopBarHeight - 30 - _bottomTitle.Height - _topTitle.Height, 10, 0);

        }

        public static readonly BindableProperty HasTopIconsProperty = BindableProperty.Create("HasTopIcons", typeof(bool), typeof(BasePage), false,
            propertyChanged: HasTopIconsChanged);

        static void HasTopIconsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var b = (bool)newValue;
            if (b)
            {
                // Reserves 40 units for the icon row: with TopBarHeight 100 the top margin becomes
                // 100 - 30 - 40 = 30. When the value turns false the margin is left alone and only
                // the icon container is hidden.
                basePage._scrollContainer.Margin = new Thickness(10, basePage.TopBarHeight - 30 - 40, 10, 0);
            }
            basePage._topIconsContainer.IsVisible = b;
        }

        public bool HasTopIcons
        {
            get { return (bool)GetValue(HasTopIconsProperty); }
            set { SetValue(HasTopIconsProperty, value); }
        }

        public static readonly BindableProperty FirstIconSourceProperty = BindableProperty.Create("FirstIconSource", typeof(string), typeof(BasePage), "",
            propertyChanged: OnFirstIconSourceChanged);

        static void OnFirstIconSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var s = (string)newValue;
            // A null or empty string is ignored and keeps the previous icon. Otherwise the string
            // goes through the same converter XAML uses for image sources.
            if (!string.IsNullOrEmpty(s))
            {
                var sourceConverter = new ImageSourceConverter();
                basePage._topFirstIcon.Source = (ImageSource)sourceConverter.ConvertFromInvariantString(s);
            }
        }

        public string FirstIconSource
        {
            get { return (string)GetValue(FirstIconSourceProperty); }
            set { SetValue(FirstIconSourceProperty, value); }
        }


        public static readonly BindableProperty SecondIconSourceProperty = BindableProperty.Create("SecondIconSource", typeof(string), typeof(BasePage), "",
            propertyChanged: OnSecondIconSourceChanged);

        static void OnSecondIconSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var s = (string)newValue;
            if (!string.IsNullOrEmpty(s))
            {
                var sourceConverter = new ImageSourceConverter();
                basePage._topSecondIcon.Source = (ImageSource)sourceConverter.ConvertFromInvariantString(s);
            }
        }

        public string SecondIconSource
        {
            get { return (string)GetValue(SecondIconSourceProperty); }
            set { SetValue(SecondIconSourceProperty, value); }
        }

        public static readonly BindableProperty BaseContentProperty = BindableProperty.Create("BaseContent", typeof(View), typeof(BasePage), new StackLayout(),
            propertyChanged: OnContentChanged);

        static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            // Puts the view into the inner content view, then forces the frame to lay out again so
            // its size follows the new content.
            basePage._content.Content = (View)newValue;
            basePage._mainFrame.ForceLayout();
        }

        public View BaseContent
        {
            get { return (View)GetValue(BaseContentProperty); }
            set { SetValue(BaseContentProperty, value); }
        }

        public static readonly BindableProperty TopBarSourceProperty = BindableProperty.Create("TopBarSource", typeof(ImageSource), typeof(BasePage), null,
            propertyChanged: OnTopBarImageChanged);

        static void OnTopBarImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // This callback never hides the image, because a null value is skipped. After the
            // image is shown, the shade and then the back button are raised in the top bar's
            // order. The shade is set to 60% opacity so the picture shows through the gradient.
            if(newValue != null)
            {
                var basePage = (BasePage)bindable;
                basePage._topBarImage.Source = (ImageSource)newValue;
                basePage._topBarImage.IsVisible = true;
                basePage._topBar.RaiseChild(basePage._shadeView);
                basePage._topBar.RaiseChild(basePage._backButton);
                basePage._shadeView.Opacity = 0.6f;
            }
        }

        /// <summary>
        /// The converter lets XAML set this property from a string.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource TopBarSource
        {
            get { return (ImageSource)GetValue(TopBarSourceProperty); }
            set { SetValue(TopBarSourceProperty, value); }
        }

        public static readonly BindableProperty TopBarHeightProperty = BindableProperty.Create("TopBarHeight", typeof(double), typeof(BasePage), 100d,
            propertyChanged:OnTopBarHeightChanged);

        /// <summary>
        /// Applies one height to the bar, its image and its shade, and records it as MaxScroll. On
        /// iOS the height is raised to at least the status bar height plus 50: with a status bar of
        /// 20, a requested 60 becomes 70 while 100 stays 100.
        /// </summary>
        static void OnTopBarHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            var d = (double)newValue;
            if (Device.RuntimePlatform == Device.iOS)
            {
                var deviceSizes = Mvx.IoCProvider.Resolve<IDeviceSizes>();
                int statusBar = deviceSizes.StatusBarHeight;
                if (d < statusBar + 50)
                {
                    d = statusBar + 50;
                }
            }
            basePage._topBar.HeightRequest = d;
            basePage._topBarImage.HeightRequest = d;
            basePage._shadeView.HeightRequest = d;
            basePage._topBar.ForceLayout();
            // A MaxScroll above zero is what lets Scroll move the bar.
            basePage.MaxScroll = d;
            // In list layout the content view starts right at the bar's height. Otherwise the
            // scroll container starts 30 above that height, so content begins over the bar's lower
            // edge.
            if (basePage.IsList)
            {
                basePage._content.Margin = new Thickness(10, d, 10, 0);
            }
            else
            {
                basePage._scrollContainer.Margin = new Thickness(10, d - 30, 10, 0);
            }
            // Restores the stacking order: scroll view, then the recording buttons, then the back
            // button on top. The first BooleanChoosePopup found in the grid is raised last so it
            // stays above all of them.
            basePage._mainGrid.RaiseChild(basePage._scrollView);
            basePage._mainGrid.RaiseChild(basePage._recordingButtonLayout);
            basePage._mainGrid.RaiseChild(basePage._backButton);
            var popup = basePage._mainGrid.Children.FirstOrDefault(item => item.GetType() == typeof(BooleanChoosePopup));
            if(popup != null)
            {
                basePage._mainGrid.RaiseChild(popup);
            }
        }

        public double TopBarHeight
        {
            get { return (double)GetValue(TopBarHeightProperty); }
            set { SetValue(TopBarHeightProperty, value); }
        }

        public static readonly BindableProperty TopBarStartColorProperty = BindableProperty.Create("TopBarStartColor", typeof(Color), typeof(BasePage), Color.Transparent,
            propertyChanged: OnTopBarStartColorChanged);

        static void OnTopBarStartColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            basePage._shadeView.StartColor = (Color)newValue;

        }

        public Color TopBarStartColor
        {
            get { return (Color)GetValue(TopBarStartColorProperty); }
            set { SetValue(TopBarStartColorProperty, value); }
        }

        public static readonly BindableProperty TopBarEndColorProperty = BindableProperty.Create("TopBarEndColor", typeof(Color), typeof(BasePage), Color.Transparent,
            propertyChanged: OnTopBarEndColorChanged);

        static void OnTopBarEndColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            basePage._shadeView.EndColor = (Color)newValue;
        }

        public Color TopBarEndColor
        {
            get { return (Color)GetValue(TopBarEndColorProperty); }
            set { SetValue(TopBarEndColorProperty, value); }
        }


        public static readonly BindableProperty TopBarShadeOrientationProperty = BindableProperty.Create("TopBarShadeOrientation", typeof(ShadeOrientation), typeof(BasePage), ShadeOrientation.Horizontal,
            propertyChanged: OnTopBarShadeOrientationChanged);

        static void OnTopBarShadeOrientationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            basePage._shadeView.Orientation = (ShadeOrientation)newValue;
        }

        public ShadeOrientation TopBarShadeOrientation
        {
            get { return (ShadeOrientation)GetValue(TopBarShadeOrientationProperty); }
            set { SetValue(TopBarShadeOrientationProperty, value); }
        }

        public static readonly BindableProperty RecordingButtonVisibleProperty = BindableProperty.Create("RecordingButtonVisible", typeof(bool), typeof(BasePage), false,
            propertyChanged: OnRecordingButtonVisibleChanged);

        static void OnRecordingButtonVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var basePage = (BasePage)bindable;
            // Shows or hides the recording buttons and raises them, then raises the popup again so
            // the buttons never cover it.
            basePage._recordingButtonLayout.IsVisible = (bool)newValue;
            basePage._mainGrid.RaiseChild(basePage._recordingButtonLayout);
            var popup = basePage._mainGrid.Children.FirstOrDefault(item => item.GetType() == typeof(BooleanChoosePopup));
            if (popup != null)
            {
                basePage._mainGrid.RaiseChild(popup);
            }
        }

        public bool RecordingButtonVisible
        {
            get { return (bool)GetValue(RecordingButtonVisibleProperty); }
            set { SetValue(RecordingButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Set from TopBarHeight; while it is 0 or less, Scroll leaves the bar unchanged and
        /// scrolls back to the top.
        /// </summary>
        public double MaxScroll { get; set; }

        public Grid MainGrid
        {
            get
            {
                return _mainGrid;
            }
        }

        /// <summary>
        /// These accessors expose the named XAML elements to derived pages; only MainGrid and
        /// MainContainer are public.
        /// </summary>
        protected Grid TopBar
        {
            get
            {
                return _topBar;
            }
        }

        protected Grid BackButton
        {
            get
            {
                return _backButton;
            }
        }

        protected ShadeBoxView ShadeView
        {
            get
            {
                return _shadeView;
            }
        }

        protected DinamicScrollView ScrollView
        {
            get
            {
                return _scrollView;
            }
        }

        /// <summary>
        /// Returns the scroll container, not the content view used in list layout.
        /// </summary>
        public StackLayout MainContainer
        {
            get
            {
                return _scrollContainer;
            }
        }

        protected Frame MainFrame
        {
            get
            {
                return _mainFrame;
            }
        }

        /// <summary>
        /// FirstTitle returns _topTitle, which SecondaryTitle fills, and SecondTitle returns
        /// _bottomTitle, which MainTitle fills.
        /// </summary>
        protected Label FirstTitle
        {
            get
            {
                return _topTitle;
            }
        }

        protected Label SecondTitle
        {
            get
            {
                return _bottomTitle;
            }
        }

        /// <summary>
        /// Flow direction is taken from the device before the XAML loads. The navigation bar and
        /// its back button are turned off so that only the page's own top bar shows.
        /// </summary>
        public BasePage()
        {
            base.FlowDirection = Device.FlowDirection;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            InitializeComponent();
        }

        /// <summary>
        /// Derived pages override Scroll rather than this handler, so this IsScrollEnabled check
        /// applies to them as well.
        /// </summary>
        private void Handle_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (!_scrollView.IsScrollEnabled)
            {
                return;
            }
            Scroll(sender, e);
        }

        /// <summary>
        /// Past the end of the content, the view is snapped back so it never scrolls further than
        /// bar height - 20 + frame height - viewport height. With a bar of 100, a frame of 800 and
        /// a viewport of 600, the limit is 280. If the limit is 0 or less, the view returns to the
        /// top instead.
        /// </summary>
        protected virtual void Scroll(object sender, ScrolledEventArgs e)
        {
            if (e.ScrollY >= 0 && MaxScroll > 0)
            {
                double maxYscroll = _topBar.Height - 20 + _mainFrame.Height - _scrollView.Height;
                if (e.ScrollY > maxYscroll)
                {
                    if (maxYscroll > 0)
                    {
                        _scrollView.ScrollToAsync(0, _topBar.Height - 20 + _mainFrame.Height - _scrollView.Height, false);
                    }
                    else
                    {
                        _scrollView.ScrollToAsync(0, 0, false);
                    }
                    return;
                }

                // Keeps the shade as tall as the bar's laid-out height before the bar is moved.
                _shadeView.HeightRequest = _topBar.Height;
                double topBarHeight = _topBar.Height;
                // y is used as a fraction of the bar. At 1 the bar and back button stay in place,
                // and at 0 they move up by half the bar height; a 100-high bar at y 0.4 moves by
                // (0.4 - 1) * 0.5 * 100 = -30.
                double y = MathHelper.ReMap(e.ScrollY, 0, topBarHeight, 1, 0);
                _topBar.TranslationY = (y - 1) * 0.5 * topBarHeight;
                _backButton.TranslationY = (y - 1) * 0.5 * topBarHeight;
                // Re-raised after each move so the scroll view, recording buttons and back button
                // keep their order over the shifted bar.
                _mainGrid.RaiseChild(_scrollView);
                _mainGrid.RaiseChild(_recordingButtonLayout);
                _mainGrid.RaiseChild(_backButton);
                // Opacity trails y by 0.25 and is capped at 1. At y 0 the bar is still 25% opaque,
                // and it is fully opaque for y of 0.75 or more.
                y = 0.25 + y;
                if (y > 1)
                {
                    y = 1;
                }
                _topBar.Opacity = y;
            }
            else
            {
                // A negative offset, or a MaxScroll of 0, makes the bar fully opaque and scrolls
                // back to the top.
                TopBar.Opacity = 1;
                _scrollView.ScrollToAsync(0, 0, false);
            }
        }

        /// <summary>
        /// These two methods replace the device flow direction set in the constructor.
        /// </summary>
        public void SetLTRAlignment()
        {
            FlowDirection = FlowDirection.LeftToRight;
        }

        public void SetRTLAlignment()
        {
            FlowDirection = FlowDirection.RightToLeft;
        }

        /// <summary>
        /// Swaps the scroll layout for the list layout. The frame is emptied, the scroll view
        /// leaves the grid, and the content view is added directly, below the top bar and under the
        /// back button.
        /// </summary>
        public void SwitchToListContent()
        {
            _mainFrame.Content = null;
            _mainGrid.Children.Remove(_scrollView);
            _mainGrid.Children.Add(_content);
            _mainGrid.RaiseChild(_content);
            _mainGrid.RaiseChild(_backButton);
            var top = TopBarHeight;
            // Uses the same iOS minimum as OnTopBarHeightChanged, the status bar height plus 50.
            if (Device.RuntimePlatform == Device.iOS)
            {
                top = System.Math.Max(top, Mvx.IoCProvider.Resolve<IDeviceSizes>().StatusBarHeight + 50);
            }
            _content.Margin = new Thickness(10, top, 10, 0);
            _mainGrid.ForceLayout();
            _content.ForceLayout();
        }

        /// <summary>
        /// Closes the page through the bound view model's CloseCommand. Nothing happens if the data
        /// context is not a BaseViewModel. The method is virtual so that a page can replace the
        /// back behaviour.
        /// </summary>
        protected virtual void Back(object sender, System.EventArgs e)
        {
            var viewModel = BindingContext.DataContext as BaseViewModel;
            if (viewModel != null)
            {
                viewModel.CloseCommand.Execute();
            }
        }

        void _recordButton_Clicked(object sender, System.EventArgs e)
        {
        }
    }
}
