using Xamarin.Forms;

namespace Selsavia.Views.Pages.Tabs
{
    public partial class CommunityTabPage : BasePage
    {
        private sealed partial class ch
        {
            internal object LoadDataTemplate()
            {
                Xamarin.Forms.ColumnDefinition columnDefinition = new Xamarin.Forms.ColumnDefinition { Width = GridLength.Auto };
                // The star column takes the width left after the auto icon column and the 30
                // spacing, so long names truncate at the tail instead of pushing the row wider.
                Xamarin.Forms.ColumnDefinition columnDefinition0 = new Xamarin.Forms.ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) };

                Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid { ColumnSpacing = 30.0 };
                grid.ColumnDefinitions.Add(columnDefinition);
                grid.ColumnDefinitions.Add(columnDefinition0);

                // The same placeholder is used while the icon loads and when it fails, so a row
                // never shows an empty circle.
                FFImageLoading.Forms.CachedImage cachedImage = new FFImageLoading.Forms.CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("tab_profilec.png"),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("tab_profilec.png")
                };
                // The binding paths assume each row's context has a CommunityGroup with IconURL
                // and CommunityGroupName, plus Owner on the row itself.
                cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "CommunityGroup.IconURL");

                // Corner radius 25 on a 50x50 frame is half the side, so clipping with
                // IsClippedToBounds turns the square image into a circle; changing the size needs
                // the radius changed to match.
                Xamarin.Forms.Frame frame = new Xamarin.Forms.Frame
                {
                    CornerRadius = 25f,
                    HeightRequest = 50.0,
                    WidthRequest = 50.0,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0.0),
                    Margin = new Thickness(0.0),
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Content = cachedImage
                };

                Xamarin.Forms.StackLayout stackLayout = new Xamarin.Forms.StackLayout();
                Grid.SetColumn(stackLayout, 0);
                stackLayout.Children.Add(frame);
                grid.Children.Add(stackLayout);

                Xamarin.Forms.StackLayout stackLayout0 = new Xamarin.Forms.StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
                Grid.SetColumn(stackLayout0, 1);

                Xamarin.Forms.Label label = new Xamarin.Forms.Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                label.TextColor = (Color)FindResource("darkText");
                label.SetBinding(Label.TextProperty, "CommunityGroup.CommunityGroupName");
                label.FontSize = 17.0;
                stackLayout0.Children.Add(label);

                Xamarin.Forms.Label label0 = new Xamarin.Forms.Label
                {
                    Margin = new Thickness(0.0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label0.FontSize = 13.0;
                label0.SetBinding(Label.TextProperty, "Owner");
                // The style is applied after FontSize is set, so any font size the style sets
                // replaces 13; TextColor is set after it and overrides any colour in the style.
                label0.Style = (Style)FindResource("BtnProfileOption");
                label0.TextColor = (Color)FindResource("mediumGrey");
                stackLayout0.Children.Add(label0);

                grid.Children.Add(stackLayout0);

                Xamarin.Forms.ViewCell viewCell = new Xamarin.Forms.ViewCell();
                viewCell.View = grid;
                return viewCell;
            }

            /// <summary>
            /// Looks up a resource key by walking parentValues in order, then Application.Current,
            /// so the nearest owner that defines the key wins; returns null when nothing has it,
            /// and the casts at the call sites then throw.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        // The TryGetValue calls are guarded on Resources being non-null, so an
                        // element without a dictionary is skipped rather than ending the search.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                        if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out object applicationValue))
                            return applicationValue;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object currentValue))
                    return currentValue;

                return null;
            }
        }
    }
}
