/*
 * A ScrollView that exposes a bindable IsScrollEnabled flag, stored and read through the standard
 * BindableProperty mechanism.
 */
using Xamarin.Forms;

namespace Selsavia.Views
{
    public class DinamicScrollView : ScrollView
    {
        /// <summary>
        /// The flag defaults to true whenever it is never set or bound.
        /// </summary>
        public static readonly BindableProperty IsScrollEnabledProperty =
            BindableProperty.Create(nameof(IsScrollEnabled), typeof(bool), typeof(DinamicScrollView), true);

        public bool IsScrollEnabled
        {
            get
            {
                return (bool)GetValue(IsScrollEnabledProperty);
            }

            set
            {
                SetValue(IsScrollEnabledProperty, value);
            }
        }
    }
}
