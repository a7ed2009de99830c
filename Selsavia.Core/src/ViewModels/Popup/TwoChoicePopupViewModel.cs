/*
 * Holds the title, the cancel text and two choice labels with their commands for a popup offering
 * two options. The constructor stores every value as given and does no validation.
 */
using MvvmCross.ViewModels;
using MvvmCross.Commands;

namespace Selsavia.Core.ViewModels.Popup
{
    public class TwoChoicePopupViewModel : MvxViewModel
    {
        public string Title { get; set; }

        public string CancelText { get; set; }

        public string Choice1Text { get; set; }

        public string Choice2Text { get; set; }

        /// <summary>
        /// The view model never executes either choice command itself, and it accepts null for both
        /// commands.
        /// </summary>
        public IMvxCommand Choice1Command { get; set; }

        public IMvxCommand Choice2Command { get; set; }

        public TwoChoicePopupViewModel(string title, string cancelText, string choice1Text, string choice2Text, IMvxCommand choice1Command, IMvxCommand choice2Command)
        {
            Title = title;
            CancelText = cancelText;
            Choice1Text = choice1Text;
            Choice2Text = choice2Text;
            Choice1Command = choice1Command;
            Choice2Command = choice2Command;
        }
    }
}
