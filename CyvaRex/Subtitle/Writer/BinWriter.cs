/*
 * Saves a SubtitleData as the raw bytes produced by BinarySerializer, creating or overwriting the
 * file at path on a worker thread.
 */
using CyvaRex.Serialization;
using CyvaRex.Subtitle;
using System.IO;
using System.Threading.Tasks;

namespace CyvaRex.Subtitle.Writer
{
    public class BinWriter : ISubtitlesWriter
    {
        public async Task Write(SubtitleData data, string path)
        {
            await Task.Run(() =>
            {
                using (FileStream f = File.Create(path))
                {
                    using (BinaryWriter b = new BinaryWriter(f))
                    {
                        byte[] dataByte = BinarySerializer.SerializeAsBytes(data);
                        b.Write(dataByte);
                    }
                }
            });
            // The task completes only after a fixed 500 ms pause that follows the write.
            await Task.Delay(500);
        }
    }
}
