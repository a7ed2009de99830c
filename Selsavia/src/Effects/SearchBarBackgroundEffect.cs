using Xamarin.Forms;

namespace Selsavia.Effects
{
    /// <summary>
    /// Clears the platform search bar's own background; resolved by its platform effect if any.
    /// </summary>
    public class SearchBarBackgroundEffect : RoutingEffect
    {
        public SearchBarBackgroundEffect() : base("Selsavia.SearchBarBackgroundEffect")
        {
        }
    }
}
