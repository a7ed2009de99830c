/*
 * Builds a field from a title label, an Entry and an error label, binding the Entry's properties
 * to bindable properties of this view so callers set them on the field. Validation runs only when
 * a caller invokes Validate, which picks the first failing rule, shows that message and sets
 * IsValid. The IsValid change callback then shows or hides the error label. FieldContent and
 * IsValid are two-way, so a bound view model sees both the typed text and the result.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;
using Selsavia.Converters;
using Selsavia.Enums;
using Xamarin.Forms;

namespace Selsavia.Views
{
    /// <summary>
    /// A titled entry that validates its text by ValidationType and shows the error under it.
    /// </summary>
    public class EntryField : ContentView
    {
        public static readonly BindableProperty FieldTitleProperty = BindableProperty.Create(nameof(FieldTitle), typeof(string), typeof(EntryField));
        public static readonly BindableProperty FieldContentProperty = BindableProperty.Create(nameof(FieldContent), typeof(string), typeof(EntryField), null, BindingMode.TwoWay);
        /// <summary>
        /// The callback runs only when the value actually changes; the default of true matches the
        /// label starting hidden.
        /// </summary>
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(EntryField), true, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((EntryField)b)._error.IsVisible = !(bool)n);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(EntryField), false);
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(EntryField), ReturnType.Default);
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(EntryField));

        /// <summary>
        /// Created at field initialization, before the constructor body runs and before any IsValid
        /// change can reach it.
        /// </summary>
        private readonly Label _error = new Label { IsVisible = false, TextColor = Color.Red, FontSize = 12 };

        public EntryField()
        {
            var title = new Label { FontSize = 12 };
            title.SetBinding(Label.TextProperty, new Binding(nameof(FieldTitle), source: this));
            BaseEntry = new Entry();
            // Two-way, so typing updates FieldContent and a bound FieldContent fills the entry.
            BaseEntry.SetBinding(Entry.TextProperty, new Binding(nameof(FieldContent), BindingMode.TwoWay, source: this));
            BaseEntry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            BaseEntry.SetBinding(Entry.ReturnTypeProperty, new Binding(nameof(ReturnType), source: this));
            BaseEntry.SetBinding(Entry.ReturnCommandProperty, new Binding(nameof(ReturnCommand), source: this));
            Content = new StackLayout { Spacing = 2, Children = { title, BaseEntry, _error } };
        }

        public Entry BaseEntry { get; }

        public ValidationType ValidationType { get; set; }

        public string FieldTitle
        {
            get => (string)GetValue(FieldTitleProperty);
            set => SetValue(FieldTitleProperty, value);
        }

        public string FieldContent
        {
            get => (string)GetValue(FieldContentProperty);
            set => SetValue(FieldContentProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set => SetValue(ReturnTypeProperty, value);
        }

        public ICommand ReturnCommand
        {
            get => (ICommand)GetValue(ReturnCommandProperty);
            set => SetValue(ReturnCommandProperty, value);
        }

        /// <summary>
        /// Checks the text by ValidationType, sets IsValid and shows the error text (a resource key's
        /// text). matchValue is what a Match field must equal; alreadyTaken marks a username in use.
        /// </summary>
        public void Validate(string matchValue = "", bool alreadyTaken = false)
        {
            // Reads the Entry itself, not FieldContent, and treats null as empty.
            var text = BaseEntry.Text ?? string.Empty;
            string error = null;
            // Blank or whitespace-only text fails first for every type, e.g. "   " gives the empty
            // error even for Match.
            if (text.Trim().Length == 0)
            {
                error = "_lblEmptyError";
            }
            else if (ValidationType == ValidationType.Email && !Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                error = "_lblEmailNotValid";
            }
            else if (ValidationType == ValidationType.Username)
            {
                // A taken name fails before its format is checked; otherwise 3 to 30 word
                // characters, dots or hyphens are required, e.g. "ab" fails for length and "a b c"
                // for its spaces.
                error = alreadyTaken ? "_lblUsernameAlreadyExists" : Regex.IsMatch(text, @"^[\w.\-]{3,30}$") ? null : "_lblUsernameNotValid";
            }
            else if (ValidationType == ValidationType.Password)
            {
                // Counts raw characters including spaces: 7 is too short, 8 to 64 pass, and 65 is
                // too long.
                error = text.Length < 8 ? "_lblPasswordShort" : text.Length > 64 ? "_lblPasswordLong" : null;
            }
            else if (ValidationType == ValidationType.Match && text != matchValue)
            {
                // Ordinal, case-sensitive comparison with matchValue.
                error = "_passwordDontMatch";
            }
            // When valid, the old message stays in the label; IsValid going true hides it instead.
            // The key is turned into display text through LanguageConverter.
            if (error != null)
            {
                _error.Text = new LanguageConverter().Convert(error);
            }
            // Name, and any type whose check passed, needs only non-blank text here.
            IsValid = error == null;
        }
    }
}
