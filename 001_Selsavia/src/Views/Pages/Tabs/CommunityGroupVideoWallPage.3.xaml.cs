namespace Selsavia.Views.Pages.Tabs {
    using Selsavia.CustomControls;
    using Selsavia.Views.Cells;

    using MvvmCross.Forms.Presenters.Attributes;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_events")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityGroupVideoWallPage : BasePage {
        public CommunityGroupVideoWallPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Each template is built once per page, but its factory runs again for every header,
        /// footer or cell it produces, so the views are never shared between rows.
        /// </summary>
        private DataTemplate EmptyFooterTemplate { get; } = new DataTemplate(CreateEmptyFooter);

        private DataTemplate GroupHeaderTemplate { get; } = new DataTemplate(CreateGroupHeader);

        private DataTemplate VideoPreviewTemplate { get; } = new DataTemplate(() => new CommunityGroupVideoPreviewCell());

        /// <summary>
        /// A zero-height transparent box lets the footer take no visible space while still giving
        /// the list a concrete view.
        /// </summary>
        private static object CreateEmptyFooter() {
            return new BoxView {
                HeightRequest = 0d,
                Color = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
        }

        private static object CreateGroupHeader() {
            // With zero spacing the title sits directly under the separator, so the only gaps are
            // the 20 units above the line and 10 below the title.
            var container = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d,
                Padding = new Thickness(0d, 20d, 0d, 10d)
            };

            var separator = new BoxView {
                Color = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1d,
                Margin = new Thickness(0d)
            };
            container.Children.Add(separator);

            var title = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Gray,
                Margin = new Thickness(0d)
            };
            // "Name" resolves against the section's binding context; without such a property the
            // label stays empty.
            title.SetBinding(Label.TextProperty, "Name");
            container.Children.Add(title);

            return container;
        }
    }
}
