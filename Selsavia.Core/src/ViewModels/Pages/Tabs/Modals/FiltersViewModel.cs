/*
 * Holds the open or closed state of a filters modal; CloseCommand sets IsVisible to false, and
 * SetProperty raises the change notification that a bound view can use to hide it.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Pages.Tabs.Modals
{
    public class FiltersViewModel : MvxViewModel
    {
        public MvxCommand CloseCommand { get; set; }

        bool _isVisible;
        public bool IsVisible 
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public FiltersViewModel()
        {
            CloseCommand = new MvxCommand(Dismiss);
        }

        void Dismiss()
        {
            IsVisible = false;
        }
    }
}
