/*
 * Drives a screen for creating a community group: the user enters a name, picks a privacy setting
 * and supplies an icon, which is uploaded to blob storage before the group is saved. SetIcon opens
 * a two-choice popup wired to PickPhoto and TakePhoto. Each of these gets a 200-pixel image,
 * uploads it and stores the returned URI in ImageSource, or sets IconError when the upload yields
 * nothing. CreateGroup validates the name and icon, then saves the group with the current user as
 * its only member. The outcome is reported through messenger messages, and a loading popup is
 * shown before the save and hidden after it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Popup;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Selsavia.Core.ViewModels.Pages
{
    public class CommunityGroupCreateViewModel : BaseViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly ILanguageConverter _languageConverter;
        private readonly ICheckPermission _checkPermission;
        private readonly ICommunityGroupRepo _communityGroupRepo;
        private readonly IBlobStorageRepo _blobStorage;

        private string _groupName;
        private bool _privateGroup;
        private string _imageSource;
        /// <summary>
        /// Set both when an upload returns no URI and when CreateGroup finds no icon; IconErrorText
        /// says which of the two applies.
        /// </summary>
        private bool _iconError;
		/// <summary>
		/// Starts true so the name field shows no error before the first CreateGroup attempt.
		/// </summary>
		private bool _isCommunityGroupNameValid = true;
		private bool _thereIsAnError;
        private bool _isLoading;
		private string _errorText = "";
        private string _iconErrorText = "";

        /// <summary>
        /// Points at the most recently constructed instance, since the constructor overwrites it
        /// each time.
        /// </summary>
        public static CommunityGroupCreateViewModel Instance { get; private set; }

        public MvxAsyncCommand CreateGroupCommand { get; set; }
        public MvxAsyncCommand SetIconCommand { get; set; }
        public MvxAsyncCommand PickPhotoCommand { get; set; }
        public MvxAsyncCommand TakePhotoCommand { get; set; }

        public string GroupName
        {
            get => _groupName;
            set => SetProperty(ref _groupName, value);
        }

        public bool PrivateGroup
        {
            get => _privateGroup;
            set => SetProperty(ref _privateGroup, value);
        }

        public string ImageSource
        {
            get => _imageSource;
            set
            {
                SetProperty(ref _imageSource, value);
                
                // If someone changes image source, remove any error flag
                if(value != null && IconError)
                {
                    IconError = false;
                }
                // ShowPlaceholder is computed from ImageSource, so its binding has to be told
                // explicitly; SetProperty only notifies ImageSource itself.
                RaisePropertyChanged(() => ShowPlaceholder);
			}
		}

        public bool IconError
        {
            get => _iconError;
            set
            {
                SetProperty(ref _iconError, value);
                // Same reason as in ImageSource: ShowPlaceholder depends on this flag, so it is
                // raised again whenever the flag is written.
                RaisePropertyChanged(() => ShowPlaceholder);
            }
        }

        public bool IsCommunityGroupNameValid
        {
            get => _isCommunityGroupNameValid;
            set => SetProperty(ref _isCommunityGroupNameValid, value);
        }

        public bool ThereIsAnError
        {
            get => _thereIsAnError;
            set => SetProperty(ref _thereIsAnError, value);
        }

        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        public string IconErrorText
        {
            get => _iconErrorText;
            set => SetProperty(ref _iconErrorText, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// True when there is no image or the last icon action failed. For example, a stored URI
        /// with IconError false hides the placeholder, while a null URI after a failed upload shows
        /// it.
        /// </summary>
        public bool ShowPlaceholder => string.IsNullOrEmpty(ImageSource) || IconError;

        public override string AnalyticsScreenName => "CommunityGroupCreate";

        /// <summary>
        /// cloudService is handed to the base class, and CreateGroup reads the logged-in user
        /// through the inherited _cloudService.
        /// </summary>
        public CommunityGroupCreateViewModel(
            ICommunityGroupRepo communityGroupRepo,
            ILanguageConverter languageConverter,
            ICloudService cloudService,
            INavigationController nav, 
            IMvxLogProvider logProvider, 
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            ICheckPermission checkPermission,
            IBlobStorageRepo blobStorage) : base(cloudService, nav, logProvider, navigationService)
        {
            Instance = this;

            _communityGroupRepo = communityGroupRepo;
            _messenger = messenger;
            _languageConverter = languageConverter;
            _checkPermission = checkPermission;
            _blobStorage = blobStorage;

            CreateGroupCommand = new MvxAsyncCommand(CreateGroup);
            SetIconCommand = new MvxAsyncCommand(SetIcon);
            PickPhotoCommand = new MvxAsyncCommand(PickPhoto);
            TakePhotoCommand = new MvxAsyncCommand(TakePhoto);
        }

        /// <summary>
        /// Does nothing when the device has no usable camera or camera permission is refused. A
        /// cancelled capture returns before any upload, so the icon stays as it was and the error
        /// stays cleared by the reset below.
        /// </summary>
        public async Task TakePhoto()
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return;
            }

            if (await _checkPermission.CheckCameraAllowed())
            {
                // If an error was true because nothing has been selected remove the error state
                if (IconError)
                {
                    IconError = false;
                }

                // Uses the front camera and compression quality 80, and scales the photo so its
                // larger side is at most 200 pixels; the photo is not saved to the album.
                MediaFile selectedPicture = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Selsavia",
                    SaveToAlbum = false,
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 200,
                    DefaultCamera = CameraDevice.Front
                });

                if (selectedPicture == null)
                {
                    return;
                }

                // As in PickPhoto, an upload failure is logged and leaves uri null, which shows
                // the update error below.
                string uri = null;
                try
                {
                    // Uploads the rotation-corrected stream of the captured file and asks for the
                    // stored icon to use a png extension.
                    uri = await _blobStorage.UploadGroupIconAsync(selectedPicture.GetStreamWithImageRotatedForExternalStorage(), "png");
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }

                if (uri == null)
                {
                    IconErrorText = _languageConverter.Convert("lblUpdateError");
                    IconError = true;
                }

                // Assigned even when uri is null: the null replaces the previous icon. Because the
                // setter only clears IconError for non-null values, the error raised just above
                // remains.
                ImageSource = uri;
            }
        }

        /// <summary>
        /// Same flow as TakePhoto, but it reads from the gallery and is gated on storage
        /// permission. Here the picker call also sits inside the try, so a picker exception is
        /// logged and shown as the update error. A cancelled pick returns from inside the try
        /// without touching the error state.
        /// </summary>
        public async Task PickPhoto()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return;
            }

            if (await _checkPermission.CheckStorageAllowed())
            {
                // If an error was true because nothing has been selected remove the error state
                if (IconError)
                {
                    IconError = false;
                }

                string uri = null;

                try
                {
                    var selectedPicture = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { CompressionQuality = 80, MaxWidthHeight = 200, PhotoSize = PhotoSize.MaxWidthHeight });

                    if (selectedPicture == null)
                    {
                        return;
                    }

                    Stream stream = selectedPicture.GetStreamWithImageRotatedForExternalStorage();
                    uri = await _blobStorage.UploadGroupIconAsync(stream, "png");
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }

                if (uri == null)
                {
                    IconErrorText = _languageConverter.Convert("lblUpdateError");
                    IconError = true;
                }

                ImageSource = uri;
            }
        }

        /// <summary>
        /// Publishes a popup whose two options run PickPhotoCommand and TakePhotoCommand, tagged
        /// with the GroupCreate context. The media plugin is initialised only after publishing, so
        /// the popup can already be visible while Initialize runs.
        /// </summary>
        public async Task SetIcon()
        {
            _messenger.Publish(new TwoChoicePopupMessage(this, new TwoChoicePopupViewModel(_languageConverter.Convert("lblPickOrTakeTitle"), _languageConverter.Convert("lblCancel"), _languageConverter.Convert("btnGallery"), _languageConverter.Convert("btnCamera"), PickPhotoCommand, TakePhotoCommand))
            {
                Context = MessageContext.GroupCreate
            });
            await CrossMedia.Current.Initialize();
        }

		/// <summary>
		/// Validation only sets the per-field flags; ThereIsAnError is set only for a failed save
		/// or an exception. The publish after the catch hides the loading popup shown first, and it
		/// runs on success, on validation failure and on exception alike.
		/// </summary>
		public async Task CreateGroup()
		{
            ThereIsAnError = false;
			try
			{
                _messenger.Publish(new LoadingPopupMessage(this)
                {
                    ShowIt = true
                });

                // Reset controls
                ErrorText = _languageConverter.Convert("_lblEmptyError");
                IconErrorText = _languageConverter.Convert("lblIconEmptyError");
                // Whitespace-only names count as empty, so a name of "   " is invalid.
                IsCommunityGroupNameValid = !string.IsNullOrWhiteSpace(GroupName);
                // Writing IconError here also refreshes ShowPlaceholder, so a blank icon turns on
                // both the placeholder and the icon error.
                IconError = string.IsNullOrWhiteSpace(ImageSource);

                // Submit
                if (IsCommunityGroupNameValid && !IconError)
				{
					// ShowInSearch is the inverse of PrivateGroup, so a private group is hidden
					// from search. The creator is added as the single member and flagged both
					// admin and owner.
					CommunityGroup newCommunityGroup = new CommunityGroup
					{
						CommunityGroupName = GroupName,
                        ShowInSearch = !PrivateGroup,
                        IconURL = ImageSource,
                        GroupMembers = new System.Collections.Generic.List<CommunityGroupMember> {
                            new CommunityGroupMember
                            {
                                UserId = _cloudService.LoggedUser.Id,
                                IsAdmin = true,
                                IsOwner = true,
                                UserName = _cloudService.LoggedUser.Username
                            }
                        }
					};

                    CommunityGroup addedCommunityGroup = await _communityGroupRepo.SaveNewCommunityGroup(newCommunityGroup);

					// A null result, or one without an Id, is treated as a failed save rather than
					// an exception.
					if (!string.IsNullOrEmpty(addedCommunityGroup?.Id))
					{
						InsertNewVideoWallPageAndClose(addedCommunityGroup);
					}
					else
					{
                        ErrorText = _languageConverter.Convert("lblCreateGroupError");
						ThereIsAnError = true;
					}
                }
			}
            catch (Exception e)
            {
                // Any exception inside the try, including one from the repository save, is logged
                // and shown as a generic error.
                Crashes.TrackError(e);
                ThereIsAnError = true;
                ErrorText = _languageConverter.Convert("_genericRegError");
            }

            // Cleanup
            _messenger.Publish(new LoadingPopupMessage(this)
            {
                ShowIt = false
            });
        }

        /// <summary>
        /// Only publishes GroupCreatedMessage with the saved group; this view model does not
        /// navigate or close itself.
        /// </summary>
        private void InsertNewVideoWallPageAndClose(CommunityGroup communityGroup)
        {
            _messenger.Publish(new GroupCreatedMessage(this, communityGroup));
        }

        /// <summary>
        /// Closing is requested through the messenger rather than the navigation service, and false
        /// is passed along with the sender.
        /// </summary>
        protected override void Close()
        {
            _messenger.Publish(new CloseMessage(this, false));
        }
    }
}
