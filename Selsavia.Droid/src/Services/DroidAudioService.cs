/*
 * Reports the music stream's volume from the Android AudioManager as a step index, not a
 * percentage.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Selsavia.Core.Interfaces;

namespace Selsavia.Droid.Services
{
    public class DroidAudioService : IAudioService
    {
        public int GetCurrentVolume()
        {
 
            var audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
            return audioManager.GetStreamVolume(Android.Media.Stream.Music);
        }
    }
}
