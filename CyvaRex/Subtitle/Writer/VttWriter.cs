/*
 * Produces a VTT file by first writing the data as ASS into the app data directory, then passing
 * both paths to Library.Run with -y so the target is overwritten.
 */
using CyvaRex.FFMpeg.Core;
using CyvaRex.Helpers;
using CyvaRex.Subtitle;
using System.IO;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Writer
{
    public class VttWriter : ISubtitlesWriter
    {
        public async Task Write(SubtitleData data, string path)
        {
            AssWriter assWriter = new AssWriter();
            string tempPath = Path.Combine(AndroidHelper.DataDir, Path.GetFileNameWithoutExtension(path) + ".ass");
            await assWriter.Write(data, tempPath);
            await Library.Run($"-y -i \"{tempPath}\" \"{path}\"", null);
            await Task.Delay(500);
        }
    }
}
