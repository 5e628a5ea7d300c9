/*
 * Declares an awaitable write of SubtitleData to a file path.
 */
using CyvaRex.Subtitle;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Writer
{
    public interface ISubtitlesWriter
    {
        Task Write(SubtitleData data, string path);
    }
}
