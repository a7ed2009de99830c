/*
 * Shows a wall of video previews in a collection view inside a scroll view, with a top bar that
 * fades and slides as the content scrolls. Each scroll event stores the first and last visible
 * indexes in shared fields and starts a delayed observer. If those indexes are unchanged one
 * second later, and at least a second has passed since the last run, the observer asks the view
 * model to initialise that range; on Android it may also load more. Messenger subscriptions made
 * in the constructor add share and sign-up popups to the main grid, and selecting a preview pushes
 * a list page built from every preview. Most layout sizing runs only on iOS and uses the view
 * model's item height and wall height.
 */
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Core.ViewModels.Pages.Tabs.VideoWall;
using Selsavia.Core.ViewModels.Popup;
using Selsavia.Helpers;
using Selsavia.Views.Pages.Tabs.Modals;
using Selsavia.Views.Pages.Tabs.VideoWall;
using Selsavia.Views.Popups;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Binding.Extensions;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxTabbedPagePresentationAttribute(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_videowall")]
	public partial class VideoWallTabPage : BasePage
	{
		/// <summary>
		/// Holding the subscription tokens in fields keeps the messenger subscriptions alive for
		/// the page's lifetime.
		/// </summary>
		readonly MvxSubscriptionToken _regMessageToken;
		readonly MvxSubscriptionToken _shareMessageToken;
		bool _isVisible;
		FiltersPopup Filters = new FiltersPopup();
		IMvxMessenger _messenger;
		/// <summary>
		/// Starts at construction time, so the first Init from the scroll observer needs at least
		/// one second after the page is created.
		/// </summary>
		DateTime _lastInitTime = DateTime.Now;
		/// <summary>
		/// These hold the last range seen by the scroll handler. StartTimeObserver compares them
		/// after its delay to tell whether scrolling has settled.
		/// </summary>
		int _lFirstVisibleItemIndex;
		int _lLastVisibleItemIndex;
		bool activateHeightListener;
		/// <summary>
		/// The first ItemsSource change is ignored in Collection_PropertyChanged and clears this
		/// flag.
		/// </summary>
		bool dummyItemsSourceLoad = true;

		public VideoWallTabPage()
		{
			InitializeComponent();
			// Scrolling happens in the collection view; on iOS its Scrolled handler moves
			// MainFrame and feeds offsets into Scroll instead.
			ScrollView.IsScrollEnabled = false;
			if (Device.RuntimePlatform == "Android")
			{
				_indicator.HeightRequest = 25;
				_indicator.WidthRequest = 25;
			}
			Filters.PropertyChanged += Filters_PropertyChanged;
			_collectionView.PropertyChanged += Collection_PropertyChanged;
			_volumeToast.PropertyChanged += _volumeToast_PropertyChanged;

			_messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
			_shareMessageToken = _messenger.SubscribeOnMainThread<SharePopupMessage>(ShowSharePopup);
			_regMessageToken = _messenger.SubscribeOnMainThread<BooleanChoosePopupMessage>(ShowRegMessage);

			if (Device.RuntimePlatform == "iOS")
			{
				// On iOS the collection stays hidden until OnAppearing shows it again.
				_collectionView.IsVisible = false;
			}
		}

		private void _volumeToast_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Reacts only when the toast becomes visible, so hiding it here does not start a new
			// animation.
			if (e.PropertyName == "IsVisible" && _volumeToast.IsVisible)
			{
				ShowToast();
			}
		}

		void ShowToast()
		{
			Animation fadeAnimation = new Animation((v) => _volumeToast.Opacity = v, 0, 1, Easing.SinIn);
			Animation scaleAnimation = new Animation((v) => _volumeToast.Scale = v, 0.5, 1, Easing.SinIn);

			var parentAnimation = new Animation();
			parentAnimation.Add(0, 1, fadeAnimation);
			parentAnimation.Add(0, 1, scaleAnimation);
			// Fades and scales in over 1000 ms in 30 ms steps, then waits three seconds and calls
			// HideToast. Both animations use the name "HintAnimation", so a new commit replaces
			// one that is still running.
			parentAnimation.Commit(this, "HintAnimation", 30, 1000, Easing.Linear, async (d, b) => { await Task.Delay(3000); HideToast(); });
		}

		void HideToast()
		{
			Animation fadeAnimation = new Animation((v) => _volumeToast.Opacity = v, 1, 0, Easing.SinOut);
			Animation scaleAnimation = new Animation((v) => _volumeToast.Scale = v, 1, 0.5, Easing.SinOut);
			var parentAnimation = new Animation();
			parentAnimation.Add(0, 1, fadeAnimation);
			parentAnimation.Add(0, 1, scaleAnimation);
			// Reverses ShowToast in 500 ms and has no finish callback.
			parentAnimation.Commit(this, "HintAnimation", 30, 500, Easing.Linear);
		}

		/// <summary>
		/// Debounces scrolling: each call captures the range it was started for, and only the call
		/// whose range is still current after the delay does any work.
		/// </summary>
		private async Task StartTimeObserver(int first, int last)
		{
			try
			{
				var currentContext = BindingContext.DataContext as VideoWallTabViewModel;
				await Task.Delay(1000);
				if (last != _lLastVisibleItemIndex) return;
				if (first != _lFirstVisibleItemIndex) return;
				if (currentContext != null)
				{
					// Throttles Init so the view model receives at most one call per second, even
					// when several observers settle close together.
					if ((DateTime.Now.Subtract(_lastInitTime).TotalMilliseconds > 1000))
					{
						_lastInitTime = DateTime.Now;
						currentContext.Init(_lFirstVisibleItemIndex, _lLastVisibleItemIndex);
						// On Android this loads more once the last visible index reaches the final
						// preview; for example, with 30 previews, a last index of 29 triggers
						// LoadMore.
						if (Device.RuntimePlatform == "Android" && _lLastVisibleItemIndex >= currentContext.PreviewsGroupsVM.PreviewsCount() - 1)
							currentContext.LoadMore();
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		private void _collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
		{
			var currentContext = BindingContext.DataContext as VideoWallTabViewModel;
			try
			{
				// Any change of the first visible index stops loading in progress before a new
				// observer is started.
				if (currentContext != null && e.FirstVisibleItemIndex != _lFirstVisibleItemIndex)
				{
					currentContext.StopInit();
				}
				// The last check restarts the observer even when the indexes are unchanged, as
				// long as the last index is at or past the preview count (for example, 30 of 30).
				if (_lFirstVisibleItemIndex != e.FirstVisibleItemIndex || _lLastVisibleItemIndex != e.LastVisibleItemIndex || e.LastVisibleItemIndex >= currentContext.PreviewsGroupsVM.PreviewsCount())
				{
					_lFirstVisibleItemIndex = e.FirstVisibleItemIndex;
					_lLastVisibleItemIndex = e.LastVisibleItemIndex;
					// The observer is not awaited, so the handler returns at once; each call runs
					// its own one-second delay.
					StartTimeObserver(e.FirstVisibleItemIndex, e.LastVisibleItemIndex);
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}

			if (Device.RuntimePlatform == "iOS")
			{
				// When the frame's bottom would rise above the page bottom, the frame is pinned
				// there. If the frame is shorter than the page, nothing moves.
				if (TopBar.Height - 20 - e.VerticalOffset + MainFrame.Height < Height)
				{
					if (Height - MainFrame.Height > 0) return;

					MainFrame.TranslationY = Height - MainFrame.Height - (TopBar.Height - 20);
				}
				else if (e.VerticalOffset > TopBarHeight + 25)
				{
					TopBar.Opacity = 0;
					MainFrame.TranslationY = -(TopBar.Height + 25);
				}
				else
				{
					// Otherwise the offset goes to Scroll to fade the bar, and the frame follows
					// the offset exactly.
					Scroll(this, new ScrolledEventArgs(0, e.VerticalOffset));
					MainFrame.TranslationY = -e.VerticalOffset;
					MainFrame.ForceLayout();
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Posting to the main thread defers showing the collection until the current appearing
			// work has finished.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (Device.RuntimePlatform == "iOS")
				{
					_collectionView.IsVisible = true;
				}
			});
			// On other platforms this page does not call Init itself.
			if (Device.RuntimePlatform == "iOS")
				Init();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		public void Init()
		{
			_isVisible = true;
			var currentContext = BindingContext.DataContext as VideoWallTabViewModel;
			if (currentContext != null)
			{
				// SetPageIsVisible runs on a thread-pool thread, off the UI thread.
				Task.Run(async () =>
				{
					currentContext.SetPageIsVisible();
				});
			}
		}

		async void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var currentContext = BindingContext.DataContext as VideoWallTabViewModel;

			// User is guest and limited
			if (currentContext.IsGuestUserLimited)
			{
				// The message is tagged with the VideoWall context, so this page's own
				// ShowRegMessage picks it up and shows the popup.
				_messenger.Publish(new BooleanChoosePopupMessage(this, new BooleanChoosePopupViewModel(new Converters.LanguageConverter().Convert("lblRegNeededTitle"), new Converters.LanguageConverter().Convert("lblRegNeededWallContent"), new Converters.LanguageConverter().Convert("btnSignUp"), new Converters.LanguageConverter().Convert("btnAlreadySignIn"), currentContext.SignupCommand, currentContext.LoginCommand)) { Context = MessageContext.VideoWall });
				return;
			}
			else
			{
				// Clearing SelectedItem after navigation raises this handler again and ends here.
				if (_collectionView.SelectedItem == null) return;
				if ((_collectionView.SelectedItem as VideoPreview).Model == null) return;

				_isVisible = false;

				var navService = Mvx.IoCProvider.Resolve<Core.Interfaces.INavigationController>();
				var localProperties = Mvx.IoCProvider.Resolve<Core.Interfaces.ILocalPropertiesService>();
				var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
				var mvxNavService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
				var cloudService = Mvx.IoCProvider.Resolve<Core.Interfaces.ICloudService>();
				var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

				// Flattens the groups in order, so the list page receives every preview along with
				// the selected one.
				List<VideoPreview> list = new List<VideoPreview>();
				foreach (VideoPreviewGroup i in currentContext.PreviewsGroupsVM.PreviewsGroups)
					list.AddRange(i);

				VideoWallListViewModel tabVideoWallListViewModel = new VideoWallListViewModel(messenger, cloudService, localProperties, navService, logProvider, mvxNavService, list, _collectionView.SelectedItem as VideoPreview) { };
				var VideoWallListPage = new VideoWallListPage();
				VideoWallListPage.BindingContext = new MvvmCross.Binding.BindingContext.MvxBindingContext(tabVideoWallListViewModel);
				if (_collectionView.SelectedItem != null)
				{
					await Navigation.PushAsync(VideoWallListPage);
					// Clearing the selection lets the same preview be tapped again after
					// returning.
					_collectionView.SelectedItem = null;
				}
			}
		}

		void Collection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// On Android, neither height changes nor ItemsSource changes are handled here.
			if (Device.RuntimePlatform == "Android") return;

			if (e.PropertyName == "HeightRequest" && BindingContext.DataContext is VideoWallTabViewModel)
			{
				// With fewer than 24 items, the container height comes from the page height rather
				// than the collection height.
				if (_collectionView.ItemsSource.Count() < 24)
				{
					if (Device.RuntimePlatform == "iOS")
					{
						MainContainer.HeightRequest = Height + 20 - TopBar.HeightRequest;
						activateHeightListener = true;
						MainContainer.ForceLayout();
						MainFrame.ForceLayout();
					}
				}
				else if (Device.RuntimePlatform == "iOS")
				{
					MainContainer.HeightRequest = _collectionView.HeightRequest - TopBar.HeightRequest;
					MainFrame.HeightRequest = _collectionView.HeightRequest - 20;
					MainContainer.ForceLayout();
					MainFrame.ForceLayout();
				}
			}

			if (e.PropertyName == "ItemsSource")
			{
				if (dummyItemsSourceLoad)
				{
					dummyItemsSourceLoad = false;
					return;
				}
				var currentContext = BindingContext.DataContext as VideoWallTabViewModel;
				if (currentContext != null)
				{
					if (Device.RuntimePlatform == "iOS")
					{
						if (_collectionView.ItemsSource.Count() < 24)
						{
							// Dividing by the 3-column span and rounding up counts a partial last
							// row too. For example, 10 items at an ItemHeight of 100 give
							// 4 * 100 = 400.
							currentContext.WallHeight = currentContext.ItemHeight * ((_collectionView.ItemsSource.Count() + 2) / 3);
							ScrollView.ForceLayout();
						}
						else { ScrollView.ForceLayout(); }
					}
					else
					{
						// This branch uses truncating division, so a partial last row is dropped
						// before 10 is added; for example, 10 items at an ItemHeight of 100 give
						// 10 + 300 = 310.
						if (_collectionView.ItemsSource.Count() < currentContext.LastItem)
							currentContext.WallHeight = 10 + currentContext.ItemHeight * (_collectionView.ItemsSource.Count() / 3);
					}
				}
			}
		}

		protected override void Scroll(object sender, ScrolledEventArgs e)
		{
			// A negative offset, or a MaxScroll of zero or less, restores the bar's opacity and
			// jumps back to the top.
			if (e.ScrollY < 0 || MaxScroll <= 0)
			{
				TopBar.Opacity = 1;
				ScrollView.ScrollToAsync(0, 0, false);
				return;
			}

			// Offsets past the content's scrollable extent also reset to the top.
			var maxScroll = (TopBar.Height - 20 + MainFrame.Height - ScrollView.Height);
			if (e.ScrollY > maxScroll)
			{
				ScrollView.ScrollToAsync(0, 0, false);
			}
			else
			{
				ShadeView.HeightRequest = TopBar.Height;
				var maxHeight = TopBar.Height;
				var percentage = MathHelper.ReMap(e.ScrollY, 0, maxHeight, 1, 0);
				// The bar slides up by half of (1 - percentage) times its height; for example, 0.5
				// with a height of 100 gives -25.
				TopBar.TranslationY = ((percentage - 1) * 0.5) * maxHeight;
				MainGrid.RaiseChild(ScrollView);
				// Adding 0.25 keeps the bar partly visible at full scroll, and the result is
				// clamped to 1; for example, 0.5 becomes an opacity of 0.75.
				percentage = 0.250 + percentage;
				if (percentage > 1) percentage = 1;
				TopBar.Opacity = percentage;
				// Raising ScrollView would cover an open share popup, so the popup is raised again
				// after it.
				var PopupView = MainGrid.Children.FirstOrDefault(item => item.GetType() == typeof(SharePopup));
				if (PopupView != null)
					MainGrid.RaiseChild(PopupView);
			}
		}

		void Filters_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{

		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var currentContext = BindingContext.DataContext as VideoWallTabViewModel;
			if (currentContext != null)
			{
				if (Xamarin.Forms.Application.Current.MainPage != null)
				{
					// The item height is a third of the collection width after subtracting 3; for
					// example, a width of 363 gives 120.
					currentContext.ItemHeight = (int)((_collectionView.Width - 3) / 3);
				}
				Filters.BindingContext = currentContext.FiltersViewModel;

				_collectionView.ScrollTo(0, 0, ScrollToPosition.MakeVisible, true);
				// iOS loads more through the collection's threshold command, while other platforms
				// set ManuallyLoadMore and rely on the LoadMore call in StartTimeObserver.
				if (Device.RuntimePlatform == "iOS")
					_collectionView.RemainingItemsThresholdReachedCommand = currentContext.RemainingItemsThresholdReachedCommand;
				else
					currentContext.ManuallyLoadMore = true;
			}
		}

		private void ShowRegMessage(BooleanChoosePopupMessage msg)
		{
			// Only messages for the VideoWall context are handled, and an existing popup blocks a
			// duplicate.
			if (msg.Context != MessageContext.VideoWall) return;
			if (!MainGrid.Children.Any(item => item.GetType() == typeof(BooleanChoosePopup)))
			{
				var popup = new BooleanChoosePopup() { BindingContext = msg.ViewModel };
				MainGrid.Children.Add(popup);
				popup.Show();
			}
		}

		private void ShowSharePopup(SharePopupMessage msg)
		{
			// The exact type is compared, so messages sent from a subclass are ignored.
			if (msg.Sender.GetType() == typeof(VideoWallTabViewModel))
			{
				if (!MainGrid.Children.Any(item => item.GetType() == typeof(SharePopup)))
				{
					var popup = new SharePopup() { BindingContext = msg.ViewModel };
					MainGrid.Children.Add(popup);
					MainGrid.RaiseChild(popup);
					popup.Show();
				}
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			Filters.WidthRequest = width;
			Filters.MainFrame.WidthRequest = width;
			// The filters frame starts shifted right by a quarter of the width.
			Filters.MainFrame.TranslationX = (width / 4);

			var currentContext = BindingContext.DataContext as VideoWallTabViewModel;
			if (currentContext != null)
			{
				// The wall height is reset to the scroll view height plus the top bar height plus
				// 60 on every size change, and the item height is recomputed the same way as in
				// OnBindingContextChanged.
				currentContext.WallHeight = (int)ScrollView.Height + (int)TopBar.HeightRequest + 60;
				currentContext.ItemHeight = (int)((_collectionView.Width - 3) / 3);
			}
		}
	}
}
