/*
 * Common entry point through which each parser turns a stream into SubtitleData.
 */
using CyvaRex.Subtitle;
using System.IO;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Parser
{
    public interface ISubtitlesParser
    {
        Task<SubtitleData> ParseStream(Stream stream, System.Text.Encoding encoding);
    }
}
