/*
 * Reads subtitle data saved as BinarySerializer JSON bytes. The whole stream is buffered in memory
 * first, and the encoding argument is not used.
 */
using CyvaRex.Serialization;
using CyvaRex.Subtitle;
using System.IO;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Parser
{
    public class BinParser : ISubtitlesParser
    {
        public async Task<SubtitleData> ParseStream(Stream stream, System.Text.Encoding encoding)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return memory.ToArray().DeserializeAs<SubtitleData>();
            }
        }
    }
}
