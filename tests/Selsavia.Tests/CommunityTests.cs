/*
 * Drives the community tab of the running app from end to end against the live backend, sharing
 * one app fixture with the other App collection tests. Each test signs in a fresh user and seeds
 * groups, members or videos straight through HTTP posts. It then works the UI by executing
 * view-model commands, tapping list rows and clicking popup buttons, with UI actions marshalled to
 * the main thread through the fixture's OnMain. WaitUntil polls until the UI settles, and the
 * backend is then read back to check what the app wrote. Tests that push pages return to the tab's
 * root so the next test starts from the list.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Views.Pages.Tabs;
using Selsavia.Views.Pages.Tabs.Profile;
using Selsavia.Views.Popups;
using Xamarin.Forms;
using Xunit;

namespace Selsavia.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another and hands them the same fixture,
    /// so these tests take turns on a single app instance.
    /// </summary>
    [Collection("App")]
    public class CommunityTests
    {
        /// <summary>
        /// One client serves the whole class. Relative paths such as api/... and tables/... resolve
        /// against the service URL, and the trailing slash keeps that URL's last segment when the
        /// paths are joined.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Selsavia.Core.Constants.AppServiceUrl + "/") };
        /// <summary>
        /// The running app under test, shared across the collection.
        /// </summary>
        private readonly AppFixture _app;

        public CommunityTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Checks the unfiltered list, search by name, and the three places a tap can lead: the
        /// join popup, the wall and the create page.
        /// </summary>
        [Fact]
        public async Task TabListsMyGroupsSearchesShownGroupsAndRoutesTaps()
        {
            // A brand-new user owns nothing yet, so only the groups posted below can show up as
            // theirs.
            var me = await _app.SignInNewUser();
            // Eight hex characters of a new GUID tag every group name, so a search for the tag
            // finds only this run's groups.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Three groups: one of mine hidden from search, one public group owned by someone
            // else, and one that is neither mine nor searchable and so must never appear.
            var mine = await PostGroup("Mine " + tag, false, me.Id);
            var open = await PostGroup("Open " + tag, true, "someone-else");
            await PostGroup("Hidden " + tag, false, "someone-else");
            var (page, vm) = await CommunityTab();

            // Refresh, because the groups were posted after the list may already have loaded.
            await _app.OnMain(() => vm.PullToRefreshCommand.Execute());
            await _app.WaitUntil(() => vm.CommunityGroups.Any(g => g.CommunityGroup?.Id == mine), "my group in the list");
            await _app.OnMain(() =>
            {
                // Row 0 is the create-group row, placed ahead of the user's groups.
                Assert.True(vm.CommunityGroups[0].IsNewGroup);
                // Before any search, the list holds only the user's own groups, not other people's
                // public ones.
                Assert.DoesNotContain(vm.CommunityGroups, g => g.CommunityGroup?.Id == open);
            });

            await _app.OnMain(() =>
            {
                // Both the bound text and the command argument carry the tag, as typing and then
                // submitting would.
                vm.SearchText = tag;
                vm.SearchCommand.Execute(tag);
            });
            // Only the public group matches. The hidden group shares the tag but is not
            // searchable, and the create-group row is absent from the results, so the count is
            // exactly 1.
            await _app.WaitUntil(() => !vm.IsSearching && vm.CommunityGroups.Count == 1 && vm.CommunityGroups[0].CommunityGroup.Id == open, "only the group shown in search");

            // Tapping a group the user is not in opens the join popup on the tab's own grid
            // instead of navigating away.
            await Tap(page, vm, g => g.CommunityGroup?.Id == open);
            var popup = await _app.OnMain(() => page.MainGrid.Children.OfType<CommunityGroupJoinPopup>().Single());
            // PostGroup uses the owner id as the user name, so the popup reads "Owner:
            // someone-else".
            await _app.OnMain(() => Assert.Equal("Owner: someone-else", ((Core.ViewModels.Popup.CommunityGroupJoinPopupViewModel)popup.BindingContext).Owner));
            await ClosePopup(page, popup);

            // An empty search text brings back the user's own groups.
            await _app.OnMain(() => vm.SearchTextChangedCommand.Execute(""));
            await _app.WaitUntil(() => vm.CommunityGroups.Any(g => g.CommunityGroup?.Id == mine), "my groups again");
            // Tapping a group the user belongs to navigates to its video wall, which is bound to
            // that same group.
            await Tap(page, vm, g => g.CommunityGroup?.Id == mine);
            var wall = await _app.WaitForPage<CommunityGroupVideoWallPage>();
            await _app.OnMain(() => Assert.Equal(mine, ((CommunityGroupVideoWallViewModel)((BindableObject)wall).BindingContext).CommunityGroupVM.CommunityGroup.Id));
            await PopToTab(page);

            // The create-group row leads to the create page.
            await Tap(page, vm, g => g.IsNewGroup == true);
            await _app.WaitForPage<CommunityGroupCreatePage>();
            await PopToTab(page);
        }

        /// <summary>
        /// A second user joins a searchable group through the popup and lands on its wall; the
        /// backend must then list them as a member who is not the owner.
        /// </summary>
        [Fact]
        public async Task JoinThroughThePopupAddsTheMemberAndOpensTheWall()
        {
            // The first sign-in exists only to own the group; the sign-in below switches the app
            // to the joining user.
            var owner = await _app.SignInNewUser();
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = await PostGroup("Join " + tag, true, owner.Id);
            var me = await _app.SignInNewUser();
            var (page, vm) = await CommunityTab();
            // Searching by the tag narrows the list to this group alone.
            await _app.OnMain(() => vm.SearchCommand.Execute(tag));
            await _app.WaitUntil(() => !vm.IsSearching && vm.CommunityGroups.Count == 1, "the searched group");

            await Tap(page, vm, g => g.CommunityGroup.Id == id);
            var popup = await _app.OnMain(() => page.MainGrid.Children.OfType<CommunityGroupJoinPopup>().Single());
            await _app.OnMain(() => Assert.Equal("Owner: " + owner.Username, ((Core.ViewModels.Popup.CommunityGroupJoinPopupViewModel)popup.BindingContext).Owner));
            // Yes joins the group and navigates to the wall.
            await _app.OnMain(() => popup.YesButton.SendClicked());
            var wall = await _app.WaitForPage<CommunityGroupVideoWallPage>();
            await _app.OnMain(() => Assert.True(((CommunityGroupVideoWallViewModel)((BindableObject)wall).BindingContext).CommunityGroupVM.IsMember));
            // Api always posts a JSON body, even for this read, so an empty object is sent.
            var group = await Api("CommunityGroup?communityGroupId=" + id, new JsonObject());
            Assert.Contains(group["GroupMembers"].AsArray(), m => (string)m["UserId"] == me.Id && !(bool)m["IsOwner"]);
            await PopToTab(page);
        }

        /// <summary>
        /// Walks the create flow: icon upload, group post, then the add-members page with its
        /// invite link.
        /// </summary>
        [Fact]
        public async Task CreateUploadsTheIconPostsTheGroupAndOffersTheInviteLink()
        {
            var me = await _app.SignInNewUser();
            var (page, create, cvm) = await OpenCreate();

            // Setting the icon first opens the gallery-or-camera choice popup on the create page.
            await _app.OnMain(() => cvm.SetIconCommand.Execute());
            await _app.WaitUntil(() => create.MainGrid.Children.OfType<TwoChoicePopup>().Any(), "the gallery or camera choice");
            // Picking a photo uploads it and fills ImageSource with the stored blob's URL under
            // the group-icons container.
            await _app.OnMain(() => cvm.PickPhotoCommand.ExecuteAsync());
            Assert.StartsWith("http://127.0.0.1:10000/devstoreaccount1/groupicons/", cvm.ImageSource);
            // Fetching that URL proves the upload really exists and was stored as a PNG.
            var icon = await Http.GetAsync(cvm.ImageSource);
            Assert.Equal("image/png", icon.Content.Headers.ContentType.MediaType);

            var name = "Created " + Guid.NewGuid().ToString("N").Substring(0, 8);
            await _app.OnMain(() =>
            {
                cvm.GroupName = name;
                // A private group must reach the backend with ShowInSearch false, as the assertion
                // below checks.
                cvm.PrivateGroup = true;
                return cvm.CreateGroupCommand.ExecuteAsync();
            });
            // After a successful create, the app moves on to the add-members page.
            var add = await _app.WaitForPage<CommunityGroupAddMembersPage>();
            var avm = await _app.OnMain(() => (CommunityGroupAddMembersViewModel)((BindableObject)add).BindingContext);
            // Lists the user's groups on the backend; exactly one of them must carry the new name.
            var mine = (await Api("CommunityGroupList?userId=" + me.Id, new JsonObject())).AsArray();
            var group = Assert.Single(mine, g => (string)g["CommunityGroupName"] == name);
            Assert.False((bool)group["ShowInSearch"]);
            Assert.Equal(cvm.ImageSource, (string)group["IconURL"]);
            // The creator is stored as the first member and as the owner.
            Assert.True((bool)group["GroupMembers"][0]["IsOwner"]);

            // Invite goes through the Xamarin.Essentials share API. Its recorded requests are read
            // back, and the link must end with the new group's id.
            await _app.OnMain(() => avm.InviteCommand.ExecuteAsync());
            Assert.Contains(Xamarin.Essentials.Share.Shared.OfType<Xamarin.Essentials.ShareTextRequest>(), r => r.Uri == "https://invites.example/app/communityinvite?id=" + group["id"]);
            // Continuing leads from the add-members page to the new group's wall.
            await _app.OnMain(() => avm.ContinueToGroupCommand.Execute());
            await _app.WaitForPage<CommunityGroupVideoWallPage>();
            await PopToTab(page);
        }

        /// <summary>
        /// Seeds 25 of my videos and one by an outsider, then pages through the wall.
        /// </summary>
        [Fact]
        public async Task WallShowsTodaysVideosOfMembersNewestFirstThenOlderPages()
        {
            var me = await _app.SignInNewUser();
            // A hidden group with me as its only member, so only my videos belong on its wall.
            var id = await PostGroup("Wall " + Guid.NewGuid().ToString("N").Substring(0, 8), false, me.Id);
            var videos = new System.Collections.Generic.List<string>();
            // Pinning today fixes which passage counts as today's, so the posted videos and the
            // wall agree on the verse; the finally block clears the pin.
            await _app.SetToday(new DateTime(2020, 1, 6));
            try
            {
                // Today's passage reference under the pinned day; every video below is posted for
                // it.
                var verse = AppFixture.Resolve<IBibleRepo>().GetTodaysPassageReference(0);
                // Twenty-five videos is one more than the 24 a first page holds, which leaves
                // exactly one for the older page.
                for (var i = 0; i < 25; i++)
                {
                    videos.Add(await PostVideo(verse, me.Id));
                }
                // A video by a non-member on the same verse, which the wall must leave out.
                var outsider = await PostVideo(verse, "someone-else");
                var (page, vm) = await CommunityTab();
                await _app.OnMain(() => vm.PullToRefreshCommand.Execute());
                await _app.WaitUntil(() => vm.CommunityGroups.Any(g => g.CommunityGroup?.Id == id), "the group");
                await Tap(page, vm, g => g.CommunityGroup?.Id == id);
                // The shown page after the tap is the wall, so its binding context is cast to the
                // wall view model.
                var wall = (CommunityGroupVideoWallViewModel)await _app.OnMain(() => ((BindableObject)AppFixture.ShownPage).BindingContext);
                // Today's own recordings on this phone (if any) come first; the group's videos follow.
                var shown = new Func<System.Collections.Generic.List<string>>(() => wall.PreviewsGroupsVM.PreviewsGroups[0].Select(p => p.Model?.Id).Where(videos.Contains).ToList());
                // First page: 24 of my videos, newest first, which is videos[24] down to
                // videos[1].
                await _app.WaitUntil(() => !wall.IsLoadingMore && shown().Count == 24, "the first page");
                // Enumerable.Reverse is named explicitly because List.Reverse would reverse in
                // place and return void.
                Assert.Equal(Enumerable.Reverse(videos).Take(24), await _app.OnMain(shown));

                // LoadMore appends the next, older page into the same first preview group.
                await _app.OnMain(() => wall.LoadMore());
                await _app.WaitUntil(() => !wall.IsLoadingMore && shown().Count == 25, "the older page");
                // videos[0], the oldest video, is the single item that arrives on the second page,
                // so it comes last.
                await _app.OnMain(() => Assert.Equal(videos[0], shown().Last()));
                // Every preview group is searched here, not just the first.
                Assert.DoesNotContain(outsider, await _app.OnMain(() => wall.PreviewsGroupsVM.PreviewsGroups.SelectMany(g => g).Select(p => p.Model?.Id).ToList()));
                // Adding the outsider to the list means the finally block deletes it as well.
                videos.Add(outsider);
                await PopToTab(page);
            }
            finally
            {
                // Clearing the pinned day and deleting each posted video run even when an
                // assertion fails.
                await _app.SetToday(null);
                foreach (var video in videos)
                {
                    await Http.DeleteAsync("tables/VideoDetail/" + video);
                }
            }
        }

        /// <summary>
        /// A member, not the owner, leaves from the wall and is removed on the backend.
        /// </summary>
        [Fact]
        public async Task MemberLeavesTheGroupFromItsWall()
        {
            var owner = await _app.SignInNewUser();
            var id = await PostGroup("Leave " + Guid.NewGuid().ToString("N").Substring(0, 8), false, owner.Id);
            var me = await _app.SignInNewUser();
            // Adds me as a member directly through the API, without going through the join popup.
            await Api("PostNewCommunityGroupMember", new JsonObject { ["CommunityGroupId"] = id, ["UserId"] = me.Id });
            var (page, wall) = await OpenWall(id);

            await LeaveAndConfirm(wall);
            // A successful leave pops the wall and shows the tab again.
            await _app.WaitUntil(() => AppFixture.ShownPage == page, "back on the community tab");
            var group = await Api("CommunityGroup?communityGroupId=" + id, new JsonObject());
            Assert.DoesNotContain(group["GroupMembers"].AsArray(), m => (string)m["UserId"] == me.Id);
        }

        /// <summary>
        /// Runs the admin page through each of its edits in turn, checking the backend after each
        /// step.
        /// </summary>
        [Fact]
        public async Task AdminChangesIconPrivacyAdminsAndMembersSharesThenDeletes()
        {
            var me = await _app.SignInNewUser();
            var id = await PostGroup("Admin " + Guid.NewGuid().ToString("N").Substring(0, 8), true, me.Id);
            // A second member to promote to admin and later remove.
            await Api("PostNewCommunityGroupMember", new JsonObject { ["CommunityGroupId"] = id, ["UserId"] = "member-x", ["UserName"] = "member-x" });
            var (page, wall) = await OpenWall(id);
            // The settings button is found by its name on the wall page, and a click is sent to
            // it.
            await _app.OnMain(() => wall.FindByName<Button>("_settingsButton").SendClicked());
            var admin = await _app.WaitForPage<CommunityGroupAdminPage>();
            var avm = await _app.OnMain(() => (CommunityGroupAdminViewModel)((BindableObject)admin).BindingContext);
            // The row object is kept so it can be passed to the per-member commands and then
            // watched for its removal.
            var member = avm.Members.Single(m => m.UserId == "member-x");

            await _app.OnMain(() => avm.ChangeIconCommand.Execute());
            await _app.WaitUntil(() => admin.MainGrid.Children.OfType<TwoChoicePopup>().Any(), "the gallery or camera choice");
            // The pick is awaited as an MvxAsyncCommand, so the upload has finished before the
            // backend is read.
            await _app.OnMain(() => ((MvvmCross.Commands.MvxAsyncCommand)avm.PickPhotoCommand).ExecuteAsync());
            await _app.OnMain(() =>
            {
                // The flag is set first, then the changed command is awaited so the new value is
                // saved before the read below.
                avm.PrivateGroup = true;
                return avm.PrivateGroupChangedCommand.ExecuteAsync();
            });
            // Toggles admin for the kept member row.
            await _app.OnMain(() => avm.GroupAdminChangedCommand.ExecuteAsync(member));
            // A single fetch checks all three edits: the icon, privacy and the member's admin
            // flag.
            var group = await Api("CommunityGroup?communityGroupId=" + id, new JsonObject());
            Assert.Equal(avm.ImageSource, (string)group["IconURL"]);
            Assert.StartsWith("http://127.0.0.1:10000/devstoreaccount1/groupicons/", avm.ImageSource);
            Assert.False((bool)group["ShowInSearch"]);
            Assert.True((bool)group["GroupMembers"].AsArray().Single(m => (string)m["UserId"] == "member-x")["IsAdmin"]);
            Assert.False(avm.ThereIsAnError);

            // Removing asks for confirmation, and the row leaves Members only after Yes is
            // clicked.
            await _app.OnMain(() => avm.RemoveMemberClickedCommand.Execute(member));
            await ConfirmPopup(admin);
            await _app.WaitUntil(() => !avm.Members.Contains(member), "the member removed");
            group = await Api("CommunityGroup?communityGroupId=" + id, new JsonObject());
            // Only the owner is left.
            Assert.Single(group["GroupMembers"].AsArray());

            // Invite is executed without being awaited here, so the test polls the share log
            // instead.
            await _app.OnMain(() => avm.InviteCommand.Execute());
            await _app.WaitUntil(() => Xamarin.Essentials.Share.Shared.OfType<Xamarin.Essentials.ShareTextRequest>().Any(r => r.Uri == "https://invites.example/app/communityinvite?id=" + id), "the shared invite link");

            // Deleting, once confirmed, closes both the admin page and the wall.
            await _app.OnMain(() => avm.DeleteGroupClickedCommand.Execute());
            await ConfirmPopup(admin);
            await _app.WaitUntil(() => AppFixture.ShownPage == page, "admin page and wall closed");
            // Sent raw rather than through Api, because Api throws on any non-success status and a
            // 404 is expected here.
            var gone = await Http.SendAsync(Request("api/CommunityGroup?communityGroupId=" + id, new JsonObject()));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, gone.StatusCode);
        }

        /// <summary>
        /// An opened invite link stores the group id, brings the community tab forward and offers
        /// an invitation row that joins on Yes.
        /// </summary>
        [Fact]
        public async Task InviteLinkOpensTheAppStoresTheInvitationAndTheTabOffersIt()
        {
            var owner = await _app.SignInNewUser();
            var id = await PostGroup("Invite " + Guid.NewGuid().ToString("N").Substring(0, 8), false, owner.Id);
            var me = await _app.SignInNewUser();
            var (page, vm) = await CommunityTab();
            // Switches to the first tab, so handling the link has to bring the community tab
            // forward by itself.
            var home = await _app.EnsureHome();
            await _app.OnMain(() => home.CurrentPage = home.Children[0]);

            // The phone opens an invite link that carries the group id in its query.
            await _app.OnMain(() => AndroidStandIn.Phone.OpenLink("https://open.scripture-app.example/app/communityinvite?id=" + id));
            // The invitation row sits at index 0 and points at the invited group.
            await _app.WaitUntil(() => vm.CommunityGroups.FirstOrDefault()?.IsInvitation == true && vm.CommunityGroups[0].CommunityGroup.Id == id, "the invitation row");
            await _app.WaitUntil(() => AppFixture.ShownPage == page, "the community tab shown");
            // The id stays stored in the repo until it is used.
            Assert.Equal(id, await AppFixture.Resolve<ICommunityGroupRepo>().GetInvitationCommunityGroupId());

            await Tap(page, vm, g => g.IsInvitation);
            var popup = await _app.OnMain(() => page.MainGrid.Children.OfType<CommunityGroupJoinPopup>().Single());
            await _app.OnMain(() => popup.YesButton.SendClicked());
            await _app.WaitForPage<CommunityGroupVideoWallPage>();
            // Joining uses up the stored invitation.
            Assert.Null(await AppFixture.Resolve<ICommunityGroupRepo>().GetInvitationCommunityGroupId());
            var group = await Api("CommunityGroup?communityGroupId=" + id, new JsonObject());
            Assert.Contains(group["GroupMembers"].AsArray(), m => (string)m["UserId"] == me.Id);
            await PopToTab(page);
        }

        /// <summary>
        /// A guest tap asks for sign-in, and declining an invitation drops it.
        /// </summary>
        [Fact]
        public async Task TapAsGuestAsksToSignInAndADeclinedInvitationIsDropped()
        {
            var owner = await _app.SignInNewUser();
            var id = await PostGroup("Decline " + Guid.NewGuid().ToString("N").Substring(0, 8), false, owner.Id);
            var (page, vm) = await CommunityTab();
            // Logging out turns the user into a guest while the tab's rows stay in place.
            await _app.OnMain(() => AppFixture.Resolve<ICloudService>().Logout());
            // A guest tapping the create-group row gets a sign-in choice popup, and no page is
            // pushed.
            await Tap(page, vm, g => g.IsNewGroup == true);
            var login = await _app.OnMain(() => page.MainGrid.Children.OfType<BooleanChoosePopup>().Single());
            Assert.Same(page, AppFixture.ShownPage);
            // Closes the popup with a null sender and null arguments.
            await _app.OnMain(() => login.Close(null, null));

            await _app.SignInNewUser();
            // Setting the invitation id in the repo is enough for the tab to show the row.
            await _app.OnMain(() => AppFixture.Resolve<ICommunityGroupRepo>().SetInvitationCommunityGroupId(id));
            await _app.WaitUntil(() => vm.CommunityGroups.FirstOrDefault()?.IsInvitation == true, "the invitation row");
            await Tap(page, vm, g => g.IsInvitation);
            var popup = await _app.OnMain(() => page.MainGrid.Children.OfType<CommunityGroupJoinPopup>().Single());
            await _app.OnMain(() =>
            {
                // Invitation popups offer a No button.
                Assert.True(((Core.ViewModels.Popup.CommunityGroupJoinPopupViewModel)popup.BindingContext).HasNoButton);
                popup.NoButton.SendClicked();
            });
            // Declining refreshes the list without the invitation row.
            await _app.WaitUntil(() => !vm.IsRefreshing && vm.CommunityGroups.Count > 0 && !vm.CommunityGroups.Any(g => g.IsInvitation), "the invitation row gone");
            Assert.Null(await AppFixture.Resolve<ICommunityGroupRepo>().GetInvitationCommunityGroupId());
        }

        /// <summary>
        /// Both an invitation to a group the user already owns and one to an unknown id are
        /// consumed, each showing its own toast.
        /// </summary>
        [Fact]
        public async Task InvitationToMyOwnOrAMissingGroupShowsItsToastAndIsUsedUp()
        {
            var me = await _app.SignInNewUser();
            var id = await PostGroup("Own " + Guid.NewGuid().ToString("N").Substring(0, 8), false, me.Id);
            var (page, vm) = await CommunityTab();
            var repo = AppFixture.Resolve<ICommunityGroupRepo>();

            // An invitation to a group the user owns shows the already-member toast, adds no row
            // and clears the stored id.
            await _app.OnMain(() => repo.SetInvitationCommunityGroupId(id));
            await _app.WaitUntil(() => vm.AlreadyMemberToastVisible, "the already-member toast");
            await _app.OnMain(() => Assert.DoesNotContain(vm.CommunityGroups, g => g.IsInvitation));
            Assert.Null(await repo.GetInvitationCommunityGroupId());

            // An id with no group behind it shows the does-not-exist toast and is cleared as well.
            await _app.OnMain(() => repo.SetInvitationCommunityGroupId("no-such-group"));
            await _app.WaitUntil(() => vm.GroupDoesNotExistToastVisible, "the group-does-not-exist toast");
            Assert.Null(await repo.GetInvitationCommunityGroupId());
        }

        /// <summary>
        /// Three create attempts, each missing a name, an icon, or both.
        /// </summary>
        [Fact]
        public async Task CreateNeedsANameAndAnIcon()
        {
            var me = await _app.SignInNewUser();
            var (page, create, cvm) = await OpenCreate();

            // With nothing filled in, both checks fail.
            await _app.OnMain(() => cvm.CreateGroupCommand.ExecuteAsync());
            Assert.False(cvm.IsCommunityGroupNameValid);
            Assert.True(cvm.IconError);
            await _app.OnMain(() =>
            {
                // A name alone passes the name check, but the icon check still fails.
                cvm.GroupName = "No icon";
                return cvm.CreateGroupCommand.ExecuteAsync();
            });
            Assert.True(cvm.IsCommunityGroupNameValid);
            Assert.True(cvm.IconError);
            await _app.OnMain(() => cvm.PickPhotoCommand.ExecuteAsync());
            await _app.OnMain(() =>
            {
                // With an icon set, a whitespace-only name still fails the name check.
                cvm.GroupName = "  ";
                return cvm.CreateGroupCommand.ExecuteAsync();
            });
            Assert.False(cvm.IsCommunityGroupNameValid);
            Assert.False(cvm.IconError);
            // No attempt left the create page or created a group on the backend.
            Assert.Same(create, AppFixture.ShownPage);
            Assert.Empty((await Api("CommunityGroupList?userId=" + me.Id, new JsonObject())).AsArray());
            await PopToTab(page);
        }

        /// <summary>
        /// The owner confirms leave, yet stays on the wall and in the group.
        /// </summary>
        [Fact]
        public async Task OwnerCannotLeaveTheGroup()
        {
            var me = await _app.SignInNewUser();
            var id = await PostGroup("Owned " + Guid.NewGuid().ToString("N").Substring(0, 8), false, me.Id);
            var (page, wall) = await OpenWall(id);
            // For the owner, confirming leave only closes the popup, and the wall stays shown.
            await LeaveAndConfirm(wall);
            await _app.WaitUntil(() => !wall.MainGrid.Children.OfType<CommunityGroupJoinPopup>().Any(), "the popup closed");
            Assert.Same(wall, AppFixture.ShownPage);
            var group = await Api("CommunityGroup?communityGroupId=" + id, new JsonObject());
            Assert.Contains(group["GroupMembers"].AsArray(), m => (string)m["UserId"] == me.Id);
            await PopToTab(page);
        }

        /// <summary>
        /// Opens the create page through the create-group row and returns the tab, the create page
        /// and its view model.
        /// </summary>
        private async Task<(CommunityTabPage page, CommunityGroupCreatePage create, CommunityGroupCreateViewModel vm)> OpenCreate()
        {
            var (page, vm) = await CommunityTab();
            await Tap(page, vm, g => g.IsNewGroup == true);
            var create = await _app.WaitForPage<CommunityGroupCreatePage>();
            return (page, create, await _app.OnMain(() => (CommunityGroupCreateViewModel)((BindableObject)create).BindingContext));
        }

        /// <summary>
        /// Refreshes first so a group posted after the list loaded is present, and waits for the
        /// refresh to end before tapping.
        /// </summary>
        private async Task<(CommunityTabPage page, CommunityGroupVideoWallPage wall)> OpenWall(string id)
        {
            var (page, vm) = await CommunityTab();
            await _app.OnMain(() => vm.PullToRefreshCommand.Execute());
            await _app.WaitUntil(() => !vm.IsRefreshing && vm.CommunityGroups.Any(g => g.CommunityGroup?.Id == id), "the group in my list");
            await Tap(page, vm, g => g.CommunityGroup?.Id == id);
            return (page, await _app.WaitForPage<CommunityGroupVideoWallPage>());
        }

        /// <summary>
        /// Clicks the wall's leave button, then Yes on the popup it raises.
        /// </summary>
        private async Task LeaveAndConfirm(CommunityGroupVideoWallPage wall)
        {
            await _app.OnMain(() => wall.FindByName<Button>("_leaveButton").SendClicked());
            await ConfirmPopup(wall);
        }

        /// <summary>
        /// Works on any BasePage with a MainGrid. The last popup is clicked, so the newest
        /// confirmation wins when several are stacked.
        /// </summary>
        private async Task ConfirmPopup(Selsavia.Views.Pages.BasePage page)
        {
            await _app.WaitUntil(() => page.MainGrid.Children.OfType<CommunityGroupJoinPopup>().Any(), "the confirmation popup");
            await _app.OnMain(() => page.MainGrid.Children.OfType<CommunityGroupJoinPopup>().Last().YesButton.SendClicked());
        }

        /// <summary>
        /// Inserts a video row straight into the table and returns its id so the caller can delete
        /// it later.
        /// </summary>
        private static async Task<string> PostVideo(string verseId, string userId)
        {
            var row = new JsonObject { ["UserId"] = userId, ["UserName"] = userId, ["VerseId"] = verseId, ["GifUri"] = "http://127.0.0.1:10000/devstoreaccount1/none.gif" };
            var response = await Http.SendAsync(Request("tables/VideoDetail", row));
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(await response.Content.ReadAsStringAsync())["id"].ToString();
        }

        /// <summary>
        /// Index 2 of the home tabs holds the community tab's navigation page. Selecting it and
        /// popping to root shows the list, and the tab page and its view model are returned.
        /// </summary>
        private async Task<(CommunityTabPage page, CommunityTabViewModel vm)> CommunityTab()
        {
            var home = await _app.EnsureHome();
            return await _app.OnMain(() =>
            {
                home.CurrentPage = home.Children[2];
                var page = (CommunityTabPage)((NavigationPage)home.Children[2]).RootPage;
                page.Navigation.PopToRootAsync(false);
                return (page, (CommunityTabViewModel)((BindableObject)page).BindingContext);
            });
        }

        /// <summary>Taps the first row that matches, as the list renderer reports a tap.</summary>
        private Task Tap(CommunityTabPage page, CommunityTabViewModel vm, Func<CommunityGroupViewModel, bool> row) => _app.OnMain(() =>
        {
            var list = page.FindByName<ListView>("_communityGroupListView");
            list.NotifyRowTapped(vm.CommunityGroups.IndexOf(vm.CommunityGroups.First(row)), null);
        });

        /// <summary>
        /// Closes the popup with null arguments, then waits until it has been taken off the tab's
        /// grid.
        /// </summary>
        private async Task ClosePopup(CommunityTabPage page, CommunityGroupJoinPopup popup)
        {
            await _app.OnMain(() => popup.Close(null, null));
            await _app.WaitUntil(() => !page.MainGrid.Children.Contains(popup), "the popup to close");
        }

        /// <summary>
        /// Pops everything above the tab without animation, then waits until the tab is the shown
        /// page again.
        /// </summary>
        private async Task PopToTab(CommunityTabPage page)
        {
            await _app.OnMain(() => page.Navigation.PopToRootAsync(false));
            await _app.WaitUntil(() => AppFixture.ShownPage == page, "back on the community tab");
        }

        /// <summary>Creates a group on the backend with one owner, returns its id.</summary>
        private static async Task<string> PostGroup(string name, bool showInSearch, string ownerId)
        {
            // The single member is both owner and admin, and the owner id doubles as the user
            // name.
            var group = new JsonObject
            {
                ["CommunityGroupName"] = name, ["ShowInSearch"] = showInSearch, ["IconURL"] = "http://127.0.0.1:10000/devstoreaccount1/groupicons/none.png",
                ["GroupMembers"] = new JsonArray(new JsonObject { ["UserId"] = ownerId, ["UserName"] = ownerId, ["IsOwner"] = true, ["IsAdmin"] = true }),
            };
            return (await Api("PostNewCommunityGroup", group))["id"].ToString();
        }

        /// <summary>
        /// Posts to api/{name} and returns the parsed JSON; a non-success status throws.
        /// </summary>
        private static async Task<JsonNode> Api(string name, JsonObject body)
        {
            var response = await Http.SendAsync(Request("api/" + name, body));
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Always builds a POST with a UTF-8 JSON body, even for lookups; every request carries the
        /// same API version header.
        /// </summary>
        private static HttpRequestMessage Request(string path, JsonObject body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json") };
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            return request;
        }
    }
}
