/*
 * Holds a title, body text and dismiss label for a popup; the constructor only stores its three
 * arguments.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Popup
{
    public class DismissPopupViewModel : MvxViewModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string DismissText { get; set; }

        public DismissPopupViewModel(string title, string content, string dismissText)
        {
            Title = title;
            Content = content;
            DismissText = dismissText;
        }
    }
}
