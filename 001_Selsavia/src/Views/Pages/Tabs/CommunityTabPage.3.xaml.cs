using System;
using System.Linq;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Helpers;
using Selsavia.Views.Pages.Tabs.Profile;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using TransparentCacheStrategy = FFImageLoading.Cache.CacheStrategy;


namespace Selsavia.Views.Pages.Tabs
{

	[MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_events")]
	public partial class CommunityTabPage : BasePage
	{
		/// <summary>
		/// Routes a tapped group by its state, checked in this order: login needed, new-group
		/// placeholder, invitation, non-member, then member. Invitation comes before the membership
		/// check so an invited user is offered the join prompt whatever IsMember says.
		/// </summary>
		private async void CommunityBoardListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Clearing the selection lets the same row raise ItemTapped again on the next tap.
			_communityGroupListView.SelectedItem = null;

			var viewModel = BindingContext.DataContext as CommunityTabViewModel;

			// Anonymous users are sent to login before any group state is read, so no page or
			// prompt opens for them.
			if (viewModel.IsUserNotLoggedIn)
			{
				viewModel.LoginRequired();
				return;
			}

			if (e.Item is CommunityGroupViewModel grp)
			{
				var navigationController = Mvx.IoCProvider.Resolve<INavigationController>();
				var languageConverter = Mvx.IoCProvider.Resolve<ILanguageConverter>();
				var communityGroupRepository = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();
				var navService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
				var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
				var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
				var logger = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
				var permission = Mvx.IoCProvider.Resolve<ICheckPermission>();
				var blobStorageRepo = Mvx.IoCProvider.Resolve<IBlobStorageRepo>();
				var likeRepo = Mvx.IoCProvider.Resolve<ILikeRepository>();
				var localPropertyService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
				var recordedVideoRepo = Mvx.IoCProvider.Resolve<IRecordedVideoRepo>();
				var bibleRepo = Mvx.IoCProvider.Resolve<IBibleRepo>();
				var memoryService = Mvx.IoCProvider.Resolve<IMemoryService>();
				var videoRepo = Mvx.IoCProvider.Resolve<IVideoRepo>();


				// The keyboard is hidden before a page is pushed or a prompt is shown over it.
				DependencyService.Get<IKeyboardHelper>().HideKeyboard();

				// The tapped group is kept in _selectedGroup.
				_selectedGroup = grp;

				// IsNewGroup is a nullable bool; only an explicit true opens the creation page.
				if (grp != null && grp.IsNewGroup != null && grp.IsNewGroup == true)
				{

					var viewModelCGC = new CommunityGroupCreateViewModel(communityGroupRepository,
						languageConverter, cloudService, navigationController, logger, navService,messenger, permission, blobStorageRepo);

					var pageCGC = new CommunityGroupCreatePage { BindingContext = new MvxBindingContext(viewModelCGC) };
					await Navigation.PushAsync(pageCGC);
				}
				// Invitation overrules the IsMember property
				else if (grp != null && grp.IsInvitation)
				{

					// The join prompt is shown only when the group lists members; with a null or
					// empty list the tap does nothing. The owner lookup uses First(), so a
					// non-empty list without an owner throws.
					if (grp.CommunityGroup.GroupMembers != null && grp.CommunityGroup.GroupMembers.Count > 0)
					{
						ShowGroupJoinMessage(languageConverter.Convert("lblJoin") + grp.CommunityGroup.CommunityGroupName + "?",
						languageConverter.Convert("lblCancel"), grp.CommunityGroup.IconURL,
						languageConverter.Convert("lblOwner") + " " + grp.CommunityGroup.GroupMembers.Where(u => u.IsOwner).First().UserName, true);
					}

				}
				else if (grp != null && !grp.IsMember)
				{
					// Same prompt as for invitations, but the last argument is false to mark a
					// plain join rather than an accepted invitation.
					if (grp.CommunityGroup.GroupMembers != null && grp.CommunityGroup.GroupMembers.Count > 0)
					{
						ShowGroupJoinMessage(languageConverter.Convert("lblJoin") + grp.CommunityGroup.CommunityGroupName + "?",
						languageConverter.Convert("lblCancel"), grp.CommunityGroup.IconURL,
						languageConverter.Convert("lblOwner") + " " + grp.CommunityGroup.GroupMembers.Where(u => u.IsOwner).First().UserName, false);
					}

				}
				else if (grp != null)
				{


					// Members go straight to the video wall, built from the same resolved services
					// as the other branches.
					var viewModel2 = new CommunityGroupVideoWallViewModel(grp, likeRepo, cloudService, localPropertyService,
						navigationController, logger, navService, recordedVideoRepo, messenger, bibleRepo, memoryService, videoRepo,
						languageConverter, communityGroupRepository);
					var page2 = new CommunityGroupVideoWallPage { BindingContext = new MvxBindingContext(viewModel2) };

					await Navigation.PushAsync(page2);

				}

			}
		}
	}
}
