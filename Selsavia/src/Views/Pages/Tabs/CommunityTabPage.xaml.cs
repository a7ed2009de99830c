/*
 * Drives the community tab: a list of community groups whose rows are built in code from three
 * templates chosen by a selector, plus join popups, toasts and navigation to group pages. Tapping
 * a row stores it in _selectedGroup and, depending on whether it is a new-group placeholder, an
 * invitation, an unjoined group or a joined one, opens the create page, a join popup or the
 * group's video wall. The join popup's buttons are wired back to this page, so the yes and no
 * handlers rely on _selectedGroup set by the tap before them. Messenger messages and view-model
 * property changes raise a registration popup and two animated toasts.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Core.ViewModels.Popup;
using Selsavia.Helpers;
using Selsavia.TemplateSelectors;
using Selsavia.Views.Pages.Tabs.Profile;
using Selsavia.Views.Popups;
using FFImageLoading.Forms;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxTabbedPagePresentation(TabbedPosition.Tab, Icon = "tab_events", WrapInNavigationPage = true)]
    public partial class CommunityTabPage : BasePage
    {
        /// <summary>
        /// Holding the token keeps the registration-popup subscription alive for the page's
        /// lifetime, since MvvmCross messenger subscriptions are weak by default.
        /// </summary>
        private readonly MvxSubscriptionToken _regMessageToken;
        private IMvxMessenger _messenger;
        /// <summary>
        /// Row last tapped in the list; the join popup's yes and no handlers read it, so it must be
        /// set before ShowGroupJoinMessage opens a popup.
        /// </summary>
        private CommunityGroupViewModel _selectedGroup;

        /// <summary>
        /// Null until an MvvmCross binding context with a CommunityTabViewModel data context is
        /// assigned.
        /// </summary>
        public CommunityTabViewModel CommunityTabViewModel => BindingContext?.DataContext as CommunityTabViewModel;

        public CommunityTabPage()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Subscribed before InitializeComponent, so a registration message handled on the main
            // thread can arrive as soon as the page exists.
            _regMessageToken = messenger.SubscribeOnMainThread<BooleanChoosePopupMessage>(ShowRegMessage);
            InitializeComponent();
            // The selector comes from the page Resources that InitializeComponent fills from XAML,
            // so this lookup must come after it.
            var selector = (CommunityGroupItemTemplateSelector)Resources["CommunityGroupItemTemplateSelector"];
            selector.NewGroup = CreateGroupCellTemplate();
            selector.MyGroup = new DataTemplate(CreateCommunityGroupCell);
            // The page itself is passed as parent so the unjoined cell resolves colours and styles
            // from this page's resources before the application's.
            selector.UnjoinedGroup = new DataTemplate(new UnjoinedGroupCellTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            // Wired in code rather than XAML; the handler reads the tapped item from the event
            // args.
            _communityGroupListView.ItemTapped += CommunityGroupListView_OnItemTapped;
            _alreadyMemberToast.PropertyChanged += _alreadyMemberToast_PropertyChanged;
            _groupDoesNotExistToast.PropertyChanged += _groupDoesNotExistToast_PropertyChanged;
        }


        /// <summary>
        /// Hooks the view model's PropertyChanged so the list can scroll to an already-joined group
        /// when that toast turns on.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (CommunityTabViewModel != null)
                CommunityTabViewModel.PropertyChanged += Vm_PropertyChanged;

            base.OnBindingContextChanged();
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only reacts when AlreadyMemberToastVisible becomes true; a change to false is
            // ignored.
            if (e.PropertyName == nameof(CommunityTabViewModel.AlreadyMemberToastVisible) && CommunityTabViewModel.AlreadyMemberToastVisible)
            {
                // Matches by group id against the pending invitation, skipping rows with no
                // CommunityGroup; First throws if no row has that id.
                var toScroll = CommunityTabViewModel.CommunityGroups.First(cg => cg.CommunityGroup?.Id == CommunityTabViewModel.InvitationCommunityGroup.CommunityGroup.Id);
                _communityGroupListView.ScrollTo(toScroll, ScrollToPosition.MakeVisible, true);
            }

        }
        /// <summary>
        /// Showing starts when IsVisible turns true; turning it false does nothing here.
        /// </summary>
        private void _alreadyMemberToast_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VisualElement.IsVisible))
            {
                if(_alreadyMemberToast.IsVisible)
                    ShowToast(_alreadyMemberToast);
            }
        }
        private void _groupDoesNotExistToast_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VisualElement.IsVisible))
            {
                if (_groupDoesNotExistToast.IsVisible)
                    ShowToast(_groupDoesNotExistToast);
            }
        }

        /// <summary>
        /// Fades and grows the toast in over one second, then after a three-second pause fades and
        /// shrinks it out; IsVisible itself is never changed by these animations.
        /// </summary>
        private void ShowToast(Grid toastToShow)
        {
            // Opacity goes 0 to 1 and scale 0.5 to 1, both with SinIn easing.
            var showOpacityAnim = new Animation(v => toastToShow.Opacity = v, 0, 1, Easing.SinIn);
            var showScaleAnim = new Animation(v => toastToShow.Scale = v, 0.5, 1, Easing.SinIn);
            var toastAnim = new Animation();
            // Both child animations cover the full 0–1 span of the parent, so they run side by
            // side rather than one after another.
            toastAnim.Add(0, 1, showOpacityAnim);
            toastAnim.Add(0, 1, showScaleAnim);
            // Rate 30 ms per frame, length 1000 ms; the finished callback is where the hide is
            // scheduled.
            toastAnim.Commit(this, "HintAnimation", 30, 1000, Easing.Linear, async (d, b) =>
            {
                // Keeps the toast fully shown for three seconds after the show animation ends.
                await Task.Delay(3000);
                HideToast(toastToShow);
            });
        }
        /// <summary>
        /// Mirror of ShowToast: opacity 1 to 0 and scale 1 to 0.5 with SinOut easing.
        /// </summary>
        private void HideToast(Grid toastToHide)
        {
            var showOpacityAnim = new Animation(v => toastToHide.Opacity = v, 1, 0, Easing.SinOut);
            var showScaleAnim = new Animation(v => toastToHide.Scale = v, 1, 0.5, Easing.SinOut);
            var toastAnim = new Animation();
            toastAnim.Add(0, 1, showOpacityAnim);
            toastAnim.Add(0, 1, showScaleAnim);
            // Half the length of the show animation, 500 ms at 30 ms per frame.
            toastAnim.Commit(this, "HintAnimation", 30, 500, Easing.Linear);
        }

        /// <summary>
        /// Shows the yes/no popup carried by the message, bound to the message's own view model.
        /// </summary>
        private void ShowRegMessage(BooleanChoosePopupMessage msg)
        {
            // Messages for other contexts are published on the same type, so they are filtered out
            // here.
            if (msg.Context != MessageContext.CommunityRegistration)
                return;

            // At most one BooleanChoosePopup sits in MainGrid at a time; the check compares exact
            // types, so subclasses are not counted.
            if (MainGrid.Children.Any(item => item.GetType() == typeof(BooleanChoosePopup)))
                return;

            var popup = new BooleanChoosePopup
            {
                BindingContext = msg.ViewModel
            };

            MainGrid.Children.Add(popup);
            popup.Show();
        }


        /// <summary>
        /// Builds the join popup's view model from the given texts and commands; its second command
        /// argument is always passed as null.
        /// </summary>
        private void ShowGroupJoinMessage(string title, string cancelText, string imageSouce, string owner, bool hasNoButton = false, MvxCommand<string> yesCommand = null, MvxCommand noCommand = null)
        {
            // A join popup already in MainGrid blocks a second one, so repeated taps open only
            // one.
            if (MainGrid.Children.Any(item => item.GetType() == typeof(CommunityGroupJoinPopup)))
                return;

            var popup = new CommunityGroupJoinPopup
            {
                BindingContext = new CommunityGroupJoinPopupViewModel(title, cancelText, imageSouce, owner, yesCommand, null, hasNoButton, noCommand)
            };

            // Button clicks reach this page directly, independent of the commands in the popup's
            // view model.
            popup.YesButton.Clicked += OnPopupYesButton;
            popup.NoButton.Clicked += OnPopupNoButton;
            MainGrid.Children.Add(popup);
            popup.Show();
        }

        /// <summary>
        /// Joins _selectedGroup through the view model and, on success, opens that group's video
        /// wall.
        /// </summary>
        private async void OnPopupYesButton(object sender, EventArgs e)
        {
            var vm = ((MvxBindingContext)BindingContext).DataContext as CommunityTabViewModel;
            var nav = Mvx.IoCProvider.Resolve<INavigationController>();
            var langConverter = Mvx.IoCProvider.Resolve<ILanguageConverter>();
            var navService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            var likeRepo = Mvx.IoCProvider.Resolve<ILikeRepository>();
            var localProperties = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
            var recordedVideoRepo = Mvx.IoCProvider.Resolve<IRecordedVideoRepo>();
            var bibleRepo = Mvx.IoCProvider.Resolve<IBibleRepo>();
            var memoryService = Mvx.IoCProvider.Resolve<IMemoryService>();
            var videoRepo = Mvx.IoCProvider.Resolve<IVideoRepo>();
            var commRepo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();

            // GroupJoin receives the model of the last tapped row; a null result means no page is
            // opened.
            var model = await vm.GroupJoin(_selectedGroup.CommunityGroup);
            // The returned membership must name the selected group's id, so a result for another
            // group is ignored.
            if (model != null && model.CommunityGroupId == _selectedGroup.CommunityGroup.Id)
            {
                model.UserName = cloudService.LoggedUser.Username;
                // Added locally before the wall view model is built, so the wall starts with the
                // new member already in the group's list.
                _selectedGroup.CommunityGroup.GroupMembers.Add(model);
                var wallViewModel = new CommunityGroupVideoWallViewModel(_selectedGroup, likeRepo, cloudService, localProperties, nav, logProvider, navService, recordedVideoRepo, messenger, bibleRepo, memoryService, videoRepo, langConverter, commRepo);
                // The page is pushed on this tab's navigation stack with its view model built
                // here, not resolved through the navigation service.
                var wallPage = new CommunityGroupVideoWallPage() { BindingContext = new MvxBindingContext(wallViewModel) };
                await Navigation.PushAsync(wallPage);
            }


        }

        /// <summary>
        /// Declining clears the pending invitation for _selectedGroup and then refreshes the list
        /// so the row shows its new state.
        /// </summary>
        private void OnPopupNoButton(object sender, EventArgs e)
        {
            var vm = ((MvxBindingContext)BindingContext).DataContext as CommunityTabViewModel;
            vm.ClearInvitation(_selectedGroup.CommunityGroup);
            vm.RefreshList();
        }

        /// <summary>
        /// Any exception from hiding the keyboard, including a null helper when none is registered,
        /// is swallowed so scrolling goes on.
        /// </summary>
        private void _communityGroupListView_Scrolled(object sender, ScrolledEventArgs e)
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same keyboard hiding as on scroll, with every exception swallowed.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch
            { }
        }

        /// <summary>
        /// Chooses one of four outcomes for a tapped row: create page, invitation popup, join popup
        /// or video wall.
        /// </summary>
        private async void CommunityGroupListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the row from staying highlighted.
            _communityGroupListView.SelectedItem = null;

            var viewModel = BindingContext.DataContext as CommunityTabViewModel;

            // Users not logged in get only the login prompt and none of the branches below.
            if (viewModel.IsUserNotLoggedIn)
            {
                viewModel.LoginRequired();
                return;
            }

            // Rows whose item is not a CommunityGroupViewModel do nothing.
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


                // Unlike the scroll and tap handlers, this keyboard call is not wrapped in a try
                // block.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();

                // Stored before any branch so the popup handlers later find the group the popup
                // was opened for.
                _selectedGroup = grp;

                // IsNewGroup is nullable; only an explicit true selects the create-group
                // placeholder, while null or false falls through.
                if (grp != null && grp.IsNewGroup != null && grp.IsNewGroup == true)
                {

                    var createViewModel = new CommunityGroupCreateViewModel(communityGroupRepository,
                        languageConverter, cloudService, navigationController, logger, navService,messenger, permission, blobStorageRepo);

                    var createPage = new CommunityGroupCreatePage { BindingContext = new MvxBindingContext(createViewModel) };
                    await Navigation.PushAsync(createPage);
                }
                // Invitation overrules the IsMember property
                else if (grp != null && grp.IsInvitation)
                {

                    // Groups with a null or empty member list get no popup, so tapping them does
                    // nothing.
                    if (grp.CommunityGroup.GroupMembers != null && grp.CommunityGroup.GroupMembers.Count > 0)
                    {
                        // Title is the localized lblJoin text followed directly by the group name
                        // and a question mark; the owner line uses the first member with IsOwner,
                        // and First throws if none is marked owner.
                        ShowGroupJoinMessage(languageConverter.Convert("lblJoin") + grp.CommunityGroup.CommunityGroupName + "?",
                        languageConverter.Convert("lblCancel"), grp.CommunityGroup.IconURL,
                        languageConverter.Convert("lblOwner") + " " + grp.CommunityGroup.GroupMembers.Where(u => u.IsOwner).First().UserName, true);
                    }

                }
                else if (grp != null && !grp.IsMember)
                {
                    // Same guard and popup as the invitation branch, but with hasNoButton passed
                    // as false.
                    if (grp.CommunityGroup.GroupMembers != null && grp.CommunityGroup.GroupMembers.Count > 0)
                    {
                        ShowGroupJoinMessage(languageConverter.Convert("lblJoin") + grp.CommunityGroup.CommunityGroupName + "?",
                        languageConverter.Convert("lblCancel"), grp.CommunityGroup.IconURL,
                        languageConverter.Convert("lblOwner") + " " + grp.CommunityGroup.GroupMembers.Where(u => u.IsOwner).First().UserName, false);
                    }

                }
                else if (grp != null)
                {


                    // Reached only for joined groups with no pending invitation; the wall gets the
                    // tapped row's view model directly.
                    var wallViewModel = new CommunityGroupVideoWallViewModel(grp, likeRepo, cloudService, localPropertyService,
                        navigationController, logger, navService, recordedVideoRepo, messenger, bibleRepo, memoryService, videoRepo,
                        languageConverter, communityGroupRepository);
                    var wallPage = new CommunityGroupVideoWallPage { BindingContext = new MvxBindingContext(wallViewModel) };

                    await Navigation.PushAsync(wallPage);

                }

            }
        }

        // Cell offering the creation of a new group

        private DataTemplate CreateGroupCellTemplate()
        {
            // Placeholder row for creating a group: a round add icon in a 50-unit column and a
            // localized label filling the rest.
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 30 };
                // The fixed 50 matches the icon frame's size; the second column takes the
                // remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var image = new CachedImage
                {
                    BackgroundColor = (Color)GetStaticResource("mainPurple"),
                    Aspect = Aspect.AspectFit,
                    Source = "baseline_add_white_24.png",
                    HeightRequest = 50,
                    WidthRequest = 50,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // A corner radius of 25, half of the 50-unit size, with clipping on turns the
                // square image into a circle.
                var frame = new Frame
                {
                    CornerRadius = 25,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Content = image
                };

                var stackLayout = new StackLayout();
                Grid.SetColumn(stackLayout, 0);
                stackLayout.Children.Add(frame);
                grid.Children.Add(stackLayout);

                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)GetStaticResource("darkText"),
                    FontSize = 17
                };
                Grid.SetColumn(label, 1);
                // Binds to the item itself with lblCreateGroup as converter parameter; the shown
                // text is whatever LanguageConverter returns for that pair.
                label.SetBinding(Label.TextProperty, new Binding(".",
                    converter: (IValueConverter)GetStaticResource("LanguageConverter"),
                    converterParameter: "lblCreateGroup"));
                grid.Children.Add(label);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Looks in the page's Resources first and then the application's; a key in both resolves
        /// to the page's value.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Falls back to the application dictionary's indexer, so unlike FindResource below it
            // never returns null for a missing key.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Row for a group the user belongs to: round icon bound to CommunityGroup.IconURL beside
        /// the group name.
        /// </summary>
        private ViewCell CreateCommunityGroupCell()
        {
            var grid = new Grid { ColumnSpacing = 30d };
            // Auto width lets the 50-unit icon frame set the first column's size.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var icon = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                LoadingPlaceholder = ImageSource.FromFile("tab_profilec.png"),
                ErrorPlaceholder = ImageSource.FromFile("tab_profilec.png")
            };
            // While the URL loads, or if it fails, the placeholder image is shown instead.
            icon.SetBinding(CachedImage.SourceProperty, "CommunityGroup.IconURL");

            var iconFrame = new Frame
            {
                CornerRadius = 25f,
                HeightRequest = 50d,
                WidthRequest = 50d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0d),
                Margin = new Thickness(0d),
                IsClippedToBounds = true,
                HasShadow = false,
                Content = icon
            };

            var iconLayout = new StackLayout();
            Grid.SetColumn(iconLayout, 0);
            iconLayout.Children.Add(iconFrame);
            grid.Children.Add(iconLayout);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = GetDarkTextColor(),
                FontSize = 17d
            };
            nameLabel.SetBinding(Label.TextProperty, "CommunityGroup.CommunityGroupName");

            var nameLayout = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetColumn(nameLayout, 1);
            nameLayout.Children.Add(nameLabel);
            grid.Children.Add(nameLayout);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Same page-then-application lookup as GetStaticResource, fixed to darkText; the cast
        /// throws if the value is not a Color.
        /// </summary>
        private Color GetDarkTextColor()
        {
            if (Resources != null && Resources.TryGetValue("darkText", out var value))
                return (Color)value;
            return (Color)Application.Current.Resources["darkText"];
        }

        private sealed partial class UnjoinedGroupCellTemplate
        {
            /// <summary>
            /// Objects searched in order for resources; the constructor passes only the page.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds the unjoined-group row: the member row's icon and name plus a smaller grey
            /// label bound to Owner beneath the name.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Xamarin.Forms.ColumnDefinition iconColumn = new Xamarin.Forms.ColumnDefinition { Width = GridLength.Auto };
                Xamarin.Forms.ColumnDefinition nameColumn = new Xamarin.Forms.ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) };

                Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid { ColumnSpacing = 30.0 };
                grid.ColumnDefinitions.Add(iconColumn);
                grid.ColumnDefinitions.Add(nameColumn);

                FFImageLoading.Forms.CachedImage cachedImage = new FFImageLoading.Forms.CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("tab_profilec.png"),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("tab_profilec.png")
                };
                cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "CommunityGroup.IconURL");

                Xamarin.Forms.Frame frame = new Xamarin.Forms.Frame
                {
                    CornerRadius = 25f,
                    HeightRequest = 50.0,
                    WidthRequest = 50.0,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0.0),
                    Margin = new Thickness(0.0),
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Content = cachedImage
                };

                Xamarin.Forms.StackLayout iconLayout = new Xamarin.Forms.StackLayout();
                Grid.SetColumn(iconLayout, 0);
                iconLayout.Children.Add(frame);
                grid.Children.Add(iconLayout);

                Xamarin.Forms.StackLayout nameLayout = new Xamarin.Forms.StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
                Grid.SetColumn(nameLayout, 1);

                Xamarin.Forms.Label nameLabel = new Xamarin.Forms.Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // FindResource returns null for a missing key, and casting null to Color throws,
                // so darkText must exist somewhere on the lookup path.
                nameLabel.TextColor = (Color)FindResource("darkText");
                nameLabel.SetBinding(Label.TextProperty, "CommunityGroup.CommunityGroupName");
                nameLabel.FontSize = 17.0;
                nameLayout.Children.Add(nameLabel);

                // Second line under the name, bound to the row's Owner property.
                Xamarin.Forms.Label ownerLabel = new Xamarin.Forms.Label
                {
                    Margin = new Thickness(0.0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                ownerLabel.FontSize = 13.0;
                ownerLabel.SetBinding(Label.TextProperty, "Owner");
                // Font size and colour are set directly, and directly set values take precedence
                // over the style's setters, so the style only supplies what these lines leave
                // unset.
                ownerLabel.Style = (Style)FindResource("BtnProfileOption");
                ownerLabel.TextColor = (Color)FindResource("mediumGrey");
                nameLayout.Children.Add(ownerLabel);

                grid.Children.Add(nameLayout);

                Xamarin.Forms.ViewCell viewCell = new Xamarin.Forms.ViewCell();
                viewCell.View = grid;
                return viewCell;
            }

            /// <summary>
            /// Checks each parent's Resources in order, then Application.Current, returning the
            /// first match.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    // An element and an application are both tried per entry; other object types
                    // are skipped.
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                        if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out object applicationValue))
                            return applicationValue;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object currentValue))
                    return currentValue;

                // A missing key yields null instead of an exception, leaving the caller's cast to
                // decide the outcome.
                return null;
            }
        }
    }
}
