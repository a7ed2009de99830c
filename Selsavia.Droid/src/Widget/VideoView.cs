/*
 * Plays a clip by timing it rather than decoding it: the position is an offset kept in _startMs
 * plus a stopwatch's elapsed time, and a one-shot timer set for the remaining length posts the end
 * of play back through Phone.Looper. SetVideoPath resets everything and moves to Prepared. Start,
 * Pause, SeekTo and StopPlayback then move Status between Playing, Paused, Prepared,
 * PlaybackCompleted and Idle, stopping the clock and timer through Halt when they change state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using AndroidStandIn;
using Selsavia.Droid.Constants;

namespace Selsavia.Droid.Widget
{
    /// <summary>
    /// The native player view. A clip plays for its length, read from the camera's placeholder
    /// recording ("length N s"); other clips count as 10 s. Completion is raised on the main thread.
    /// </summary>
    public class VideoView : Android.Views.View
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private Timer _timer;
        /// <summary>
        /// Position in ms where the current run of the clock began; kept across pause and seek,
        /// zeroed by stop and by a restart after completion.
        /// </summary>
        private int _startMs;

        public VideoView(Context context) : base(context)
        {
        }

        public event EventHandler Completion;

        public MediaPlayerStatus Status { get; private set; } = MediaPlayerStatus.Idle;
        public bool IsPlaying => Status == MediaPlayerStatus.Playing;
        public string VideoPath { get; private set; }
        public int Duration { get; private set; }
        /// <summary>
        /// Clamped to Duration, e.g. Duration 10000, _startMs 9000 and 1500 ms elapsed gives 10000,
        /// not 10500.
        /// </summary>
        public int CurrentPosition => (int)Math.Min(Duration, _startMs + _clock.ElapsedMilliseconds);

        public void SetVideoPath(string path)
        {
            // Disposes the previous clip's timer and zeroes the position before the new path is
            // set.
            StopPlayback();
            VideoPath = path;
            // Only the first two lines are scanned for one starting "length "; the token after the
            // first space is the seconds value. A missing file or no such line gives null.
            var length = File.Exists(path) ? File.ReadLines(path).Take(2).FirstOrDefault(l => l.StartsWith("length "))?.Split(' ')[1] : null;
            // Invariant parsing, so "2.5" reads as 2.5 s in any locale and gives 2500 ms; null or
            // unparseable text falls back to 10000 ms.
            Duration = (int)(double.TryParse(length, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds) ? seconds * 1000 : 10000);
            Status = MediaPlayerStatus.Prepared;
        }

        public void Start()
        {
            // Without a path, or while already playing, nothing happens, so a second timer is
            // never started.
            if (VideoPath == null || IsPlaying)
            {
                return;
            }

            // After completion _startMs sits at Duration; resetting it makes Start replay from the
            // beginning.
            if (Status == MediaPlayerStatus.PlaybackCompleted)
            {
                _startMs = 0;
            }

            Status = MediaPlayerStatus.Playing;
            _clock.Restart();
            // The period is Infinite, so the timer fires once after the remaining time, e.g.
            // Duration 10000 and _startMs 4000 give 6000 ms. Its callback runs on a thread-pool
            // thread, so Completed is posted rather than called.
            _timer = new Timer(_ => Phone.Looper.Post(Completed), null, Math.Max(0, Duration - _startMs), Timeout.Infinite);
        }

        public void Pause()
        {
            if (IsPlaying)
            {
                // The position is captured before Halt resets the clock, which would otherwise
                // lose the elapsed time.
                _startMs = CurrentPosition;
                Halt(MediaPlayerStatus.Paused);
            }
        }

        public void SeekTo(int msec)
        {
            var playing = IsPlaying;
            // A playing clip drops to Prepared so Start below isn't blocked by IsPlaying; a
            // paused, completed or idle status is kept.
            Halt(Status == MediaPlayerStatus.Playing ? MediaPlayerStatus.Prepared : Status);
            // Clamped into 0..Duration, e.g. -50 gives 0, and 12000 gives 10000 when Duration is
            // 10000.
            _startMs = Math.Max(0, Math.Min(Duration, msec));
            if (playing)
            {
                Start();
            }
        }

        public void StopPlayback()
        {
            _startMs = 0;
            Halt(MediaPlayerStatus.Idle);
            VideoPath = null;
        }

        private void Completed()
        {
            // A callback posted before a pause or stop finds the view no longer playing and is
            // ignored.
            if (IsPlaying)
            {
                // Pinned to the end, so CurrentPosition still reports Duration after Halt resets
                // the clock.
                _startMs = Duration;
                Halt(MediaPlayerStatus.PlaybackCompleted);
                Completion?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears elapsed time, disposes and drops the timer, then sets the new status.
        /// </summary>
        private void Halt(MediaPlayerStatus status)
        {
            _clock.Reset();
            _timer?.Dispose();
            _timer = null;
            Status = status;
        }
    }
}
