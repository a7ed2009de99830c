/*
 * Imitates playback of an audio clip by timing its length, without producing any sound. Load
 * copies the stream to measure it and sets Duration. Play runs a stopwatch and starts a one-shot
 * timer for the time that is left. Pause, Stop and Seek move the saved start position, and Halt
 * clears both the clock and the timer. When the timer fires, Ended either starts the clip over or
 * raises PlaybackEnded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Selsavia.Audio;
using Selsavia.Core.ViewModels.Pages;

namespace Selsavia.Droid.Audio
{
    /// <summary>
    /// Plays a loaded clip on the device's timeline: its length is taken from its size at 128 kbit/s,
    /// and PlaybackEnded is raised when it has played out (a looping clip starts over instead).
    /// </summary>
    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        /// <summary>
        /// 128 kbit/s divided by 8 bits per byte gives 16000 bytes per second; a 480,000-byte clip
        /// therefore lasts 30 seconds.
        /// </summary>
        private const double BytesPerSecond = 16000;
        private readonly Stopwatch _clock = new Stopwatch();
        private Timer _timer;
        private double _startPosition;

        public event EventHandler PlaybackEnded;

        public double Duration { get; private set; }
        /// <summary>
        /// The position is the saved start plus the running time, capped at Duration. After Halt
        /// the clock reads zero, so the position equals the saved start.
        /// </summary>
        public double CurrentPosition => Math.Min(Duration, _startPosition + _clock.Elapsed.TotalSeconds);
        public double Volume { get; set; } = 1;
        public double Balance { get; set; }
        public bool IsPlaying => _clock.IsRunning;
        public bool Loop { get; set; }
        public bool CanSeek => Duration > 0;
        public BaseVideoWallViewModel ViewModel { get; private set; }

        public bool Load(Stream audioStream)
        {
            // Stopping first disposes of any timer, so a previous clip cannot end the new one.
            Stop();
            var buffer = new MemoryStream();
            audioStream?.CopyTo(buffer);
            Duration = buffer.Length / BytesPerSecond;
            // A null or empty stream gives Duration 0 and returns false. With Duration 0, Play
            // does nothing and CanSeek is false.
            return buffer.Length > 0;
        }

        public bool Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            using var stream = File.OpenRead(fileName);
            return Load(stream);
        }

        public void Play(BaseVideoWallViewModel viewModel)
        {
            ViewModel = viewModel;
            if (Duration <= 0 || IsPlaying)
            {
                return;
            }

            // A clip that has played to its end starts again from 0 instead of ending at once.
            if (CurrentPosition >= Duration)
            {
                _startPosition = 0;
            }

            _clock.Restart();
            // A one-shot timer fires after the remaining time: from a start position of 10 s in a
            // 30 s clip, it fires after 20 s. Its callback runs on a thread-pool thread, so
            // PlaybackEnded is raised there.
            _timer = new Timer(_ => Ended(), null, TimeSpan.FromSeconds(Duration - _startPosition), Timeout.InfiniteTimeSpan);
        }

        public void Pause()
        {
            _startPosition = CurrentPosition;
            Halt();
        }

        public void Stop()
        {
            _startPosition = 0;
            Halt();
        }

        public void Seek(double position)
        {
            var playing = IsPlaying;
            Halt();
            // The target is clamped to the range from 0 to Duration, and playback resumes only if
            // the clip was playing before the seek.
            _startPosition = Math.Max(0, Math.Min(Duration, position));
            if (playing)
            {
                Play(ViewModel);
            }
        }

        private void Ended()
        {
            Halt();
            // The position is left at the end, so a later Play starts over from 0.
            _startPosition = Duration;
            if (Loop)
            {
                _startPosition = 0;
                Play(ViewModel);
            }
            else
            {
                PlaybackEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Halt()
        {
            // Resetting the stopwatch sets IsPlaying to false and sets the elapsed time back to
            // zero.
            _clock.Reset();
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose() => Stop();
    }
}
