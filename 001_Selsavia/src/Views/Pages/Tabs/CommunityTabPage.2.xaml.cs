using Selsavia.Behaviours;
using Selsavia.Converters;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Effects;
using Selsavia.TemplateSelectors;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Selsavia.Views.Pages.Tabs {
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_events")]
    public partial class CommunityTabPage : BasePage {
        /// <summary>
        /// Builds the page in code; every binding path resolves against the view model set as
        /// BindingContext.
        /// </summary>
        public CommunityTabPage() {
			InitializeComponent();
        }

        /// <summary>
        /// Toasts and indicators follow the list in one grid, so they draw on top of it.
        /// </summary>
        private void InitializeComponent() {
            var appResources = Application.Current.Resources;
            var languageConverter = (IValueConverter)appResources["LanguageConverter"];

            var resources = new ResourceDictionary();
            resources.Add("BoolToInvitationColorConverter", new BoolToColorConverter {
                TrueColor = (Color)appResources["mainPurple"],
                FalseColor = Color.Transparent
            });

            var newGroupLoader = new NewCommunityGroupTemplate { root = this };
            var newGroupTemplate = new DataTemplate(newGroupLoader.LoadDataTemplate);
            newGroupLoader.parentValues = new object[] { newGroupTemplate, resources, this };
            resources.Add("NewCommunityGroup", newGroupTemplate);

            var myGroupLoader = new MyCommunityGroupTemplate { root = this };
            var myGroupTemplate = new DataTemplate(myGroupLoader.LoadDataTemplate);
            myGroupLoader.parentValues = new object[] { myGroupTemplate, resources, this };
            resources.Add("MyCommunityGroup", myGroupTemplate);

            var inviteGroupLoader = new InviteCommunityGroupTemplate { root = this };
            var inviteGroupTemplate = new DataTemplate(inviteGroupLoader.LoadDataTemplate);
            inviteGroupLoader.parentValues = new object[] { inviteGroupTemplate, resources, this };
            resources.Add("InviteCommunityGroup", inviteGroupTemplate);

            var unjoinedGroupLoader = new UnjoinedCommunityGroupTemplate { root = this };
            var unjoinedGroupTemplate = new DataTemplate(unjoinedGroupLoader.LoadDataTemplate);
            unjoinedGroupLoader.parentValues = new object[] { unjoinedGroupTemplate, resources, this };
            resources.Add("UnjoinedCommunityGroup", unjoinedGroupTemplate);

            var itemTemplateSelector = new CommunityGroupItemTemplateSelector {
                MyGroup = myGroupTemplate,
                NewGroup = newGroupTemplate,
                InviteGroup = inviteGroupTemplate,
                UnjoinedGroup = unjoinedGroupTemplate
            };
            resources.Add("CommunityGroupItemTemplateSelector", itemTemplateSelector);

            SetBinding(Page.TitleProperty, new Binding(".", converter: languageConverter, converterParameter: "tabCommunity"));
            SetValue(TopBarHeightProperty, 120d);
            TopBarStartColor = (Color)appResources["azureShade"];
            TopBarEndColor = (Color)appResources["lightGreenShade"];
            AutomationId = "CommunityGroupTab";
            Resources = resources;

            // Search bar
            _searchBar = new SearchBar {
                FontFamily = (string)appResources["ProgramLight"],
                Keyboard = Keyboard.Text,
                TextColor = (Color)appResources["darkText"],
                BackgroundColor = (Color)appResources["lightGrey"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            _searchBar.SetBinding(SearchBar.PlaceholderProperty, new Binding(".", converter: languageConverter, converterParameter: "searchHint"));
            _searchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            _searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: _searchBar));
            _searchBar.SetBinding(SearchBar.TextProperty, "SearchText");

            var searchTextChangedBehavior = new EventToCommandBehavior();
            searchTextChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            searchTextChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchTextChangedCommand");
            searchTextChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("Text", source: _searchBar));
            _searchBar.Behaviors.Add(searchTextChangedBehavior);
            _searchBar.Effects.Add(new SearchBarBackgroundEffect());

            var searchFrame = new Frame {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 20f,
                HeightRequest = 50,
                IsClippedToBounds = true,
                Content = _searchBar
            };

            var searchContainer = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchContainer.Children.Add(searchFrame);

            // Refresh button
            var refreshButton = new Button {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = ImageSource.FromFile("refresh"),
                BackgroundColor = (Color)appResources["btnCelest"],
                Style = (Style)appResources["SmallRoundFullButton"]
            };
            refreshButton.SetBinding(VisualElement.IsVisibleProperty, "IsNotRefreshing");
            refreshButton.SetBinding(Button.CommandProperty, "PullToRefreshCommand");

            var refreshIndicator = new ActivityIndicator {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = (Color)appResources["btnCelest"],
                WidthRequest = 30,
                HeightRequest = 30
            };
            refreshIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRefreshing");
            refreshIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsRefreshing");

            var refreshContainer = new Grid {
                Padding = new Thickness(0),
                IsVisible = true,
                MinimumHeightRequest = 45,
                HeightRequest = 45,
                MinimumWidthRequest = 45,
                WidthRequest = 45,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            refreshContainer.Children.Add(refreshButton);
            refreshContainer.Children.Add(refreshIndicator);

            var searchRow = new StackLayout {
                Margin = new Thickness(0, 15, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchRow.Children.Add(searchContainer);
            searchRow.Children.Add(refreshContainer);

            // Group list
            _communityGroupListView = new ListView {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Footer = "",
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = itemTemplateSelector,
                RowHeight = 75
            };
            _communityGroupListView.SetBinding(ListView.ItemsSourceProperty, "CommunityGroups");
            _communityGroupListView.Scrolled += _communityGroupListView_Scrolled;

            var contentLayout = new StackLayout {
                Padding = new Thickness(5, 0, 5, 0)
            };
            contentLayout.Children.Add(searchRow);
            contentLayout.Children.Add(_communityGroupListView);

            // Already member toast
            _alreadyMemberToast = new Grid {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _alreadyMemberToast.SetBinding(VisualElement.IsVisibleProperty, "AlreadyMemberToastVisible");

            var alreadyMemberBackground = new Button {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 40,
                CornerRadius = 20,
                IsEnabled = false,
                Style = (Style)appResources["RoundFullButton"],
                BackgroundColor = (Color)appResources["mainPurple"]
            };
            _alreadyMemberToast.Children.Add(alreadyMemberBackground);

            var alreadyMemberLabel = new Label {
                HeightRequest = 30,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)appResources["BtnLabel"]
            };
            alreadyMemberLabel.SetBinding(Label.TextProperty, new Binding(".", converter: languageConverter, converterParameter: "toastAlreadyGroupMember"));

            var alreadyMemberContent = new StackLayout {
                Padding = new Thickness(10),
                InputTransparent = true,
                CascadeInputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            alreadyMemberContent.Children.Add(alreadyMemberLabel);
            _alreadyMemberToast.Children.Add(alreadyMemberContent);

            // Group does not exist toast
            _groupDoesNotExistToast = new Grid {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _groupDoesNotExistToast.SetBinding(VisualElement.IsVisibleProperty, "GroupDoesNotExistToastVisible");

            var groupDoesNotExistBackground = new Button {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 40,
                CornerRadius = 20,
                IsEnabled = false,
                Style = (Style)appResources["RoundFullButton"],
                BackgroundColor = (Color)appResources["mainPurple"]
            };
            _groupDoesNotExistToast.Children.Add(groupDoesNotExistBackground);

            var groupDoesNotExistLabel = new Label {
                HeightRequest = 30,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)appResources["BtnLabel"]
            };
            groupDoesNotExistLabel.SetBinding(Label.TextProperty, new Binding(".", converter: languageConverter, converterParameter: "toastGroupDoesNotExistToast"));

            var groupDoesNotExistContent = new StackLayout {
                Padding = new Thickness(10),
                InputTransparent = true,
                CascadeInputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            groupDoesNotExistContent.Children.Add(groupDoesNotExistLabel);
            _groupDoesNotExistToast.Children.Add(groupDoesNotExistContent);

            // Refreshing indicator
            var refreshingContainer = new Grid {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10)
            };
            refreshingContainer.SetBinding(VisualElement.IsVisibleProperty, "IsRefreshing");

            var refreshingBackground = new Button {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = (Color)appResources["mainViolet"],
                IsEnabled = false,
                Style = (Style)appResources["SmallRoundFullButton"]
            };
            refreshingContainer.Children.Add(refreshingBackground);

            _indicator = new ActivityIndicator {
                Color = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            _indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRefreshing");
            refreshingContainer.Children.Add(_indicator);

            // Searching indicator
            var searchingContainer = new Grid {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10)
            };
            searchingContainer.SetBinding(VisualElement.IsVisibleProperty, "IsSearching");

            var searchingBackground = new Button {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = (Color)appResources["mainViolet"],
                IsEnabled = false,
                Style = (Style)appResources["SmallRoundFullButton"]
            };
            searchingContainer.Children.Add(searchingBackground);

            _indicator2 = new ActivityIndicator {
                Color = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            _indicator2.SetBinding(ActivityIndicator.IsRunningProperty, "IsSearching");
            searchingContainer.Children.Add(_indicator2);

            // Main container
            _mainContainer = new Grid {
                Padding = new Thickness(0, 0, 0, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill
            };
            _mainContainer.Children.Add(contentLayout);
            _mainContainer.Children.Add(_alreadyMemberToast);
            _mainContainer.Children.Add(_groupDoesNotExistToast);
            _mainContainer.Children.Add(refreshingContainer);
            _mainContainer.Children.Add(searchingContainer);

            SetValue(BaseContentProperty, _mainContainer);
        }
    }
}
