/*
 * Builds a list cell that shows a swipeable carousel of image tiles, with a text label pinned near
 * its lower left. The constructor calls LoadDataTemplate, which places a full-size grid in a
 * relative layout and fills the grid with the carousel from GenerateCarousel. GenerateCarousel
 * takes its item template from GenerateChurchItemDataTemplate. The finished layout is assigned to
 * View as the last step.
 */
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Selsavia.Views.Cells
{
    public partial class CommunityCellView : ViewCell
    {
        public CommunityCellView()
        {
            LoadDataTemplate();
        }
        private void LoadDataTemplate()
        {
            var relativeLayout = new RelativeLayout();

            // Main Grid

            var mainGrid = new Grid();

            // A zero-height first row leaves all visible space to the star-sized row.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 0 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength( 1, GridUnitType.Star) });

            // These constraints are re-evaluated on each layout pass, so a 400x300 parent yields a
            // 400x300 grid.
            relativeLayout.Children.Add(mainGrid,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    })
            );

            var carouselView = GenerateCarousel();

            mainGrid.Children.Add(carouselView, 0, 2);

            var backNameLabel = new Label
            {
                FontSize = 30,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Device.RuntimePlatform
            };

            // Assignments after the initializer win, so the label's final color and text come from
            // these lines.
            backNameLabel.Margin = new Thickness(0, 0, 0, 3);
            // The "lightText" key must exist in the application resources for this lookup to
            // succeed.
            backNameLabel.TextColor = (Color)App.Current.Resources["lightText"];
            backNameLabel.Text = "Church";

            relativeLayout.Children.Add(backNameLabel,
                yConstraint: Constraint.RelativeToParent((parent) =>
                {
                    // Keeps the label's bottom one twentieth of the parent height above the
                    // bottom: parent height 400 and label height 20 give y = 400 - 20 - 20 = 360.
                    return (parent.Height - backNameLabel.Height - (parent.Height / 20));
                }),
                xConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return 1;
                }),
                widthConstraint: Constraint.RelativeToParent((parent) =>
                {
                    // The label spans half the cell's width.
                    return parent.Width / 2;
                }),
                heightConstraint: Constraint.RelativeToView(mainGrid, (parent, sibling) =>
                {
                    // Label height is a twentieth of the parent, e.g. 20 for a 400-high cell.
                    return (parent.Height / 20);
                })
                );

            // The relative layout becomes the cell's displayed content.
            this.View = relativeLayout;

        }

        // Methods

        private CarouselView.FormsPlugin.Abstractions.CarouselView GenerateCarousel()
        {
            var carouselView = new CarouselView.FormsPlugin.Abstractions.CarouselView();
            carouselView.BackgroundColor = Color.Transparent;
            // Each item is laid out at 90 by 90, with 20 units between pages.
            carouselView.ItemWidth = 90;
            carouselView.ItemHeight = 90;
            carouselView.EnableSwipe = false;
            carouselView.EnableSwipe = true;
            carouselView.InterPageSpacing = 20;
            carouselView.HorizontalOptions = LayoutOptions.FillAndExpand;
            carouselView.ShowArrows = false;
            
            DataTemplate dataTemplate = GenerateChurchItemDataTemplate();
            carouselView.ItemTemplate = dataTemplate;

            return carouselView;

        }

        private DataTemplate GenerateChurchItemDataTemplate()
        {
            // The factory runs for each realized item, so every tile gets its own grid and image.
            // It binds nothing, so each tile shows the same bundled picture.
            var dataTemplate = new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.Margin = new Thickness(0, 20, 0, 20);
                var image = new CachedImage();
                image.Margin = new Thickness(0, 0, 0, 3);
                image.Source = "logo_40pt.png";
                image.HorizontalOptions = LayoutOptions.FillAndExpand;
                image.VerticalOptions = LayoutOptions.FillAndExpand;
                grid.Children.Add(image);
                return grid;
            });
            return dataTemplate;
        }

    }
}
