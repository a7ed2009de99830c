using Selsavia.Core.Util;
using Selsavia.Core.ViewModels.Pages.Tabs;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Selsavia.Views.Pages.Tabs
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_events")]
    public partial class CommunityTabPage : BasePage
    {
        private ViewCell CreateCommunityGroupCell()
        {
            var grid = new Grid { ColumnSpacing = 30d };
            // The Auto column sizes to the icon, and the Star column gives the name all remaining
            // width, where long names are cut at the tail.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The same file serves as loading and error placeholder, so a row never shows a blank
            // space while the URL loads or when it fails.
            var icon = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                LoadingPlaceholder = ImageSource.FromFile("tab_profilec.png"),
                ErrorPlaceholder = ImageSource.FromFile("tab_profilec.png")
            };
            // Each cell's binding context must expose a CommunityGroup property with IconURL and
            // CommunityGroupName.
            icon.SetBinding(CachedImage.SourceProperty, "CommunityGroup.IconURL");

            // CornerRadius is half of the 50x50 size, so the frame clips the icon to a circle;
            // change all three together or the icon stops being round.
            var iconFrame = new Frame
            {
                CornerRadius = 25f,
                HeightRequest = 50d,
                WidthRequest = 50d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0d),
                Margin = new Thickness(0d),
                IsClippedToBounds = true,
                HasShadow = false,
                Content = icon
            };

            var iconLayout = new StackLayout();
            Grid.SetColumn(iconLayout, 0);
            iconLayout.Children.Add(iconFrame);
            grid.Children.Add(iconLayout);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = GetDarkTextColor(),
                FontSize = 17d
            };
            nameLabel.SetBinding(Label.TextProperty, "CommunityGroup.CommunityGroupName");

            var nameLayout = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetColumn(nameLayout, 1);
            nameLayout.Children.Add(nameLabel);
            grid.Children.Add(nameLayout);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// The page's own "darkText" resource is preferred; otherwise the application resource is
        /// used, which throws if that key is also missing.
        /// </summary>
        private Color GetDarkTextColor()
        {
            if (Resources != null && Resources.TryGetValue("darkText", out var value))
                return (Color)value;
            return (Color)Application.Current.Resources["darkText"];
        }
    }
}
