/*
 * Drives the admin page of one community group. It mirrors the group's members, icon and privacy
 * setting into bindable properties. Each edit (toggling a member's admin flag, removing a member,
 * changing privacy, replacing the icon, deleting the group) calls the community group repo and
 * then either copies the saved change into both Members and CommunityGroup, or rolls it back and
 * raises an error flag. Confirmations and the choice of photo source go through popups published
 * on the messenger, which carry this view model's commands back as their actions. A loading popup
 * is requested around most repo calls through the same messenger.
 */
using System;
using Selsavia.Core.Interfaces;
using System.Threading.Tasks;
using Selsavia.Core.Models;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels.Popup;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using MvvmCross.ViewModels;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace Selsavia.Core.ViewModels.Pages
{
    public class CommunityGroupAdminViewModel : BaseViewModel
    {
        /// <summary>
        /// The constructor sets this to the most recently created instance, and nothing in this
        /// class clears it when the page closes.
        /// </summary>
        public static CommunityGroupAdminViewModel Instance { private set; get; }
        
        private readonly IMvxMessenger _messenger;
        private readonly ILanguageConverter _languageConverter;
        private readonly ICheckPermission _checkPermission;
        private readonly ICommunityGroupRepo _communityGroupRepo;
        private readonly IBlobStorageRepo _blobStorage;
        public IMvxCommand InviteCommand { get; set; }

        public MvxCommand<CommunityGroupMember> RemoveMemberClickedCommand { get; set; }
        public MvxAsyncCommand<string> OnMemberRemoveCommand { get; set; }

        public IMvxCommand ChangeIconCommand { get; set; }
        public IMvxCommand PickPhotoCommand { get; set; }
        public IMvxCommand TakePhotoCommand { get; set; }

        public MvxAsyncCommand<string> OnDeleteGroupCommand { get; set; }
        public MvxCommand DeleteGroupClickedCommand { get; set; }

        public MvxAsyncCommand PrivateGroupChangedCommand { get; set; }

        public MvxAsyncCommand<CommunityGroupMember> GroupAdminChangedCommand { get; set; }

        public override string AnalyticsScreenName
        {
            get
            {
                return "CommunityGroupAdmin";
            }
        }

        private CommunityGroup _communityGroup;
        public CommunityGroup CommunityGroup
        {
            get => _communityGroup;
            set => SetProperty(ref _communityGroup, value);
        }

        private MvxObservableCollection<CommunityGroupMember> _members;
        public MvxObservableCollection<CommunityGroupMember> Members
        {
            get => _members;
            set => SetProperty(ref _members, value);
        }
        private string _imageSource;
        public string ImageSource
        {
            get => _imageSource;
            set => SetProperty(ref _imageSource, value);
        }

        /// <summary>
        /// True only when CommunityGroup.GroupMembers (not Members) holds an owner entry whose
        /// UserId equals the logged-in user's Id.
        /// </summary>
        public bool IsOwner => CommunityGroup.GroupMembers.Any(m => m.IsOwner && m.UserId.Equals(_cloudService.LoggedUser.Id));

        private bool _privateGroup;
        public bool PrivateGroup
        {
            get => _privateGroup;
            set => SetProperty(ref _privateGroup, value);
        }

        /// <summary>
        /// Bound flag that shows ErrorText. Most actions reset it to false before they start, so an
        /// earlier error disappears when the user tries again.
        /// </summary>
        private bool _thereIsAnError;
        public bool ThereIsAnError
        {
            get => _thereIsAnError;
            set => SetProperty(ref _thereIsAnError, value);
        }

        private string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        /// <summary>
        /// Set when PrivateGroupChanged reverts PrivateGroup after a failed save. The next call to
        /// PrivateGroupChanged then returns at once and clears it.
        /// </summary>
        private bool _errorThrown;
        public CommunityGroupAdminViewModel(CommunityGroup communityGroup, ICommunityGroupRepo communityGroupRepo, ILanguageConverter languageConverter, ICloudService cloudService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IMvxMessenger messenger, ICheckPermission checkPermission, IBlobStorageRepo blobStorage)
            : base(cloudService, nav, logProvider, navigationService)
        {
            Instance = this;
            _communityGroupRepo = communityGroupRepo;
            _messenger = messenger;
            _languageConverter = languageConverter;
            _checkPermission = checkPermission;
            _blobStorage = blobStorage;

            CommunityGroup = communityGroup;
            // Members is a separate collection holding the same member objects, so a removal has
            // to be applied to both it and CommunityGroup.GroupMembers, as OnMemberRemove does.
            Members = new MvxObservableCollection<CommunityGroupMember>(communityGroup.GroupMembers);
            ImageSource = CommunityGroup.IconURL;
            // The switch is bound as "private", which is the inverse of the model's ShowInSearch.
            PrivateGroup = !CommunityGroup.ShowInSearch;
            // The error text is fixed at construction, so every failure that sets ThereIsAnError
            // shows this same message.
            ErrorText = _languageConverter.Convert("lblUpdateError");

            InviteCommand = new MvxAsyncCommand(Invite);
            RemoveMemberClickedCommand = new MvxCommand<CommunityGroupMember>(RemoveMemberClicked);
            OnMemberRemoveCommand = new MvxAsyncCommand<string>(OnMemberRemove);
            ChangeIconCommand = new MvxAsyncCommand(ChangeIcon);
            PickPhotoCommand = new MvxAsyncCommand(PickPhoto);
            TakePhotoCommand = new MvxAsyncCommand(TakePhoto);
            DeleteGroupClickedCommand = new MvxCommand(DeleteGroupClicked);
            OnDeleteGroupCommand = new MvxAsyncCommand<string>(OnGroupDelete);
            PrivateGroupChangedCommand = new MvxAsyncCommand(PrivateGroupChanged);
            GroupAdminChangedCommand = new MvxAsyncCommand<CommunityGroupMember>(GroupAdminChanged);
        }

        public void ShowLoadingPopup() 
        {
            // This only publishes a request; the popup is shown by whatever subscribes to
            // LoadingPopupMessage.
            _messenger.Publish<LoadingPopupMessage>(new LoadingPopupMessage(this)
            {
                ShowIt = true
            });
        }
        
        public void HideLoadingPopup() 
        {
            _messenger.Publish<LoadingPopupMessage>(new LoadingPopupMessage(this)
            {
                ShowIt = false
            });
        }
        
        /// <summary>
        /// Toggles a non-owner member's admin flag after re-reading the group from the repo, to
        /// confirm the member is still in it. Owners pass straight through to hiding the loading
        /// popup.
        /// </summary>
        public async Task GroupAdminChanged(CommunityGroupMember member) 
        {
            if(ThereIsAnError)
            {
                ThereIsAnError = false;
            }
            ShowLoadingPopup();
            //For now disable if they are an admin from being an owner
            if (!member.IsOwner) 
            {
                // The fetched group is used only for the membership check; the update sends the
                // member object that was passed in.
                CommunityGroup group = await _communityGroupRepo.GetCommunityGroupById(member.CommunityGroupId);
                if(group != null) 
                {
                    // If the member is absent from the fetched group, nothing changes and no error
                    // is shown.
                    if(group.GroupMembers.Where(x => x.UserId == member.UserId).Count() > 0) 
                    {
                        // The flag is flipped before saving and flipped back if the update returns
                        // null, so the member object ends up matching the stored state.
                        member.IsAdmin = !member.IsAdmin;
                        var result = await _communityGroupRepo.UpdateCommunityGroupMember(member); 
                        if (result == null) 
                        {
                            member.IsAdmin = !member.IsAdmin;
                            _messenger.Publish(new ErrorMessage(this)
                            {
                                ShowError = true
                            });
                        } 
                        else 
                        {
                            // tempCollection is the same instance as Members. Wrapping it in a new
                            // collection and reassigning Members raises a property change, so
                            // bound lists redraw with the new IsAdmin value.
                            var tempCollection = Members;
                            tempCollection.Where(x => x.UserId == member.UserId).First().IsAdmin = member.IsAdmin;
                            Members = new MvxObservableCollection<CommunityGroupMember>(tempCollection);
                            // The matching entry in CommunityGroup.GroupMembers gets the same
                            // value, so popups and IsOwner read consistent state.
                            CommunityGroup.GroupMembers.Where(x => x.UserId == member.UserId).First().IsAdmin = member.IsAdmin;
                        }
                    }
                }
                else
                {
                    // When the repo returns no group, the shared error message is published
                    // instead of setting ThereIsAnError.
                    _messenger.Publish(new ErrorMessage(this)
                    {
                        ShowError = true
                    });
                }
            }
            HideLoadingPopup();
        }
        
        public async Task PrivateGroupChanged()
        {
            //We are skipping this when catching an error due to error handling in MVVMCross that is causing this event to fire twice
            if(_errorThrown) 
            {
                _errorThrown = false;
                return;
            }
            if(ThereIsAnError)
            {
                ThereIsAnError = false;
            }
                // The new privacy setting is written into the model before saving. For example,
                // turning PrivateGroup on sets ShowInSearch to false.
                CommunityGroup.ShowInSearch = !PrivateGroup;
            ShowLoadingPopup();
            if(await _communityGroupRepo.UpdateCommunityGroup(CommunityGroup) == null)
            {
                // On a failed save, both the bound switch and the model are inverted back.
                // _errorThrown is set before PrivateGroup changes, so the re-entry it guards is
                // skipped.
                ThereIsAnError = true;
                _errorThrown = true;
                PrivateGroup = !PrivateGroup;
                CommunityGroup.ShowInSearch = !CommunityGroup.ShowInSearch;
            }
            HideLoadingPopup();
        }

        public void DeleteGroupClicked()
        {
            // Reuses the join popup as a confirmation dialog. It carries the title "Delete <group
            // name>?", a cancel label, the current icon, an owner line and OnDeleteGroupCommand as
            // the confirm action. First() throws if GroupMembers holds no owner.
            _messenger.Publish<CommunityGroupJoinPopupMessage>(new CommunityGroupJoinPopupMessage(this,
            new CommunityGroupJoinPopupViewModel(
                _languageConverter.Convert("btnDelete") + " " + CommunityGroup.CommunityGroupName + "?",
                _languageConverter.Convert("lblCancel"),
                ImageSource,
                _languageConverter.Convert("lblOwner") + " " + CommunityGroup.GroupMembers.Where(x => x.IsOwner).First().UserName,
                OnDeleteGroupCommand)
            )
            {
                // Tags the message with the admin page context.
                Context = MessageContext.CommunityGroupAdminPage
            }
            );
        }

        /// <summary>
        /// The string argument is not used, and no loading popup is shown here. On success
        /// CloseMultiple publishes the close; on failure only the error flag is raised and the page
        /// stays open.
        /// </summary>
        public async Task OnGroupDelete(string param)
        {
            if(await _communityGroupRepo.DeleteCommunityGroup(CommunityGroup)) 
            {
                CloseMultiple();
            } 
            else 
            {
                ThereIsAnError = true;
            }
        }

        public async Task TakePhoto()
        {
            // Returns without feedback when the device has no usable camera, and also when camera
            // permission is denied.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return;
            }
            var allowed = await _checkPermission.CheckCameraAllowed();
            if (allowed)
            {
                // The photo is scaled so its longer side is at most 200 pixels, at compression
                // quality 80. The front camera is the default and the photo is not saved to the
                // album.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Selsavia",
                    SaveToAlbum = false,
                    CompressionQuality = 80,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 200,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front
                });
                
                // A null file, as when the user cancels, ends the action without changes.
                if (file == null)
                    return;

                if(ThereIsAnError)
                {
                    ThereIsAnError = false;
                }

                await DoUpdateIcon(file);
            }
        }

        public async Task PickPhoto()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return;   
            }
            var allowed = await _checkPermission.CheckPickPhotoAllowed();
            if (allowed)
            {
                // Unlike TakePhoto, picking and uploading are wrapped, so any exception raises the
                // error flag and is reported to App Center.
                try
                {
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { CompressionQuality = 80, MaxWidthHeight = 200, PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight });
                    if (file == null)
                        return;

                    if(ThereIsAnError)
                    {
                        ThereIsAnError = false;
                    }

                    await DoUpdateIcon(file);
                }
                catch (Exception exc)
                {
                    ThereIsAnError = true;
                    Crashes.TrackError(exc);
                }
            }
        }

        /// <summary>
        /// Uploads the photo, then saves the group with the returned URL. ImageSource is set before
        /// the save so the page shows the new icon right away, and it is set back to the previous
        /// URL if the save returns null.
        /// </summary>
        private async Task DoUpdateIcon(MediaFile file)
        {
            string newUrl = null;
            ShowLoadingPopup();
            
            // The rotated image stream is uploaded with "png" as the extension argument; a null
            // result counts as a failed upload.
            newUrl = await _blobStorage.UploadGroupIconAsync(file.GetStreamWithImageRotatedForExternalStorage(), "png");
            if(newUrl != null) 
            {
                ImageSource = newUrl;
                var prev = CommunityGroup.IconURL;
                CommunityGroup.IconURL = ImageSource;
                if(await _communityGroupRepo.UpdateCommunityGroup(CommunityGroup) == null) 
                {
                    ThereIsAnError = true;
                    ImageSource = prev;
                } 
                else 
                {
                    // After a successful save, the video wall's view model gets a fresh
                    // CommunityGroupViewModel built from the updated group.
                    CommunityGroupVideoWallViewModel.Instance.CommunityGroupVM = new CommunityGroupViewModel(CommunityGroup, _cloudService, _languageConverter);
                }
            } 
            else 
            {
                ThereIsAnError = true;
            }
            HideLoadingPopup();
        }
        
        public async Task ChangeIcon()
        {
            // The popup wires the gallery and camera buttons to PickPhotoCommand and
            // TakePhotoCommand. Both of those use CrossMedia.Current, which is initialised after
            // the popup is published.
            _messenger.Publish(new TwoChoicePopupMessage(this,
            new TwoChoicePopupViewModel(
                _languageConverter.Convert("lblPickOrTakeTitle"),
                _languageConverter.Convert("lblCancel"),
                _languageConverter.Convert("btnGallery"),
                _languageConverter.Convert("btnCamera"),
                PickPhotoCommand,
                TakePhotoCommand)
            )
            {
                Context = MessageContext.CommunityGroupAdminPage
            }
            );
            await CrossMedia.Current.Initialize();
        }

        public void RemoveMemberClicked(CommunityGroupMember member)
        {
            // Same confirmation popup as delete, but it also carries the member's UserId, which is
            // the argument OnMemberRemove expects.
            _messenger.Publish<CommunityGroupJoinPopupMessage>(new CommunityGroupJoinPopupMessage(this,
            new CommunityGroupJoinPopupViewModel(
                _languageConverter.Convert("lblRemove") + " " + member.UserName + "?",
                _languageConverter.Convert("lblCancel"),
                ImageSource,
                _languageConverter.Convert("lblOwner") + " " + CommunityGroup.GroupMembers.Where(x => x.IsOwner).First().UserName,
                OnMemberRemoveCommand,
                member.UserId
                )
            )
            {
                Context = MessageContext.CommunityGroupAdminPage
            }
            );
        }

        /// <summary>
        /// Looks up the member by UserId in Members. A missing member or a failed delete raises the
        /// error flag. A successful delete removes that same object from Members and from
        /// CommunityGroup.GroupMembers.
        /// </summary>
        public async Task OnMemberRemove(string userId)
        {
            if(ThereIsAnError)
            {
                ThereIsAnError = false;
            }
            ShowLoadingPopup();
            var member = Members.Where(x => x.UserId == userId).FirstOrDefault();
            if(member != null) 
            {
                if(await _communityGroupRepo.DeleteCommunityGroupMember(member)) {
                    Members.Remove(member);
                    CommunityGroup.GroupMembers.Remove(member);
                } 
                else 
                {
                    ThereIsAnError = true;
                }
            } 
            else 
            {
                ThereIsAnError = true;
            }
            HideLoadingPopup();
        }

        /// <summary>
        /// Same share-and-log flow as in CommunityGroupAddMembersViewModel, using this page's group
        /// Id.
        /// </summary>
        public async Task Invite()
        {
            ShareTextRequest request = new ShareTextRequest();
            request.Uri = $"https://invites.example/app/communityinvite?id=" + CommunityGroup.Id;
            request.Title = _languageConverter.Convert("lblShareCommunityGroup");
            await Share.RequestAsync(request);
            this.LogEvent("CommunityGroups_ShareInvite_Clicked", new Dictionary<string, string>() { { "CommunityGroupId", CommunityGroup.Id } });
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Differs from Close only in passing true in the CloseMessage.
        /// </summary>
        private void CloseMultiple()
        {
            _messenger.Publish<CloseMessage>(new CloseMessage(this, true));
        }

        /// <summary>
        /// Overridden to publish a CloseMessage instead of calling the navigation controller, so
        /// the inherited CloseCommand also closes through the messenger.
        /// </summary>
        protected override void Close()
        {
            _messenger.Publish<CloseMessage>(new CloseMessage(this, false));
        }
    }
}
