using Selsavia.Core.ViewModels.Pages.Tabs;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxTabbedPagePresentation(TabbedPosition.Tab, Icon = "tab_events", WrapInNavigationPage = true)]
    public partial class CommunityTabPage:BasePage
    {
        public CommunityTabPage()
        {
        }

        // Cell offering the creation of a new group

        private DataTemplate CreateGroupCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 30 };
                // The fixed 50-unit column matches the 50x50 icon frame, so the caption column
                // starts at a constant offset.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var image = new CachedImage
                {
                    BackgroundColor = (Color)GetStaticResource("mainPurple"),
                    Aspect = Aspect.AspectFit,
                    Source = "baseline_add_white_24.png",
                    HeightRequest = 50,
                    WidthRequest = 50,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // A corner radius of half the 50-unit size, together with clipping, turns the
                // square purple image into a circle.
                var frame = new Frame
                {
                    CornerRadius = 25,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Content = image
                };

                var stackLayout = new StackLayout();
                // The frame is wrapped in a StackLayout so it keeps its requested 50x50 size
                // instead of stretching to fill the cell.
                Grid.SetColumn(stackLayout, 0);
                stackLayout.Children.Add(frame);
                grid.Children.Add(stackLayout);

                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)GetStaticResource("darkText"),
                    FontSize = 17
                };
                Grid.SetColumn(label, 1);
                // Binds to the item itself, and the converter looks up the caption by the
                // "lblCreateGroup" key.
                label.SetBinding(Label.TextProperty, new Binding(".",
                    converter: (IValueConverter)GetStaticResource("LanguageConverter"),
                    converterParameter: "lblCreateGroup"));
                grid.Children.Add(label);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Page resources take precedence over application resources. If the key is in neither, the
        /// application dictionary indexer throws.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
