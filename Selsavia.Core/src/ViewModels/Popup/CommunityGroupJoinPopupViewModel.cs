/*
 * Holds the data for a community group join popup: title, cancel text, image source, owner, an
 * optional string command with a parameter string, a no-button flag and a no command. The
 * constructor stores each argument unchanged.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Popup
{
    public class CommunityGroupJoinPopupViewModel : MvxViewModel
    {
        public string Title { get; set; }
        public string CancelText { get; set; }
        public string ImageSource { get; set; }
        public string Owner { get; set; }
        public IMvxCommand<string> YesCommand { get; set; }
        public string CommandParameter { get; set; }
        public bool HasNoButton { get; set; }
        public IMvxCommand NoCommand { get; set; }

        /// <summary>
        /// Every argument after owner is optional, so a caller passing only four gets null commands
        /// and HasNoButton false.
        /// </summary>
        public CommunityGroupJoinPopupViewModel(string title, string cancelText, string imageSource, string owner, IMvxCommand<string> yesCommand = null, 
            string commandParameter = null, bool hasNoButton = false, IMvxCommand noCommand = null)
        {
            Title = title;
            CancelText = cancelText;
            ImageSource = imageSource;
            Owner = owner;
            YesCommand = yesCommand;
            CommandParameter = commandParameter;
            HasNoButton = hasNoButton;
            NoCommand = noCommand;
        }
    }
}
