/*
 * Shows the current choice's Name under a title and, on tap, lays a ListChoicePopup over the
 * enclosing page's grid. SelectedItem only drives the label and the popup's preselection. The
 * choice made in the popup goes out through DoneCommand, so SelectedItem changes only if that
 * command or a binding sets it.
 */
using System.Collections;
using System.Windows.Input;
using Selsavia.Core.Interfaces;
using Selsavia.Views.Pages;
using Selsavia.Views.Popups;
using Xamarin.Forms;

namespace Selsavia.Views
{
    /// <summary>
    /// A titled picker row: a tap opens a ListChoicePopup over the page, and Done runs DoneCommand
    /// with the chosen item.
    /// </summary>
    public class SettingField : ContentView
    {
        public static readonly BindableProperty FieldTitleProperty = BindableProperty.Create(nameof(FieldTitle), typeof(string), typeof(SettingField));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SettingField));
        /// <summary>
        /// An item that isn't an IDropDownItemViewModel, or a null item, leaves the label blank.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SettingField),
            propertyChanged: (b, o, n) => ((SettingField)b)._value.Text = (n as IDropDownItemViewModel)?.Name);
        public static readonly BindableProperty DoneCommandProperty = BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(SettingField));

        private readonly Label _value = new Label { FontSize = 16 };

        public SettingField()
        {
            var title = new Label { FontSize = 12 };
            title.SetBinding(Label.TextProperty, new Binding(nameof(FieldTitle), source: this));
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _value, new Label { Text = "▾", HorizontalOptions = LayoutOptions.EndAndExpand } } };
            Content = new StackLayout { Spacing = 2, Children = { title, row, new BoxView { HeightRequest = 1, Color = Color.LightGray } } };
            // A tap anywhere on the field opens the choices.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ShowChoices) });
        }

        public string FieldTitle
        {
            get => (string)GetValue(FieldTitleProperty);
            set => SetValue(FieldTitleProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ICommand DoneCommand
        {
            get => (ICommand)GetValue(DoneCommandProperty);
            set => SetValue(DoneCommandProperty, value);
        }

        public void ShowChoices()
        {
            // Walks up the parents to the first Page; a field not yet placed in a page finds none,
            // and nothing opens.
            Element page = Parent;
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }
            // A BasePage hosts the popup in MainGrid; any other ContentPage hosts it only if its
            // content is a Grid.
            var host = (page as BasePage)?.MainGrid ?? (page as ContentPage)?.Content as Grid;
            // With no host or no items, the tap does nothing.
            if (host == null || ItemsSource == null)
            {
                return;
            }
            var popup = new ListChoicePopup();
            popup.ListView.ItemsSource = ItemsSource;
            // Preselects the field's current item in the list.
            popup.SelectItem(SelectedItem);
            popup.DoneButton.Clicked += (s, e) =>
            {
                // Executes with the list's selection at the time Done is clicked, which is null if
                // nothing is selected.
                DoneCommand?.Execute(popup.ListView.SelectedItem);
                popup.Close(s, e);
            };
            // Spans of 99 cover every row and column of the host grid.
            Grid.SetRowSpan(popup, 99);
            Grid.SetColumnSpan(popup, 99);
            host.Children.Add(popup);
            popup.Show();
        }
    }
}
