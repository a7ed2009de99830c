/*
 * A video wall list page hosted by VideoWallTabViewModel that follows the same pattern as the
 * community group feed page. After going back, it calls SetPageIsVisible on the tab view model's
 * static instance. An appearing item counts as the selected video only when its index falls inside
 * that instance's previews.
 */
using System;
using MvvmCross.Forms.Presenters.Attributes;

using Selsavia.Core.Services;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs.VideoWall
{
    [MvxContentPagePresentation(
        WrapInNavigationPage = true,
        HostViewModelType = typeof(VideoWallTabViewModel),
        NoHistory = false,
        Animated = false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoWallListPage : BaseVideoFeedPage
    {

    protected override async void Back(object sender, EventArgs e)
    {
      base.Back(sender, e);

      VideoWallTabViewModel.Instance.SetPageIsVisible();
    }

    protected override bool _list_ItemAppearing_ShouldReset(ItemVisibilityEventArgs e)
    {
      // For example, with 5 previews, index -1 or 5 returns false, and index 2 returns true only
      // if wall item 2 equals SelectedVideo.
      return e.ItemIndex > -1 && e.ItemIndex < VideoWallTabViewModel.Instance.PreviewsGroupsVM.PreviewsCount() && SelectedVideo == VideoWallTabViewModel.Instance.PreviewsGroupsVM.GetVideoPreviewByWallIndex(e.ItemIndex);
    }
    }
}
