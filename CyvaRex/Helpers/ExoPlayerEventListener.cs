/*
 * Forwards ExoPlayer state changes to a callback. Deriving from Java.Lang.Object lets it implement
 * the Java listener interface, and a null callback makes it do nothing.
 */
using System;
using Com.Google.Android.Exoplayer2;

namespace CyvaRex.Helpers
{
    public class ExoPlayerEventListener : Java.Lang.Object, IPlayerEventListener
    {
        private readonly Action<bool, int> onPlayerStateChangedAction;

        public ExoPlayerEventListener(Action<bool, int> onPlayerStateChangedAction = null)
        {
            this.onPlayerStateChangedAction = onPlayerStateChangedAction;
        }

        public void OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
            onPlayerStateChangedAction?.Invoke(playWhenReady, playbackState);
        }
    }
}
