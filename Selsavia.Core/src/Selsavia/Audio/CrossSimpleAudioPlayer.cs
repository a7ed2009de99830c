using MvvmCross;

namespace Selsavia.Audio
{
    /// <summary>
    /// Each call gives a new player from the platform's registration.
    /// </summary>
    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            return Mvx.IoCProvider.Resolve<ISimpleAudioPlayer>();
        }
    }
}
