/*
 * Drives a community group's video wall tab: a grouped grid of video previews, a collapsing top
 * bar, a volume toast, and leave and settings actions for the group. The collection view's
 * Scrolled event is the scroll source, since the outer ScrollView has scrolling turned off. On iOS
 * the page moves MainFrame by hand, and Scroll fades and shifts the top bar. Settled visible index
 * ranges are debounced and then passed to the view model's Init, which may also page in more
 * items. Loading popups and page closing arrive as messenger messages handled on the main thread.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs.VideoWall;
using Selsavia.Helpers;
using Selsavia.Views.Cells;
using Selsavia.Views.Popups;
using Selsavia.Views.Pages.Tabs.VideoWall;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{

  [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true,
    Icon = "tab_events")]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class CommunityGroupVideoWallPage : BasePage
  {
    /// <summary>
    /// Resolved once in the constructor and reused to publish loading messages from the leave flow.
    /// </summary>
    private IMvxMessenger _messenger;
    private bool _isVisible = false;
    private readonly MvxSubscriptionToken _closeMessageToken;
    private readonly MvxSubscriptionToken _loadingMessageToken;
    private readonly MvxSubscriptionToken _groupJoinMessageToken;
    /// <summary>
    /// A single popup instance, added to MainGrid on each show message and closed on each hide
    /// message.
    /// </summary>
    private LoadingPopup _lp = new LoadingPopup();
    /// <summary>
    /// The last visible index range reported by Scrolled, which a pending StartTimeObserver
    /// compares against to tell whether a newer scroll has replaced it.
    /// </summary>
    private int _lFirstVisibleItemIndex = 0;
    private int _lLastVisibleItemIndex = 0;
    /// <summary>
    /// Set on each Init call made by StartTimeObserver, so that Init runs at most once per second.
    /// </summary>
    private DateTime _lastInitTime = DateTime.Now;

    public CommunityGroupVideoWallPage()
    {
      InitializeComponent();

      // Scrolling is driven by the collection view's Scrolled handler instead, which forwards
      // offsets to Scroll on iOS.
      ScrollView.IsScrollEnabled = false;

      if(Device.RuntimePlatform == Device.Android)
      {
        _indicator.HeightRequest = 25;
        _indicator.WidthRequest = 25;
      }

      // Both subscriptions are attached before any binding occurs, so the first ItemsSource change
      // is seen and skipped through dummyItemsSourceLoad.
      _collectionView.PropertyChanged += Collection_PropertyChanged;
      _volumeToast.PropertyChanged += _volumeToast_PropertyChanged;
      _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
      _closeMessageToken = _messenger.SubscribeOnMainThread<CloseMessage>(OnCloseMessage);

      _loadingMessageToken = _messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);

      // https://forums.xamarin.com/discussion/109085/xamarin-forms-property-changed-executing-too-often-platform-differences-android-100-ios-5
      if (Device.RuntimePlatform == Device.iOS)
      {
        // Kept hidden until OnAppearing makes it visible again on the main thread.
        _collectionView.IsVisible = false;
      }

      HasBackButton = true;
      // Puts the back button above the other children of MainGrid, and Scroll does the same again
      // after raising ScrollView.
      MainGrid.RaiseChild(BackButton);

      _settingsButton.Clicked += OnSettingsClicked;
      _leaveButton.Clicked += OnLeaveClicked;
    }

    /// <summary>
    /// Set to false by the first ItemsSource change, so wall height is recalculated only from the
    /// second change on.
    /// </summary>
    bool dummyItemsSourceLoad = true;

    private void ShowHideLoading(LoadingPopupMessage m)
    {
      if (m.ShowIt)
      {
        MainGrid.Children.Add(_lp);
        _lp.Show();
      }
      else
      {
        _lp.Close();
      }
    }

    private async void OnLeaveClicked(object sender, System.EventArgs e)
    {
      var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
      var langConv = Mvx.IoCProvider.Resolve<ILanguageConverter>();

      // For members this opens a confirmation popup whose title is the translated leave label plus
      // the group name and a question mark. First needs at least one member flagged IsOwner.
      // Non-members simply go back.
      if (vm.CommunityGroupVM.IsMember)
      {
        ShowGroupLeaveMessage(langConv.Convert("lblLeaveGroup") + vm.CommunityGroupVM.CommunityGroup.CommunityGroupName + "?",
          langConv.Convert("lblCancel"),
          vm.CommunityGroupVM.CommunityGroup.IconURL,
          langConv.Convert("lblOwner") + " " + vm.CommunityGroupVM.CommunityGroup.GroupMembers.Where(u => u.IsOwner).First().UserName);
      }
      else
      {
        await Navigation.PopAsync();
      }
    }

    private async void OnPopupYesButton(object sender, EventArgs e)
    {
      var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
      var repo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();
      var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();

      // The loading message goes through the messenger, so ShowHideLoading runs on the main thread
      // even though the handler is async.
      _messenger.Publish(new LoadingPopupMessage(this)
      { ShowIt = true });

      // The current user is matched by Id in the cached member list, and First needs that user to
      // be present in it.
      var member = vm.CommunityGroupVM.CommunityGroup.GroupMembers.Where(x => x.UserId == cloudService.LoggedUser.Id).First();

      // An owner gets no deletion and stays on the page; only the loading popup is shown and then
      // hidden.
      if (!member.IsOwner)
      {
        // When youre not the owner of the group, you are allowed to leave
        if (await repo.DeleteCommunityGroupMember(member))
        {
          await Navigation.PopAsync();
        }
      }
      // Runs after both a successful and a failed deletion, so the loading popup is hidden again
      // unless an exception is thrown earlier.
      _messenger.Publish(new LoadingPopupMessage(this)
      { ShowIt = false });
    }

    private void ShowGroupLeaveMessage(string title, string cancelText,
      string imageSouce, string owner)
    {
      // The check uses the exact runtime type, so only one leave popup can sit in MainGrid at a
      // time and repeated taps do nothing.
      if (!MainGrid.Children.Any(item => item.GetType() == typeof(CommunityGroupJoinPopup)))
      {
        CommunityGroupJoinPopup joinPopup = new CommunityGroupJoinPopup()
        {
          BindingContext = new Selsavia.Core.ViewModels.Popup.CommunityGroupJoinPopupViewModel(title, cancelText, imageSouce, owner)
        };
        joinPopup.YesButton.Clicked += OnPopupYesButton;
        MainGrid.Children.Add(joinPopup);
        joinPopup.Show();
      }
    }

    private async void OnSettingsClicked(object sender, System.EventArgs e)
    {
      var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
      // Non-admins get no response. Admins get a CommunityGroupAdminViewModel built by hand from
      // resolved services and the current group, wrapped in an MvxBindingContext so the page can
      // read DataContext as this page does.
      if (vm.IsAdmin)
      {
        var navController = Mvx.IoCProvider.Resolve<INavigationController>();
        var langConv = Mvx.IoCProvider.Resolve<ILanguageConverter>();
        var repo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();
        var navService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
        var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        var logP = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
        var checkPermission = Mvx.IoCProvider.Resolve<ICheckPermission>();
        var blobStorageRepo = Mvx.IoCProvider.Resolve<IBlobStorageRepo>();
        var vmAdmin = new CommunityGroupAdminViewModel(vm.CommunityGroupVM.CommunityGroup, repo, langConv, cloudService,
          navController, logP, navService, messenger, checkPermission, blobStorageRepo);
        var page = new CommunityGroupAdminPage();
        page.BindingContext = new MvxBindingContext() { DataContext = vmAdmin };
        await Navigation.PushAsync(page);
      }
    }

    private void _volumeToast_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Reacts only when IsVisible turns true, so the toast animates once for each change from
      // hidden to shown.
      if (e.PropertyName == "IsVisible" && _volumeToast.IsVisible == true)
      {
        ShowToast();
      }
    }

    private void ShowToast()
    {
      // Opacity goes from 0 to 1 and scale from 0.5 to 1 together over 1000 ms. After a further
      // 3000 ms HideToast reverses both over 500 ms under the same animation name.
      Animation fadeAnimation = new Animation(v => _volumeToast.Opacity = v, 0, 1, Easing.SinIn);
      Animation scaleAnimation = new Animation(v => _volumeToast.Scale = v, 0.5, 1, Easing.SinIn);

      var parent = new Animation();
      parent.Add(0, 1, fadeAnimation);
      parent.Add(0, 1, scaleAnimation);

      parent.Commit(this, "HintAnimation", length: 1000, easing: Easing.Linear, finished: async (d, b) =>
      {
        await Task.Delay(3000);
        HideToast();
      });
    }

    private void HideToast()
    {
      Animation fadeAnimation = new Animation(v => _volumeToast.Opacity = v, 1, 0, Easing.SinOut);
      Animation scaleAnimation = new Animation(v => _volumeToast.Scale = v, 1, 0.5, Easing.SinOut);

      var parent = new Animation();
      parent.Add(0, 1, fadeAnimation);
      parent.Add(0, 1, scaleAnimation);

      parent.Commit(this, "HintAnimation", length: 500, easing: Easing.Linear);
    }

    private async Task StartTimeObserver(int first, int last)
    {
      try
      {
        var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
        // A debounce: after one second, a call whose range no longer matches the latest one from
        // Scrolled returns. For example, a scroll to 3..11 and then to 6..14 within that second
        // lets only the second call continue.
        await Task.Delay(1000);
        if (last != _lLastVisibleItemIndex || first != _lFirstVisibleItemIndex)
        {
          return;
        }

        if (vm != null)
        {
          // A throttle on top of the debounce: Init runs only if more than 1000 ms have passed
          // since the last Init.
          if (DateTime.Now.Subtract(_lastInitTime).TotalMilliseconds > 1000)
          {
            _lastInitTime = DateTime.Now;
            vm.Init(_lFirstVisibleItemIndex, _lLastVisibleItemIndex);
            if (Device.RuntimePlatform == Device.Android)
            {
              // On Android paging is manual. With 30 previews, a last visible index of 29 reaches
              // PreviewsCount() - 1 and calls LoadMore.
              if ((_lLastVisibleItemIndex) >= (vm.PreviewsGroupsVM.PreviewsCount() - 1))
              {
                vm.LoadMore();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are reported to App Center and not rethrown, because this task is started without
        // being awaited.
        Crashes.TrackError(ex);
      }
    }

    private void _collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
    {
      var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;

      try
      {
        // Any change in the first visible row stops Init work already running before a new range
        // is scheduled.
        if (vm != null && e.FirstVisibleItemIndex != _lFirstVisibleItemIndex)
        {
          vm.StopInit();
        }

        // The last clause restarts the observer at the end of the list even when the indices are
        // unchanged, so Android can ask for more items again.
        if (_lFirstVisibleItemIndex != e.FirstVisibleItemIndex ||
            _lLastVisibleItemIndex != e.LastVisibleItemIndex ||
            e.LastVisibleItemIndex >= vm.PreviewsGroupsVM.PreviewsCount())
        {
          _lFirstVisibleItemIndex = e.FirstVisibleItemIndex;
          _lLastVisibleItemIndex = e.LastVisibleItemIndex;

          _ = StartTimeObserver(e.FirstVisibleItemIndex, e.LastVisibleItemIndex);
        }
      }
      catch (Exception ex)
      {
        Crashes.TrackError(ex);
      }

      if (Device.RuntimePlatform == Device.iOS)
      {
        // This checks whether the frame's bottom edge, at TopBar.Height - 20 - offset +
        // MainFrame.Height, sits above the page bottom. For example, 100 - 50 + 600 = 650 is less
        // than a Height of 700. The frame is pinned only when it is at least as tall as the page.
        if (TopBar.Height - 20 - e.VerticalOffset + MainFrame.Height < Height)
        {
          if (Height - MainFrame.Height <= 0)
          {
            MainFrame.TranslationY = Height - MainFrame.Height - (TopBar.Height - 20);
          }
          return;
        }
        else if (e.VerticalOffset > TopBarHeight + 25)
        {
          TopBar.Opacity = 0;
          MainFrame.TranslationY = -(TopBar.Height + 25);
          return;
        }
        // Between those two limits the offset is passed to Scroll for the top bar fade, and the
        // frame moves up by exactly the scroll offset.
        Scroll(this, new ScrolledEventArgs(0, e.VerticalOffset));
        MainFrame.TranslationY = -e.VerticalOffset;
        MainFrame.ForceLayout();
      }
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // Posted to the main thread so the iOS collection view hidden in the constructor is revealed
      // after the page has started appearing.
      Device.BeginInvokeOnMainThread(() =>
      {
        if (Device.RuntimePlatform == Device.iOS)
        {
          _collectionView.IsVisible = true;
        }
      });

      Init();
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
    }

    public void Init()
    {
      _isVisible = true;
      var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
      if (vm != null)
      {
        // SetPageIsVisible runs on the thread pool, so Init returns without waiting for it.
        Task.Run(async () =>
        {
          vm.SetPageIsVisible();
        });
      }
    }

    private async void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
      // This also ignores the SelectionChanged raised when the selection is reset to null after
      // navigation, and the check on Model skips previews that have no model.
      if (_collectionView.SelectedItem == null)
      {
        return;
      }

      if (((VideoPreview)_collectionView.SelectedItem).Model == null)
      {
        return;
      }

      _isVisible = false;

      var navController = Mvx.IoCProvider.Resolve<INavigationController>();
      var localPropertiesService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
      var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
      var navService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
      var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
      var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

      var videoPreviews = new List<VideoPreview>();

      // All preview groups are joined into one list in group order, so the feed can move across
      // group boundaries from the selected item.
      foreach (var group in vm.PreviewsGroupsVM.PreviewsGroups)
      {
        videoPreviews.AddRange(group);
      }

      var feedViewModel = new CommunityGroupVideoFeedViewModel(messenger, cloudService, localPropertiesService,
        navController, logProvider, navService, videoPreviews, (VideoPreview)_collectionView.SelectedItem);

      var feedPage = new CommunityGroupVideoFeedPage();

      feedPage.BindingContext = new MvxBindingContext() { DataContext = feedViewModel };
      if (_collectionView.SelectedItem != null)
      {
        await Navigation.PushAsync(feedPage);
        // Clearing the selection lets the same preview be tapped again after returning from the
        // feed.
        _collectionView.SelectedItem = null;
      }
    }

    bool activateHeightListener = false;

    private void Collection_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Android returns here, so the non-iOS branch further down runs only on other platforms.
      if (Device.RuntimePlatform == Device.Android)
      {
        return;
      }

      if (e.PropertyName == "HeightRequest")
      {
        var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
        if (vm != null)
        {
          // With fewer than 24 items the container is sized from the page, at Height + 20 -
          // TopBar.HeightRequest. Otherwise it follows the collection's requested height, and the
          // frame is made 20 smaller than that height.
          if (_collectionView.ItemsSource.Count() < 24)
          {
            if (Device.RuntimePlatform == Device.iOS)
            {
              MainContainer.HeightRequest = this.Height + 20 - TopBar.HeightRequest;
              activateHeightListener = true;
              MainContainer.ForceLayout();
              MainFrame.ForceLayout();
              return;
            }
          }
          else
          {
            if (Device.RuntimePlatform == Device.iOS)
            {
              MainContainer.HeightRequest = _collectionView.HeightRequest - TopBar.HeightRequest;
              MainFrame.HeightRequest = _collectionView.HeightRequest - 20;
              MainContainer.ForceLayout();
              MainFrame.ForceLayout();
              return;
            }
          }
        }
      }

      if (e.PropertyName == "ItemsSource")
      {
        if (dummyItemsSourceLoad)
        {
          dummyItemsSourceLoad = false;
          return;
        }
        var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
        if (vm != null)
        {
          if (Device.RuntimePlatform == Device.iOS)
          {
            if (_collectionView.ItemsSource.Count() < 24)
            {
              // The wall height is one ItemHeight per row of three, rounded up to count a partial
              // row, so 10 items give 4 rows.
              vm.WallHeight = vm.ItemHeight * ((_collectionView.ItemsSource.Count() + 2) / 3);
              ScrollView.ForceLayout();
            }
            else
            {
              ScrollView.ForceLayout();
            }
          }
          else
          {
            if (_collectionView.ItemsSource.Count() < vm.LastItem)
            {
              // Here only full rows are counted. With ItemHeight 112 and 10 items the result is 10
              // + 112 * 3 = 346.
              vm.WallHeight = 10 + (vm.ItemHeight * (_collectionView.ItemsSource.Count() / 3));
            }
          }
        }
      }
    }

    protected override void Scroll(object sender, ScrolledEventArgs e)
    {

      // A negative offset, or no scrollable range, resets the top bar to fully opaque and scrolls
      // back to the top.
      if (e.ScrollY < 0 || MaxScroll <= 0)
      {
        TopBar.Opacity = 1;
        ScrollView.ScrollToAsync(0, 0, false);
        return;
      }

      // The largest meaningful offset is the visible top bar (height minus 20) plus the frame
      // height, minus the ScrollView height. Any larger offset scrolls back to the top.
      double maxScroll = TopBar.Height - 20 + MainFrame.Height - ScrollView.Height;
      if (e.ScrollY > (maxScroll))
      {
        ScrollView.ScrollToAsync(0, 0, false);
        return;
      }
      else
      {
        ShadeView.HeightRequest = TopBar.Height;
        double topBarHeight = TopBar.Height;
        // The ScrollY range 0..topBarHeight is passed to the helper mapped onto 1..0. The bar then
        // moves up by half of (1 - op) of its height, so op 0.5 with a bar of 100 gives a
        // TranslationY of -25.
        double op = Selsavia.Helpers.MathHelper.ReMap(e.ScrollY, 0, topBarHeight, 1, 0);

        TopBar.TranslationY = ((op - 1) * 0.5) * topBarHeight;
        MainGrid.RaiseChild(ScrollView);
        MainGrid.RaiseChild(BackButton);

        // The bar's opacity is 0.25 above op, capped at 1, so the bar keeps some opacity while it
        // slides.
        op += 0.25;

        if (op > 1)
        {
          op = 1;
        }
        TopBar.Opacity = op;
        // After ScrollView is raised, any SharePopup is raised again so it stays above the
        // scrolled content.
        var view = MainGrid.Children.FirstOrDefault(item => item.GetType() == typeof(SharePopup));
        if (view != null)
        {
          MainGrid.RaiseChild(view);
        }
      }
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();

      // The thread culture is set from the app's current language before the bindings format
      // anything.
      var ci = new System.Globalization.CultureInfo(Selsavia.Core.Constants.GenericConstants.CurrentLanguage);
      System.Threading.Thread.CurrentThread.CurrentCulture = ci;

      var viewModel = BindingContext.DataContext as CommunityGroupVideoWallViewModel;

      if (viewModel != null)
      {
        if (Application.Current.MainPage != null)
        {
          // Three columns share the page width less 56 units of spacing. A width of 392 gives
          // (int)336 / 3 = 112.
          viewModel.ItemHeight = (int)(Application.Current.MainPage.Width - 56) / 3;
        }


        _collectionView.ScrollTo(0, 0, ScrollToPosition.MakeVisible, true);
        if (Device.RuntimePlatform == Device.iOS)
        {
          // iOS pages through the collection's threshold command. Other platforms set
          // ManuallyLoadMore, and on Android StartTimeObserver then calls LoadMore itself.
          _collectionView.RemainingItemsThresholdReachedCommand = viewModel.RemainingItemsThresholdReachedCommand;
        }
        else
        {
          viewModel.ManuallyLoadMore = true;
        }
      }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
      base.OnSizeAllocated(width, height);

      var vm = BindingContext.DataContext as CommunityGroupVideoWallViewModel;
      if (vm != null)
      {
        // The wall height is recalculated on each size allocation from the ScrollView height plus
        // the top bar request plus 60, so 600 + 120 + 60 gives 780.
        vm.WallHeight = (int)ScrollView.Height + (int)TopBar.HeightRequest + 60;
        vm.ItemHeight = (int)(Application.Current.MainPage.Width - 56) / 3;
      }
    }

    private void OnCloseMessage(CloseMessage obj)
    {
      // The page closes when the admin view model sends the message, which happens when returning
      // from the settings flow, or when a message asks all tab pages to close.
      if (obj.Sender.GetType() == typeof(CommunityGroupAdminViewModel) || obj.CloseAllTabNavigatedPages)
      {
        Back(this, null);
      }
    }

    protected override void Back(object sender, EventArgs e)
    {
      // The pop is started without being awaited, because the method returns void.
      Navigation.PopAsync();
    }

    /// <summary>
    /// Zero-height transparent box used as an empty footer.
    /// </summary>
    private DataTemplate EmptyFooterTemplate { get; } = new DataTemplate(CreateEmptyFooter);

    private DataTemplate GroupHeaderTemplate { get; } = new DataTemplate(CreateGroupHeader);

    private DataTemplate VideoPreviewTemplate { get; } = new DataTemplate(() => new CommunityGroupVideoPreviewCell());

    private static object CreateEmptyFooter()
    {
      return new BoxView
      {
        HeightRequest = 0d,
        Color = Color.Transparent,
        BackgroundColor = Color.Transparent
      };
    }

    /// <summary>
    /// Each group header is a silver one-unit separator above a bold, centred, gray title. Padding
    /// gives 20 units above and 10 below.
    /// </summary>
    private static object CreateGroupHeader()
    {
      var container = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Spacing = 0d,
        Padding = new Thickness(0d, 20d, 0d, 10d)
      };

      var separator = new BoxView
      {
        Color = Color.Silver,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HeightRequest = 1d,
        Margin = new Thickness(0d)
      };
      container.Children.Add(separator);

      var title = new Label
      {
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
      // The title binds to Name on each group item in the source.
      title.SetBinding(Label.TextProperty, "Name");
      container.Children.Add(title);

      return container;
    }
  }
}
