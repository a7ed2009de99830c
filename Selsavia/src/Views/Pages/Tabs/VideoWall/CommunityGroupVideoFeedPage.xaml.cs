/*
 * A video feed page that MvvmCross presents inside a navigation page, hosted by
 * CommunityGroupVideoWallViewModel and shown without animation. It adds two things to the shared
 * feed page: it notifies the view model's static instance after going back, and it decides when an
 * appearing list item counts as the selected video.
 */
using System;
using Selsavia.Core.Services;
using Selsavia.Core.ViewModels.Pages;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs.VideoWall
{
    [MvxContentPagePresentation(
        WrapInNavigationPage = true,
        HostViewModelType = typeof(CommunityGroupVideoWallViewModel),
        NoHistory = false,
        Animated = false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityGroupVideoFeedPage : BaseVideoFeedPage
    {
        protected override async void Back(object sender, EventArgs e)
    {
      base.Back(sender, e);

      // This runs after the base back handling has finished.
      CommunityGroupVideoWallViewModel.Instance.SetPageIsVisible();
    }


    protected override bool _list_ItemAppearing_ShouldReset(ItemVisibilityEventArgs e)
    {
      // The bounds check runs first, so the wall lookup only sees indexes from 0 to
      // PreviewsCount()-1. For example, with 3 previews, index 3 returns false without a lookup.
      return e.ItemIndex > -1 && e.ItemIndex < CommunityGroupVideoWallViewModel.Instance.PreviewsGroupsVM.PreviewsCount() && SelectedVideo == CommunityGroupVideoWallViewModel.Instance.PreviewsGroupsVM.GetVideoPreviewByWallIndex(e.ItemIndex);
    }
    }
}
