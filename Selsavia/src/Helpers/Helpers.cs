namespace Selsavia.Helpers
{
    public static class MathHelper
    {
        /// <summary>
        /// Maps value from the range from1..to1 onto from2..to2 linearly.
        /// </summary>
        public static double ReMap(double value, double from1, double to1, double from2, double to2)
        {
            return to1 == from1 ? from2 : (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }

    /// <summary>
    /// Platform service that hides the soft keyboard (registered with DependencyService).
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
