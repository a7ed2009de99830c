/*
 * Holds the title, body text, button labels and commands for a popup with a positive and a
 * negative choice. The constructor copies each argument into a public property for binding. Only
 * the positive command is required; the negative command stays null when omitted.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Popup
{
    public class BooleanChoosePopupViewModel : MvxViewModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string PositiveText { get; set; }
        public string NegativeText { get; set; }
        public IMvxCommand PositiveCommand { get; set; }
        public IMvxCommand NegativeCommand { get; set; }

        public BooleanChoosePopupViewModel(string title, string content, string positiveText, string negativeText, IMvxCommand positiveCommand, IMvxCommand negativeCommand = null)
        {
            Title = title;
            Content = content;

            PositiveText = positiveText;
            PositiveCommand = positiveCommand;

            NegativeText = negativeText;
            NegativeCommand = negativeCommand;
        }
    }
}
