/*
 * Lets a C# delegate receive the player control view's progress updates, meaning the current and
 * buffered positions. With no delegate the callbacks do nothing; deriving from Java.Lang.Object
 * lets it be passed to the Java view.
 */
using System;
using Com.Google.Android.Exoplayer2.UI;

namespace CyvaRex.Helpers
{
    public class ExoPlayerProgressUpdateListener : Java.Lang.Object, PlayerControlView.IProgressUpdateListener
    {
        private readonly Action<long, long> onProgressUpdateAction;

        public ExoPlayerProgressUpdateListener(Action<long, long> onProgressUpdateAction = null)
        {
            this.onProgressUpdateAction = onProgressUpdateAction;
        }
        
        public void OnProgressUpdate(long position, long bufferedPosition)
        {
            onProgressUpdateAction?.Invoke(position, bufferedPosition); 
        }
    }
}
