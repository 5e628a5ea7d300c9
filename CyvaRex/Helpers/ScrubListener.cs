/*
 * Connects a time bar's scrub events to a player. Scrub start pauses playback and remembers
 * whether it was playing, and each move seeks at most once per 16 ms. Scrub stop resumes playback
 * if needed and seeks once more to the release position unless the scrub was canceled. After each
 * real seek the optional callback receives the position. ObjectDisposedException is swallowed
 * throughout, so events that arrive after the player wrapper is disposed do nothing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.UI;
using Plugin.CurrentActivity;
using AndroidX.Core.Content;
using System.Diagnostics;

namespace CyvaRex.Helpers
{
    public class ScrubListener : Java.Lang.Object, ITimeBarOnScrubListener
    {
        /// <summary>
        /// Stopwatch time, in ms, of the last seek that went through; the throttle compares against
        /// it.
        /// </summary>
        private long lastElapsed;
        private SimpleExoPlayer player;
        private Action<long> onSeekByScrub;
        private bool isPlaying = false;

        private Stopwatch stopwatch = new Stopwatch();

        public ScrubListener(SimpleExoPlayer player, Action<long> onSeekByScrub = null)
        {
            this.player = player;
            this.onSeekByScrub = onSeekByScrub;
            stopwatch.Start();
        }

        public void OnScrubMove(ITimeBar timeBar, long position)
        {
            Seek(position);
        }

        public void OnScrubStart(ITimeBar timeBar, long position)
        {
            try
            {
                if (player == null) return;

                isPlaying = player.IsPlaying;

                player.PlayWhenReady = false;
            }
            catch (ObjectDisposedException)
            {
                //player has been disposed
            }
        }

        public void OnScrubStop(ITimeBar timeBar, long position, bool canceled)
        {
            try
            {
                if (player == null) return;
                
                // isPlaying is cleared after resuming, so a later stop without a new start does
                // not resume again.
                if (isPlaying)
                {
                    player.PlayWhenReady = true;
                    isPlaying = false;
                }
                
                if (!canceled)
                {
                    Seek(position, true);
                }
            }
            catch (ObjectDisposedException)
            {
                //player has been disposed
            }
        }

        private void Seek(long position, bool final = false)
        {
            try
            {
                if (player == null) return;

                // For example, a move 10 ms after the last seek is dropped, while one 16 ms after
                // goes through.
                if (!final && stopwatch.ElapsedMilliseconds - lastElapsed < 16) //max 60 times / sec, but the last one always
                {
                    return;
                }
                
                player.SeekTo(position);

                if (onSeekByScrub != null)
                {
                    onSeekByScrub.Invoke(position);
                }
            
                lastElapsed = stopwatch.ElapsedMilliseconds;
            }
            catch (ObjectDisposedException)
            {
                //player has been disposed
            }
        }
    }

}
