/*
 * Opens a media URI in a MediaMetadataRetriever at construction and returns frames scaled to a
 * requested size. It picks the frame closest to the given position, not the nearest sync frame.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Runtime;
using Java.IO;


namespace CyvaRex.Helpers
{
    public class VideoFrameExtractor
    {
        private MediaMetadataRetriever retriever = new MediaMetadataRetriever();
        
        public VideoFrameExtractor(Context context, Android.Net.Uri uri)
        {
            retriever.SetDataSource(context, uri);
        }

        public Bitmap RenderAt(long position, int width, int height)
        {
            return retriever.GetScaledFrameAtTime(position, Option.Closest, width, height);
        }
    }
}
