/*
 * Declares a single call that navigates to a given URL string.
 */
namespace Selsavia.Core.Interfaces
{
    public interface IWebNavigationService
    {
        void Navigate(string url);
    }
}
