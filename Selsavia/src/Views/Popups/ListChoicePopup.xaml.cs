/*
 * A full-screen grid overlay whose bottom panel slides up with a list that can be filtered by name
 * prefix and that marks one item as selected. The first non-null items source seen when the search
 * text changes is kept as the full set. Filtering replaces the list's source with matches from
 * that set, and clearing the text restores it. Choosing an item, whether from the list or through
 * SelectItem, sets IsSelected on that item only. Show slides the panel in; Close clears the
 * search, slides the panel out and removes the popup from its parent Grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selsavia.Core.Interfaces;

namespace Selsavia.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListChoicePopup : Grid
    {
        private double _standardHeight;
        /// <summary>
        /// Captured on the first text change and never reset, so each filter runs over the full
        /// list rather than over an already filtered one.
        /// </summary>
        private IEnumerable originalItemsSource;

        public Button DoneButton { get { return _doneBtn; } }

        public ListView ListView { get { return _listView; } }

        public ListChoicePopup()
        {
            InitializeComponent();

            HeightRequest = Application.Current.MainPage.Height;
            WidthRequest = Application.Current.MainPage.Width;
            // Example: on an 800-unit-tall page the list gets 800 / 2 - 60 = 340 units.
            _listView.HeightRequest = Application.Current.MainPage.Height / 2 - 60;

            _searchBar.TextChanged += _searchBar_TextChanged;
            // Starts the bottom panel pushed down by half the page height, keeping it off-screen
            // until Show animates it in.
            _bottomPopup.TranslationY = Application.Current.MainPage.Height / 2;

            _searchBar.Focused += _searchBar_Focused;
            _searchBar.Unfocused += _searchBar_Unfocused;
        }

        private void _searchBar_Focused(object sender, FocusEventArgs e)
        {
            // Lifts the panel by a quarter of the popup height while the search bar has focus,
            // e.g. 200 units for an 800-unit popup; the Unfocused handler reverses it.
            new Animation(v => _bottomPopup.TranslationY = v, 0, -(Height / 4), Easing.SinOut)
                .Commit(this, "JumpKeyboardOn", length: 500, rate: 24, easing: Easing.Linear,
                    finished: async (d, b) =>
                    {
                    });
        }

        private void _searchBar_Unfocused(object sender, FocusEventArgs e)
        {
            new Animation(v => _bottomPopup.TranslationY = v, -(Height / 4), 0, Easing.SinOut)
                .Commit(this, "JumpKeyboardOff", length: 100, rate: 24, easing: Easing.Linear,
                    finished: async (d, b) =>
                    {
                    });
        }

        private void _searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_listView.ItemsSource == null)
                return;

            if (originalItemsSource == null)
                originalItemsSource = _listView.ItemsSource;

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                _listView.ItemsSource = originalItemsSource;
            }
            else
            {
                // Ordinal, case-insensitive prefix match: "ap" keeps "Apple" but not "Grape".
                _listView.ItemsSource = (originalItemsSource as IEnumerable<IDropDownItemViewModel>)
                .Where(i => i.Name.StartsWith(e.NewTextValue, StringComparison.OrdinalIgnoreCase));
            }

            // Brings the first match into view whenever any items remain.
            if ((_listView.ItemsSource as IEnumerable<IDropDownItemViewModel>).Count() > 0)
            {
                _listView.ScrollTo((_listView.ItemsSource as IEnumerable<IDropDownItemViewModel>).FirstOrDefault(),
                ScrollToPosition.MakeVisible, false);
            }
        }

        private void _listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Focus is dropped first so the unfocus animation lowers the panel again.
            _searchBar.Unfocus();
            SelectItem(_listView.SelectedItem);
        }

        public void SelectItem(object item)
        {
            if (_listView.ItemsSource == null)
                return;

            // Every item in the unfiltered source is visited so exactly one carries IsSelected, which
            // drives the tick image.
            foreach (IDropDownItemViewModel i in originalItemsSource ?? _listView.ItemsSource)
            {
                if (i != item)
                    i.IsSelected = false;
                else
                    i.IsSelected = true;
            }

            // The guard skips the assignment when the list already holds this item, as it does
            // when the call comes from ItemSelected.
            if (_listView.SelectedItem != item)
            {
                _listView.SelectedItem = item;
            }
        }
        public void Show()
        {
            // Scrolling both before and after the slide-in leaves the selected item centred at the
            // start and at the end of the animation.
            _listView.ScrollTo(_listView.SelectedItem, ScrollToPosition.Center, false);
            new Animation(v => _bottomPopup.TranslationY = v, _bottomPopup.Height, 0, Easing.SinOut)
                .Commit(this, "ShowPopup", length: 500, rate: 24, easing: Easing.Linear,
                    finished: async (d, b) =>
                    {
                        _listView.ScrollTo(_listView.SelectedItem, ScrollToPosition.Center, false);
                    });
            // The search bar takes the width left over after the two buttons and a 20-unit margin.
            _searchBar.WidthRequest = Width - _doneBtn.Width - _cancelBtn.Width - 20;
        }

        public void Close(object sender, EventArgs e)
        {
            // Clearing the text restores the unfiltered source through the TextChanged handler.
            _searchBar.Text = "";

            new Animation(v => _bottomPopup.TranslationY = v, 0, _bottomPopup.Height, Easing.SinIn)
                .Commit(this, "ShowPopup", length: 200, rate: 24, easing: Easing.Linear,
                    finished: async (d, b) =>
                    {
                        // Once the panel has slid out, the popup removes itself from its hosting
                        // Grid.
                        if (Parent != null)
                            (Parent as Grid).Children.Remove(this);
                    });
        }
    }
}
