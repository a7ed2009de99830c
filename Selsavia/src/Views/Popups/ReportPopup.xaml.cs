/*
 * A full-page grid overlay whose bottom panel slides up to offer a list of report reasons and
 * slides back down before removing itself from its parent grid. Selecting a reason marks only that
 * item as selected and passes it to the bound view model's reason command. Report runs the view
 * model's report command, then closes the overlay.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selsavia.Core.ViewModels.Popup;
using Selsavia.Core.Interfaces;

namespace Selsavia.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    
	public partial class ReportPopup : Grid
    {
		public Button DoneButton
		{
			get { return _doneBtn; }
		}
		public ListView ListView
		{
			get { return _listView; }
		}

		public ReportPopup()
		{
			InitializeComponent();

			HeightRequest = Application.Current.MainPage.Height;
			WidthRequest = Application.Current.MainPage.Width;
			// Starts the panel two-thirds of a page height down, out of view until Show animates
			// it.
			_bottomPopup.TranslationY = Application.Current.MainPage.Height * 2 / 3;
		}

		void _listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			SelectItem(_listView.SelectedItem);
		}

		public void SelectItem(object item)
		{
			if (_listView.ItemsSource == null)
				return;

			// Each item is cast, so any other item type throws.
			foreach (IDropDownItemViewModel itemData in _listView.ItemsSource)
			{
				if (itemData != item)
				{
					itemData.IsSelected = false;
				}
				else
				{
					itemData.IsSelected = true;
				}
			}

			var viewModel = BindingContext as ReportPopupViewModel;

			if (viewModel != null)
			{
				viewModel.ReportReasonSelectedCommand.Execute((IDropDownItemViewModel)item);
			}

			// If assigning raises ItemSelected, the handler calls back here with the same item and
			// stops at this check.
			if (_listView.SelectedItem != item)
			{
				_listView.SelectedItem = item;
			}
		}

		public void Report(object sender, EventArgs e)
		{
			var viewModel = BindingContext as ReportPopupViewModel;
			viewModel?.ReportCommand.Execute();
			Close(sender, e);
		}
		public void Show()
		{

			// Slides from the panel's own height to 0.
			var sbAnimation = new Animation(v => _bottomPopup.TranslationY = v, _bottomPopup.Height, 0, Easing.SinOut);
			sbAnimation.Commit(this, "ShowPopup", length: 500, easing: Xamarin.Forms.Easing.Linear, finished: async (d, b) =>
			{

			});
		}
		public void Close(object sender, EventArgs e)
		{
			var sbAnimation = new Animation(v => _bottomPopup.TranslationY = v, 0, _bottomPopup.Height, Easing.SinIn);
			// Reuses the "ShowPopup" handle, so a close during the show animation replaces it.
			sbAnimation.Commit(this, "ShowPopup", length: 200, easing: Xamarin.Forms.Easing.Linear, finished: async (d, b) =>
			{
				// The parent is cast to Grid.
				if (Parent != null)
					((Grid)Parent).Children.Remove(this);
			});
		}
	}
}
