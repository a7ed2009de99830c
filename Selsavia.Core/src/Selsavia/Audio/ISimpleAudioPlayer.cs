/*
 * Declares a disposable audio player. It loads from a stream or a file name with a boolean result,
 * plays against a BaseVideoWallViewModel, and can pause, stop and seek. It also exposes volume,
 * balance, looping, duration, position and a playback-ended event.
 */
using Selsavia.Core.ViewModels.Pages;
using System;
using System.IO;

namespace Selsavia.Audio
{
    
    public interface ISimpleAudioPlayer : IDisposable
    {

        event EventHandler PlaybackEnded;
        double Duration { get; }
        double CurrentPosition { get; }
        double Volume { get; set; }
        double Balance { get; set; }
        bool IsPlaying { get; }
        bool Loop { get; set; }
        bool CanSeek { get; }

        bool Load(Stream audioStream);
        bool Load(string fileName);
        void Play(BaseVideoWallViewModel viewModel);
        void Pause();
        void Stop();
        void Seek(double position);
    }
}
