// Stand-in for ExoPlayer (Com.Google.Android.Exoplayer2): a player with a clock over the real file's duration (ffprobe), its view, its time bar.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Com.Google.Android.Exoplayer2
{
    public static class Player
    {
        public const int StateIdle = 1;
        public const int StateBuffering = 2;
        public const int StateReady = 3;
        public const int StateEnded = 4;
    }

    public interface IPlayer
    {
    }

    public interface IPlayerEventListener
    {
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
    }

    public interface ILoadControl
    {
    }

    public class DefaultLoadControl : Java.Lang.Object, ILoadControl
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Each setter ignores its arguments and only returns the builder, unlike ExoPlayer,
            /// which applies these buffer limits to the load control it builds.
            /// </summary>
            public Builder SetAllocator(DefaultAllocator allocator) => this;
            public Builder SetBufferDurationsMs(int minBufferMs, int maxBufferMs, int bufferForPlaybackMs, int bufferForPlaybackAfterRebufferMs) => this;
            public Builder SetTargetBufferBytes(int targetBufferBytes) => this;
            public Builder SetPrioritizeTimeOverSizeThresholds(bool prioritizeTimeOverSizeThresholds) => this;
            public DefaultLoadControl CreateDefaultLoadControl() => new DefaultLoadControl();
        }
    }

    public class SeekParameters : Java.Lang.Object
    {
        public static readonly SeekParameters Exact = new SeekParameters();
    }

    public static class ExoPlayerFactory
    {
        /// <summary>
        /// The context, track selector and load control are dropped, whereas ExoPlayer builds its
        /// player around them.
        /// </summary>
        public static SimpleExoPlayer NewSimpleInstance(Context context, DefaultTrackSelector trackSelector, ILoadControl loadControl) => new SimpleExoPlayer();
    }

    // The clock: the position moves with real time while the player is ready and plays, up to the media's duration
    public class SimpleExoPlayer : Java.Lang.Object, IPlayer
    {
        private readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();
        private readonly Stopwatch clock = new Stopwatch();
        private long basePosition;
        private long duration;
        private bool playWhenReady;
        private bool released;

        public int PlaybackState { get; private set; } = Player.StateIdle;
        public int CurrentWindowIndex => 0;
        public SeekParameters SeekParameters { get; set; }
        public bool IsPlaying => playWhenReady && PlaybackState == Player.StateReady;
        public long Duration => duration;

        public long CurrentPosition
        {
            get
            {
                Alive();
                // Once the clock reaches the duration, the position stops there and the state
                // stays ready. ExoPlayer moves to the ended state and tells its listeners.
                return Math.Min(basePosition + clock.ElapsedMilliseconds, duration);
            }
        }

        public bool PlayWhenReady
        {
            get => playWhenReady;
            set
            {
                Alive();
                basePosition = CurrentPosition;
                playWhenReady = value;
                Run();
                Changed();
            }
        }

        private void Alive()
        {
            if (released) throw new ObjectDisposedException(nameof(SimpleExoPlayer));
        }

        private void Run()
        {
            clock.Reset();
            if (IsPlaying) clock.Start();
        }

        private void Changed()
        {
            foreach (var listener in listeners.ToArray())
                listener.OnPlayerStateChanged(playWhenReady, PlaybackState);
        }

        public void AddListener(IPlayerEventListener listener) => listeners.Add(listener);

        public void Prepare(IMediaSource mediaSource)
        {
            Alive();
            basePosition = 0;
            PlaybackState = Player.StateBuffering;
            Changed();
            // Both state changes and their listener calls happen inside this call on the caller's
            // thread, whereas ExoPlayer prepares in the background and reports them later.
            duration = (long)(global::Android.Media.Probe.Duration(((ExtractorMediaSource)mediaSource).Uri.Path) * 1000);
            PlaybackState = Player.StateReady;
            Run();
            Changed();
        }

        public void SeekTo(long positionMs)
        {
            Alive();
            basePosition = Math.Max(0, Math.Min(positionMs, duration));
            // No listener hears of the seek here, while ExoPlayer reports it to its listeners as a
            // position discontinuity.
            Run();
        }

        public void SeekTo(int windowIndex, long positionMs) => SeekTo(positionMs);

        public void Stop()
        {
            Alive();
            basePosition = CurrentPosition;
            PlaybackState = Player.StateIdle;
            Run();
            Changed();
        }

        public void Release() => released = true;
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public class DefaultAllocator : Java.Lang.Object
    {
        public DefaultAllocator(bool trimOnReset, int individualAllocationSize) { }
    }

    public interface IDataSourceFactory
    {
    }

    public class DefaultDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public DefaultDataSourceFactory(Context context, string userAgent) { }
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public class DefaultTrackSelector : Java.Lang.Object
    {
        public void SetRendererDisabled(int rendererIndex, bool disabled) { }
        public void ClearSelectionOverrides() { }
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource
    {
    }

    public class ExtractorMediaSource : Java.Lang.Object, IMediaSource
    {
        private ExtractorMediaSource(global::Android.Net.Uri uri) { Uri = uri; }

        public global::Android.Net.Uri Uri { get; }

        public class Factory : Java.Lang.Object
        {
            public Factory(IDataSourceFactory dataSourceFactory) { }

            public ExtractorMediaSource CreateMediaSource(global::Android.Net.Uri uri) => new ExtractorMediaSource(uri);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.UI
{
    [Register("com/google/android/exoplayer2/ui/PlayerView")]
    public class PlayerView : global::Android.Widget.FrameLayout
    {
        public PlayerView(Context context) : base(context) { }

        public IPlayer Player { get; set; }
    }

    public interface ITimeBar
    {
    }

    public interface ITimeBarOnScrubListener
    {
        void OnScrubStart(ITimeBar timeBar, long position);
        void OnScrubMove(ITimeBar timeBar, long position);
        void OnScrubStop(ITimeBar timeBar, long position, bool canceled);
    }

    [Register("com/google/android/exoplayer2/ui/DefaultTimeBar")]
    public class DefaultTimeBar : View, ITimeBar
    {
        private readonly List<ITimeBarOnScrubListener> listeners = new List<ITimeBarOnScrubListener>();

        public DefaultTimeBar(Context context) : base(context) { }

        public void AddListener(ITimeBarOnScrubListener listener) => listeners.Add(listener);

        public void RemoveListener(ITimeBarOnScrubListener listener) => listeners.Remove(listener);

        // The user's finger: down at the first position, through the others, up at the last, a frame's time apart
        public void Scrub(params long[] positions)
        {
            var all = listeners.ToArray();
            foreach (var listener in all) listener.OnScrubStart(this, positions[0]);
            foreach (long position in positions)
            {
                System.Threading.Thread.Sleep(20);
                foreach (var listener in all) listener.OnScrubMove(this, position);
            }
            System.Threading.Thread.Sleep(20);
            foreach (var listener in all) listener.OnScrubStop(this, positions[positions.Length - 1], false);
        }
    }

    // The controls update their progress while the player plays, and hand it to the listener
    public class PlayerControlView : global::Android.Widget.FrameLayout
    {
        private System.Threading.Timer timer;

        public PlayerControlView(Context context) : base(context) { }

        public IPlayer Player { get; set; }

        public void SetProgressUpdateListener(IProgressUpdateListener listener)
        {
            timer?.Dispose();
            timer = listener == null ? null : new System.Threading.Timer(_ => StandIn.Host.Post(() =>
            {
                if (Player is SimpleExoPlayer player && player.IsPlaying)
                    listener.OnProgressUpdate(player.CurrentPosition, player.Duration);
            }), null, 200, 200);
        }

        public interface IProgressUpdateListener
        {
            void OnProgressUpdate(long position, long bufferedPosition);
        }
    }
}
