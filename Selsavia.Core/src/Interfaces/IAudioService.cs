/*
 * Declares a single query that returns the device's current volume as an integer.
 */
namespace Selsavia.Core.Interfaces
{
    public interface IAudioService
    {
        int GetCurrentVolume();
    }
}
