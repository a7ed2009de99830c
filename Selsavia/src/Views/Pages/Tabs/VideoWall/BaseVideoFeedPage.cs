/*
 * Builds a list page whose rows are VideoCells bound to the view model's Previews and ItemsHeight,
 * and whose report and share popups arrive as messenger messages. On appearing it scrolls the
 * selected preview to the top, and when that row appears the view model is asked to play it.
 * Popups are laid over MainGrid only while the page is shown, which _shown tracks between
 * OnAppearing and OnDisappearing.
 */
using Selsavia.Converters;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages.Tabs.VideoWall;
using Selsavia.Views.Cells;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;

namespace Selsavia.Views.Pages.Tabs.VideoWall
{
    /// <summary>
    /// The feed of a wall: one VideoCell per preview, opened on the selected one, with the report
    /// and share popups its cells ask for.
    /// </summary>
    public class BaseVideoFeedPage : BasePage
    {
        private readonly ListView _list;
        /// <summary>
        /// Kept in fields because MvvmCross messenger subscriptions are weakly held by default and
        /// end once their token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _reportMessageToken;
        private readonly MvxSubscriptionToken _shareMessageToken;
        private bool _shown;

        public BaseVideoFeedPage()
        {
            // The title text comes from LanguageConverter, given the key "tabVideoWall" as its
            // parameter.
            SetBinding(TitleProperty, new Binding(".", converter: new LanguageConverter(), converterParameter: "tabVideoWall"));
            SetDynamicResource(TopBarStartColorProperty, "azureShade");
            SetDynamicResource(TopBarEndColorProperty, "lightGreenShade");
            TopBarHeight = 80;
            HasBackButton = true;
            IsList = true;
            // RecycleElement reuses cells while scrolling, so one VideoCell may show different
            // previews over its life.
            _list = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(() => new ViewCell { View = new VideoCell() })
            };
            _list.SetBinding(ListView.ItemsSourceProperty, nameof(BaseVideoFeedViewModel.Previews));
            _list.SetBinding(ListView.RowHeightProperty, nameof(BaseVideoFeedViewModel.ItemsHeight));
            _list.ItemAppearing += (s, e) =>
            {
                if (_list_ItemAppearing_ShouldReset(e))
                {
                    (DataContext as BaseVideoFeedViewModel)?.Play(SelectedVideo);
                }
            };
            BaseContent = _list;

            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _reportMessageToken = messenger.SubscribeOnMainThread<ReportPopupMessage>(msg => ShowPopup(new ReportPopup { BindingContext = msg.ViewModel }));
            _shareMessageToken = messenger.SubscribeOnMainThread<SharePopupMessage>(msg => ShowPopup(new SharePopup { BindingContext = msg.ViewModel }));
        }

        public VideoPreview SelectedVideo => (DataContext as BaseVideoFeedViewModel)?.SelectedPreview;

        /// <summary>
        /// True when the appearing row holds SelectedVideo, which then starts playing alone.
        /// </summary>
        protected virtual bool _list_ItemAppearing_ShouldReset(ItemVisibilityEventArgs e)
        {
            // Reference comparison, so only the same preview object starts play; a null item never
            // does.
            return e.Item != null && e.Item == SelectedVideo;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _shown = true;
            if (SelectedVideo != null)
            {
                // Unanimated; bringing the selected row into view raises ItemAppearing for it,
                // which leads to the Play request above.
                _list.ScrollTo(SelectedVideo, ScrollToPosition.Start, false);
            }
        }

        protected override void OnDisappearing()
        {
            _shown = false;
            base.OnDisappearing();
        }

        private void ShowPopup(Grid popup)
        {
            // Messages received while the page is hidden are dropped, not queued.
            if (!_shown)
            {
                return;
            }
            // The large row span lets the popup cover every row of MainGrid, and RaiseChild puts
            // it above the other children.
            Grid.SetRowSpan(popup, 99);
            MainGrid.Children.Add(popup);
            MainGrid.RaiseChild(popup);
            (popup as ReportPopup)?.Show();
            (popup as SharePopup)?.Show();
        }
    }
}
